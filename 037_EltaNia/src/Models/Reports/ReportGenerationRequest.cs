/*
 * Bundles what report generation needs: output path, report type, feature type, header data, table
 * sections and optional footer, all set by one constructor.
 */
namespace EltaNia.Models.Reports
{
	using System.Collections.Generic;
	using EltaNia.Services;

	public class ReportGenerationRequest
	{
		#region Fields and Autoproperties

		public string OutputPath { get; set; }
		public ReportType ReportType { get; set; }
		public string FeatureType { get; set; }
		/// <summary>
		/// The constructor stores the caller's List reference itself, so later changes to that list
		/// still show through this read-only view.
		/// </summary>
		public IReadOnlyList<ReportTableSection> Tables { get; set; }
		public string Footer { get; set; }
		public ReportsHeaderData Data { get; set; }

		#endregion

		#region Constructors

		public ReportGenerationRequest(string outputPath, List<ReportTableSection> tables, ReportType reportType, ReportsHeaderData data, string featureType, string endText = null)
		{
			this.OutputPath = outputPath;
			this.Tables = tables;
			this.ReportType = reportType;
			this.Data = data;
			this.FeatureType = featureType;
			// Footer stays null when no endText is passed.
			this.Footer = endText;
		}

		#endregion
	}
}
