/*
 * Abstract base for report generators that writes a DataTable into a single-sheet Excel workbook
 * with ClosedXML. The constructor stores the header data and the translation service, and takes
 * one timestamp. Derived classes implement Generate and call PrintExcel with their table and
 * target path. PrintExcel lays out a title, a block of translated labels with their values, bold
 * grey column headers, and then the body cells, and saves the file. GetUniqueSheetName turns the
 * title into a sheet name Excel accepts and that no other sheet in the workbook already uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EltaNia.Models.Reports;
using Applications.Core;
using ClosedXML.Excel;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace EltaNia.Services
{
	public abstract class ExcelReportGeneratorService : IReportGeneratorService
	{
		public ExcelReportGeneratorService(ReportsHeaderData data, ITranslationMetadataService translationMetadataService)
		{
			this.className  = nameof(ExcelReportGeneratorService);
			// Taken once here, so every PrintExcel call on the same instance prints this date
			// rather than the time of saving.
			this.generationDate  = DateTime.Now;
			string method = nameof(ExcelReportGeneratorService);
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", this.className, method, null, null, null), LogLevel.Trace);
			this.headerData  = data;
			this.translationMetadataService  = translationMetadataService;
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", this.className, method, null, null, null), LogLevel.Trace);
		}

		protected void PrintExcel(DataTable dataTable, string fileName)
		{
			string method = nameof(PrintExcel);
			// The argument list is only built when trace output would actually be written.
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument
	                {
		                Name  = "DataTable",
		                Value = dataTable,
		                Type  = "System.Data.DataTable"
	                },
	
	                new Argument
	                {
		                Name  = "File Name",
		                Value = fileName,
		                Type  = "string"
	                }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", this.className, method, arguments, null, null), LogLevel.Trace);
			}
			using (XLWorkbook xlworkbook = new XLWorkbook())
			{
				// The workbook is created just above, so in practice the sheet name is simply the
				// sanitized title.
				IXLWorksheet ixlworksheet = xlworkbook.Worksheets.Add(this.GetUniqueSheetName(this.headerData.Title, xlworkbook));
				int        row = 1;
				ixlworksheet.Cell(row, 1).Value = this.headerData.Title;
				ixlworksheet.Cell(row, 1).Style.Font.Bold = true;
				ixlworksheet.Cell(row, 1).Style.Font.FontSize = 14.0;
				// Leaves row 2 blank; the generation date goes in row 3.
				row += 2;
				ixlworksheet.Cell(row, 1).Value = "GENERATION DATE:";
				// The post-increment on the value cell moves to the next row only after each
				// label/value pair is written, giving one pair per row from row 3 to row 10.
				ixlworksheet.Cell(row++, 2).Value = this.generationDate.ToString();
				// Labels go through the translation service, while the VIN, model and number
				// values are written blank.
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("VIN", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = string.Empty;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Device Model", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = string.Empty;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Device Number", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = string.Empty;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Connection type", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = this.headerData.ConnectionType;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Hardware No", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = this.headerData.HardwareNumber;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Calibration ID", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = this.headerData.CalibrationID;
				ixlworksheet.Cell(row, 1).Value = this.translationMetadataService.Get("Application version", TargetMetadataType.All);
				ixlworksheet.Cell(row++, 2).Value = this.headerData.ApplicationVersion;
				// After row 10 the counter is 11, so this puts the column headers on row 13 and
				// the data from row 14.
				row += 2;
				for (int column = 0; column < dataTable.Columns.Count; column++)
				{
					IXLCell ixlcell = ixlworksheet.Cell(row, column + 1);
					ixlcell.Value       = dataTable.Columns[column].ColumnName;
					ixlcell.Style.Font.Bold = true;
					ixlcell.Style.Fill.BackgroundColor = XLColor.LightGray;
					ixlcell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
					ixlcell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
				}
				row++;
				for (int rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
				{
					for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
					{
						// A DBNull value becomes an empty string through ToString, and the
						// null-conditional covers a null reference.
						string         cellText   = dataTable.Rows[rowIndex][columnIndex]?.ToString() ?? string.Empty;
						// Only a marker at the very start turns on bold, but both tags are removed
						// wherever they appear in the text.
						bool           isBold   = cellText.StartsWith("[NCM_TAG]");
						cellText                  = cellText.Replace("[NCM_TAG]", "").Replace("[/NCM_TAG]", "");
						IXLCell        ixlcell = ixlworksheet.Cell(row + rowIndex, columnIndex + 1);
						ixlcell.Value         = cellText;
						ixlcell.Style.Font.Bold = isBold;
						ixlcell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
						ixlcell.Style.Alignment.WrapText   = true;
						ixlcell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
					}
				}
				// Sizing runs after all cells are filled so that it measures the final content.
				ixlworksheet.Columns().AdjustToContents();
				ixlworksheet.Rows().AdjustToContents();
				xlworkbook.SaveAs(fileName);
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", this.className, method, null, null, null), LogLevel.Trace);
		}

		private string GetUniqueSheetName(string title, XLWorkbook workbook)
		{
			string sheetName;
			{
				// A null, empty or whitespace title falls back to "Sheet".
				sheetName = (string.IsNullOrWhiteSpace(title) ? "Sheet" : title.Trim());
				foreach (char forbiddenChar in new char[]
	            {
		            ':',
		            '\\',
		            '/',
		            '?',
		            '*',
		            '[',
		            ']'
	            })
				{
					// Removes the characters Excel forbids in sheet names; for example "Report:
					// A/B" becomes "Report AB".
					sheetName = sheetName.Replace(forbiddenChar.ToString(), string.Empty);
				}
				// Excel does not allow a sheet name to begin or end with an apostrophe, so these
				// are stripped.
				sheetName = sheetName.Trim(new char[]
				{
					'\''
				});
				// Excel limits sheet names to 31 characters.
				if (sheetName.Length > 31)
				{
					sheetName = sheetName.Substring(0, 31);
				}
				// Catches titles made up only of removed characters, for example "[]".
				if (string.IsNullOrWhiteSpace(sheetName))
				{
					sheetName = "Sheet";
				}
				string baseName = sheetName;
				// The name is compared case-insensitively, as Excel does, and the suffix number
				// grows until the name is free.
				for (int suffixNumber = 1; workbook.Worksheets.Any((IXLWorksheet e) => e.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase)); suffixNumber++)
				{
					string suffix = string.Format("_{0}", suffixNumber);
					int length = 31 - suffix.Length;
					// The base is shortened to make room for the suffix; a 31-character base with
					// "_1" keeps 29 characters plus the suffix, for 31 in total.
					sheetName = baseName.Substring(0, Math.Min(baseName.Length, length)) + suffix;
				}
			}
			return sheetName;
		}

		/// <summary>
		/// Implemented by each concrete report, which is expected to build its table and call
		/// PrintExcel.
		/// </summary>
		public abstract void Generate(ReportGenerationRequest request);

		private string className;

		private readonly DateTime generationDate;

		private ReportsHeaderData headerData;

		private ITranslationMetadataService translationMetadataService;
	}
}
