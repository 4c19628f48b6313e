/*
 * Renders a report as a PDF with PdfSharp: a repeated page header (logo, title, timestamp,
 * translated labels with header values), then each table section of the request as a grid of
 * wrapped cells, then an optional footer. PrintPDF drives everything, in this order: it creates
 * the document and first page, loads fonts, lays out each section, and finally stamps "Page n of
 * N" on every page and saves. The helpers share the current page, its XGraphics, the fonts and the
 * page counter through instance fields. AddNewPage swaps in a fresh page and graphics context
 * whenever the next block would reach the bottom margin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using EltaNia.Models.Reports;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace EltaNia.Services
{
    /// <summary>
    /// Derived classes supply Generate; the shared protected PrintPDF does the layout and file
    /// output. An instance keeps per-document drawing state in fields, so one PrintPDF call should
    /// finish before another starts on the same instance.
    /// </summary>
    public abstract class PDFReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Runtime type name plus ".ctor", set in the constructor and used as the class part of
        /// every trace message.
        /// </summary>
        private string _classDetails;
        /// <summary>
        /// Counts pages created so far: 1 for the first page, incremented in AddNewPage, so after
        /// layout it equals the page count used in the "of N" label.
        /// </summary>
        private int _pageNumber = 1;

        /// <summary>
        /// Bottom strip, in points, kept free of content: page breaks trigger when a block would
        /// cross Height - 40, and the page label is centred inside this strip.
        /// </summary>
        private double _pageHeight=40;

        private XFont _fontNormal;
        private XFont _fontBold;
        private XFont _fontTitle;


        private PdfDocument _pdfDocument;
        private XGraphics _gfx;
        private PdfPage _currentPage;

        /// <summary>
        /// Captured once per instance, so every page header and every report printed by this
        /// instance shows the same timestamp.
        /// </summary>
        private readonly DateTime _currentDate = DateTime.Now;
        /// <summary>
        /// Logo file under the machine-wide application data folder; it is drawn only when the file
        /// exists, so a missing logo just leaves the area blank.
        /// </summary>
        private string _logoImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvivan","Logo_US.png");
        /// <summary>
        /// Table header cells are filled with this colour and their text is drawn in _txtColor,
        /// giving white text on black.
        /// </summary>
        private System.Drawing.Color _backgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color _txtColor = System.Drawing.Color.White;
        private ReportsHeaderData _reportsHeaderData;
        private ITranslationMetadataService _translationMetadataService;

        public abstract void Generate(ReportGenerationRequest request);
        
        /// <summary>
        /// NoInlining keeps MethodBase.GetCurrentMethod reporting this method rather than a caller
        /// it was inlined into. The header data and translation service are stored for PrintPDF and
        /// AddNewPage, which redraw the page header from them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PDFReportGeneratorService(ReportsHeaderData data, ITranslationMetadataService translationMetadataService)
        {
            this._classDetails = $"{GetType().Name}.{System.Reflection.MethodBase.GetCurrentMethod().Name}";
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Started", _classDetails, _classDetails), Applications.Core.LogLevel.TRACE);
            this._reportsHeaderData = data;
            this._translationMetadataService = translationMetadataService;
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Ended", _classDetails, _classDetails), Applications.Core.LogLevel.TRACE);
        }

        /// <summary>
        /// Lays out the whole document top to bottom with a running currentY cursor and a
        /// horizontal cursor named padding that starts at the 30-point left margin. The state it
        /// creates (_pdfDocument, _currentPage, _gfx, fonts) is then used by every helper below.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void PrintPDF(ReportGenerationRequest request)
        {
            string strMethodDetails = $"{System.Reflection.MethodBase.GetCurrentMethod().Name}";
            // The argument list is built only when TRACE logging is enabled, so normal runs skip
            // that allocation.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE)) { List<Argument> arguments = new List<Argument> { new Argument { Name = "request", Value = request, Type = "ReportGenerationRequest" } }; MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Started", _classDetails, strMethodDetails, arguments), Applications.Core.LogLevel.TRACE); }
            
            string fontName = "Arial";

            _pdfDocument = new PdfDocument();
            _pdfDocument.Info.Title = _reportsHeaderData.Title;
            _currentPage = _pdfDocument.AddPage();
            _gfx = XGraphics.FromPdfPage(_currentPage);

            try
            {
                // Tries the Arial TrueType files by path first: arial.ttf for regular, arialbd.ttf
                // for bold and the title font.
                string fontPath = @"C:\Windows\Fonts\" + fontName.ToLower() + @".ttf";
                string fontBoldPath = @"C:\Windows\Fonts\" + fontName.ToLower() + @"bd.ttf";

                // A missing file is turned into an exception so that both failure kinds (missing
                // file, font load error) end up in the same catch fallback.
                if (!File.Exists(fontPath) || !File.Exists(fontBoldPath))
                {
                    throw new FileNotFoundException("Font file not found");
                }

                _fontNormal = new XFont(fontPath, 8, XFontStyleEx.Regular);
                _fontBold = new XFont(fontBoldPath, 8, XFontStyleEx.Bold);
                _fontTitle = new XFont(fontBoldPath, 10, XFontStyleEx.Bold);
            }
            catch
            {
                // Fallback: fonts are requested by family name and style instead of file path.
                _fontNormal = new XFont(fontName, 8, XFontStyleEx.Regular);
                _fontBold = new XFont(fontName, 8, XFontStyleEx.Bold);
                _fontTitle = new XFont(fontName, 10, XFontStyleEx.Bold);
            }

            if (!string.IsNullOrEmpty(_logoImagePath) && System.IO.File.Exists(_logoImagePath))
            {
                XImage image = XImage.FromFile(_logoImagePath);
                // The logo occupies a 100×100 box at (30, 40), left of the header text column that
                // starts at x = 300.
                _gfx.DrawImage(image, 30, 40, 100, 100);
            }

            _gfx.DrawString(_reportsHeaderData.Title, _fontTitle, XBrushes.Black, new XRect(300, 40, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(this._currentDate.ToString(), _fontTitle, XBrushes.Black, new XRect(300, 50, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            // Header labels come from the translation service under fixed keys; those from
            // ConnectionTypeTxt onward have the matching ReportsHeaderData value appended. The
            // lines step 10 points apart from y = 40, and y = 100 is left empty.
            _gfx.DrawString(_translationMetadataService.Get("AppVerTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 60, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ESNTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 70, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("VariantTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 80, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ConnectionTypeTxt", TargetMetadataType.Application) + " " + _reportsHeaderData.ConnectionType, _fontTitle, XBrushes.Black, new XRect(300, 90, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("HardwareIDTxt", TargetMetadataType.Application) + " " + _reportsHeaderData.HardwareNumber, _fontTitle, XBrushes.Black, new XRect(300, 110, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("CalibrationDescriptionTxt", TargetMetadataType.Application) + " - " + _reportsHeaderData.CalibrationID, _fontTitle, XBrushes.Black, new XRect(300, 120, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ApplicationVersionTxt", TargetMetadataType.Application) + " - " + _reportsHeaderData.ApplicationVersion, _fontTitle, XBrushes.Black, new XRect(300, 130, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            // The title is drawn a second time at the left margin below the logo, at y = 150;
            // table content starts 20 points lower, at y = 170.
            _gfx.DrawString(_reportsHeaderData.Title, _fontTitle, XBrushes.Black, new XRect(30, 150, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);

            // Same start value that AddNewPage resets to, so content begins at the same height on
            // every page.
            double currentY = 170;
            double padding = 30;
            int rowPadding = 10;
            double maxWidth = 0;
            foreach (var reportTableSection in request.Tables)
            {
                DataTable table = reportTableSection.Table;
                string subtitle = reportTableSection.Subtitle;
                // Usable width is the page width less 30-point margins on each side; every table
                // is stretched to exactly this width.
                double totalWidth = _currentPage.Width - 60;

                double[] colWidths = new double[table.Columns.Count];
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // A column's natural width is its widest text, header or any cell, measured in
                    // the normal font.
                    double maxColWidth = _gfx.MeasureString(table.Columns[i].ColumnName, _fontNormal).Width;

                    for (int j = 0; j < table.Rows.Count; j++)
                    {
                        double cellWidth = _gfx.MeasureString(table.Rows[j][i].ToString(), _fontNormal).Width;
                        if (cellWidth > maxColWidth)
                        {
                            maxColWidth = cellWidth;
                        }
                    }

                    // Natural widths are snapped to buckets before scaling: e.g. measured 30
                    // becomes 50, 60 becomes 90, and 100 becomes 120. Only the ratios between
                    // buckets matter, because the next step scales them to fill totalWidth.
                    if (maxColWidth < 50)
                    {
                        maxColWidth = 50;
                    }
                    else if (maxColWidth > 50 && maxColWidth < 80)
                    {
                        maxColWidth = 90;
                    }
                    else
                    {
                        maxColWidth = 120;
                    }
                    colWidths[i] = maxColWidth;
                }

                // Worked example with totalWidth 535 and buckets 50, 90, 120 (sum 260): the factor
                // is 535/260 ≈ 2.058, giving 102.88, 185.19 and 246.92.
                double scaleFactor = totalWidth / colWidths.Sum();
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    colWidths[i] = colWidths[i] * scaleFactor;
                }

                double totalActualWidth = colWidths.Sum();
                // After proportional scaling the sum should equal totalWidth, so this second
                // rescale only shrinks columns when floating-point rounding pushed the sum
                // slightly over.
                if (totalActualWidth > totalWidth)
                {
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        colWidths[i] = colWidths[i] * (totalWidth / totalActualWidth);
                    }
                }
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // Flooring makes whole-point widths: in the example 102, 185 and 246, a sum of
                    // 533.
                    colWidths[i] = Math.Floor(colWidths[i]);
                }

                
                if (table.Columns.Count > 0)
                {
                    // The points lost to flooring go to the last column so the grid ends exactly
                    // at the right margin; in the example 2 is added, making it 248.
                    double widthDifference = totalWidth - colWidths.Sum();
                    if (widthDifference > 0)
                    {
                        colWidths[colWidths.Length - 1] += widthDifference;
                    }
                }

                // Compute header height 
                double headerHeight = GetTableHeaderHeight(table, colWidths);

                // Compute group height
                double subtitleHeight = 0;
                if (!string.IsNullOrEmpty(subtitle))
                {
                    // Subtitle height includes the 10-point rowPadding so the header starts below
                    // the subtitle text.
                    subtitleHeight = _gfx.MeasureString(subtitle, _fontTitle).Height + rowPadding;
                }
                // The first row is included in the keep-together height so a subtitle and header
                // are never left alone at the bottom of a page; an empty table needs only subtitle
                // and header.
                double requiredTitleRowHeight = table.Rows.Count > 0 ? GetRequiredRowHeight(table, 0, colWidths) : 0;
                double requiredGroupHeight = subtitleHeight + headerHeight + requiredTitleRowHeight;

                // Draw subtitle
                if ((currentY + requiredGroupHeight) > _currentPage.Height - this._pageHeight)
                {
                    // The whole group moves to a new page before the subtitle is drawn.
                    AddNewPage(ref currentY, ref maxWidth, ref padding);
                }
                if (!string.IsNullOrEmpty(subtitle))
                {
                    DrawSingleRowSubtitle(subtitle, currentY);
                    currentY += subtitleHeight;
                }
                // Draw table headers
                DrawTableHeaders(table, colWidths, headerHeight, rowPadding, ref currentY, ref padding);
                // Reset to the left margin; DrawTableHeaders already does this, and the row loop
                // relies on starting at x = 30.
                padding = 30;

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // maxWidth here holds the row's height: the tallest wrapped cell in the row,
                    // at least 17 points.
                    maxWidth = GetRequiredRowHeight(table, i, colWidths);
                    if ((currentY + maxWidth) > _currentPage.Height - this._pageHeight)
                    {
                        AddNewPage(ref currentY, ref maxWidth, ref padding);
                        // A row that does not fit starts a new page, and the column headers are
                        // repeated at the top of that page before the row is drawn.
                        DrawTableHeaders(table, colWidths, headerHeight, rowPadding, ref currentY, ref padding);
                        padding = 30;
                    }
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        _gfx.DrawRectangle(XPens.Black, new XRect(padding, currentY, colWidths[j], maxWidth));
                        // Wrapping uses 5 points less than the column width, leaving a small inner
                        // margin; GetRequiredRowHeight wraps with the same width so the line
                        // counts match.
                        List<string> cellLines = WrapText(_gfx, table.Rows[i][j].ToString(), _fontNormal, colWidths[j] - 5);
                        for (int k = 0; k < cellLines.Count; k++)
                        {
                            // A cell whose full text starts with "###" is drawn bold with the
                            // markers "###" and "---" removed from every wrapped line. The markers
                            // were still counted when the row was measured.
                            if (table.Rows[i][j].ToString().StartsWith("###"))
                            {
                                // Line k is placed rowPadding (10) below the row top plus k line
                                // heights, where a line height is the measured height of "Ag" in
                                // the normal font.
                                _gfx.DrawString(cellLines[k].Replace("###", "").Replace("---", ""), _fontBold, XBrushes.Black, new XRect(padding, currentY + rowPadding + (k * _gfx.MeasureString("Ag", _fontNormal).Height), colWidths[j], maxWidth), XStringFormats.TopCenter);
                            }
                            else
                            {
                                _gfx.DrawString(cellLines[k], _fontNormal, XBrushes.Black, new XRect(padding, currentY + rowPadding + (k * _gfx.MeasureString("Ag", _fontNormal).Height), colWidths[j], maxWidth), XStringFormats.TopCenter);
                            }
                        }
                        // Advances the horizontal cursor to the next column's left edge; it is
                        // reset to 30 after the row.
                        padding += colWidths[j];
                    }
                    currentY += maxWidth;
                    padding = 30;
                }
                currentY += 20; // Space between one section and the next
                padding = 30;
            }
            // The footer gets the same fit check as a table row and starts a new page if it would
            // reach the bottom strip.
            if (!string.IsNullOrEmpty(request.Footer))
            {
                double finalHeight = _gfx.MeasureString(request.Footer, _fontTitle).Height + 10;
                if ((currentY + finalHeight) > _currentPage.Height - this._pageHeight)
                {
                    AddNewPage(ref currentY, ref maxWidth, ref padding);
                }
                _gfx.DrawString(request.Footer, _fontTitle, XBrushes.Black,
                    new XRect(padding, currentY, _currentPage.Width - 60, finalHeight), XStringFormats.TopLeft);
                currentY += finalHeight;
            }
           
            // Every page is labelled once the last one is laid out, when the page count is known.
            _gfx.Dispose();
            // After layout _pageNumber equals the total page count. Each page is reopened in
            // Append mode so the label is drawn over its existing content, and the current page's
            // height is used for every page.
            for (int page = 0; page < _pdfDocument.PageCount; page++)
                using (XGraphics pageGfx = XGraphics.FromPdfPage(_pdfDocument.Pages[page], XGraphicsPdfPageOptions.Append))
                    pageGfx.DrawString($"Page {page + 1} of {this._pageNumber}", 
                _fontNormal, XBrushes.Black, new XRect(0, _currentPage.Height - this._pageHeight, _currentPage.Width, this._pageHeight), XStringFormats.Center);
            
           
            // Saving happens only after the labels are drawn; the output path comes from the
            // request unchanged.
            _pdfDocument.Save(request.OutputPath);
            _pdfDocument.Close();
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Ended", _classDetails, strMethodDetails, null), Applications.Core.LogLevel.TRACE);
        }

        /// <summary>
        /// Draws the subtitle at the left margin; the parameter named padding is used as the y
        /// coordinate, and the caller passes currentY.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawSingleRowSubtitle(string subtitle, double padding)
        {
            double subtitleTotalHeight = _gfx.MeasureString(subtitle, _fontTitle).Height + 10;

            _gfx.DrawString(subtitle, _fontTitle, XBrushes.Black,
                new XRect(30, padding, _currentPage.Width - 60, subtitleTotalHeight), XStringFormats.TopLeft);
        }

        /// <summary>
        /// Returns the tallest header cell: wrapped line count times the "Ag" line height plus 20,
        /// with a floor of 17. A taller candidate is stored with 2 extra points, so a result above
        /// 17 is the tallest computed height plus 2. Example: if one header wraps to 2 lines of
        /// height h, the result is 2h + 22.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double GetTableHeaderHeight(DataTable table, double[] colWidths)
        {
            double maxHeight = 17;

            for (int i = 0; i < table.Columns.Count; i++)
            {
                double headerHeight = WrapText(_gfx, table.Columns[i].ColumnName, _fontNormal, colWidths[i] - 5).Count * _gfx.MeasureString("Ag", _fontNormal).Height + 20;
                if (maxHeight < headerHeight)
                {
                    maxHeight = headerHeight + 2;
                }
            }
            return maxHeight;
        }

        /// <summary>
        /// Same measure as GetTableHeaderHeight applied to one row's cells, without the +2.
        /// Example: cells wrapping to 1, 3 and 2 lines give 3h + 20, where h is the "Ag" line
        /// height.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double GetRequiredRowHeight(DataTable table, int rowIndex, double[] colWidths)
        {
            double maxLines = 17;

            for (int j = 0; j < table.Columns.Count; j++)
            {
                double requiredHeight = WrapText(_gfx, table.Rows[rowIndex][j].ToString(), _fontNormal, colWidths[j] - 5).Count * _gfx.MeasureString("Ag", _fontNormal).Height + 20;
                maxLines = Math.Max(maxLines, requiredHeight);
            }
            return maxLines;
        }

        /// <summary>
        /// Draws one filled header cell per column with its upper-cased, wrapped name in bold, text
        /// colour on background colour. subtitleTotalHeight is the cell height the caller computed,
        /// and textHeightMargin is the top inset of the first text line. It leaves currentY just
        /// below the header row and padding back at the left margin, ready for the first data row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawTableHeaders(DataTable table, double[] colWidths, double subtitleTotalHeight, double textHeightMargin, ref double currentY, ref double padding)
        {
            padding = 30;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                _gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(_backgroundColor.R, _backgroundColor.G, _backgroundColor.B)), new XRect(padding, currentY, colWidths[i], subtitleTotalHeight));
                List<string> headerLines = WrapText(_gfx, table.Columns[i].ColumnName.ToUpper(), _fontNormal, colWidths[i] - 5);
                for (int j = 0; j < headerLines.Count; j++)
                {
                    _gfx.DrawString(headerLines[j], _fontBold, new XSolidBrush(XColor.FromArgb(_txtColor.R, _txtColor.G, _txtColor.B)), new XRect(padding, currentY + textHeightMargin + (j * _gfx.MeasureString("Ag", _fontNormal).Height), colWidths[i] - 5, subtitleTotalHeight), XStringFormats.TopCenter);
                }
                padding = padding + colWidths[i];
            }
            currentY = currentY + subtitleTotalHeight;
            padding = 30;
        }

        /// <summary>
        /// Greedy word wrap: words split on single spaces are appended to the current line until
        /// adding the next word would exceed maxWidth, which closes that line. A word that alone is
        /// wider than maxWidth is cut into width-fitting chunks by SplitText, and each chunk is
        /// placed like a word.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> WrapText(XGraphics gfx, string text, XFont font, double maxWidth)
        {
            string[] words = text.Split(' ');
            List<string> lines = new List<string>();
            string currentLine = "";

            foreach (string word in words)
            {
                if (gfx.MeasureString(word, font).Width > maxWidth)
                {
                    foreach (string split in this.SplitText(word, font, maxWidth, gfx))
                    {
                        // Width is checked with the trailing space already in currentLine, so a
                        // line closes slightly before text alone would reach maxWidth.
                        if (gfx.MeasureString(currentLine + split, font).Width > maxWidth)
                        {
                            lines.Add(currentLine.Trim());
                            currentLine = split + " ";
                        }
                        else
                        {
                            currentLine += split + " ";
                        }
                    }
                }
                else if (gfx.MeasureString(currentLine + word, font).Width > maxWidth)
                {
                    lines.Add(currentLine.Trim());
                    currentLine = word + " ";
                }
                else
                {
                    currentLine += word + " ";
                }
            }

            // Empty input still yields one empty line: Split returns a single "" word, currentLine
            // becomes " ", and the trimmed "" is added. Every cell therefore counts at least one
            // line when heights are computed.
            if (!string.IsNullOrEmpty(currentLine))
            {
                lines.Add(currentLine.Trim());
            }
            return lines;
        }

        /// <summary>
        /// Closes the current page's drawing context, appends a page, redraws the same header as
        /// the first page, and resets the cursors. startY goes back to 170 and currentX to 30; the
        /// caller's rowHeight value is only logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddNewPage(ref double startY, ref double rowHeight, ref double currentX)
        {
            string strMethodDetails = $"{System.Reflection.MethodBase.GetCurrentMethod().Name}";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE)) { List<Argument> arguments = new List<Argument> { new Argument { Name = "startY", Value = startY, Type = "Double" },  new Argument { Name = "rowHeight", Value = rowHeight, Type = "Double" },  new Argument { Name = "currentX", Value = currentX, Type = "Double" } }; MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Started", _classDetails, strMethodDetails, arguments), Applications.Core.LogLevel.TRACE); }

            // The page being left is done; PrintPDF labels every page at the end.
            _gfx.Dispose();
            _currentPage = _pdfDocument.AddPage();
            _gfx = XGraphics.FromPdfPage(_currentPage);
            // Kept equal to the number of pages so the final "of N" label is correct.
            this._pageNumber++;
            if (!string.IsNullOrEmpty(this._logoImagePath) && System.IO.File.Exists(this._logoImagePath))
            {
                XImage image = XImage.FromFile(this._logoImagePath);
                _gfx.DrawImage(image, 30, 40, 100, 100);
            }
            _gfx.DrawString(_reportsHeaderData.Title, _fontTitle, XBrushes.Black, new XRect(300, 40, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(this._currentDate.ToString(), _fontTitle, XBrushes.Black, new XRect(300, 50, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("AppVerTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 60, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ESNTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 70, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("VariantTxt", TargetMetadataType.Application), _fontTitle, XBrushes.Black, new XRect(300, 80, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ConnectionTypeTxt", TargetMetadataType.Application) + " " + _reportsHeaderData.ConnectionType, _fontTitle, XBrushes.Black, new XRect(300, 90, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("HardwareIDTxt", TargetMetadataType.Application) + " " + _reportsHeaderData.HardwareNumber, _fontTitle, XBrushes.Black, new XRect(300, 110, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("CalibrationDescriptionTxt", TargetMetadataType.Application) + " - " + _reportsHeaderData.CalibrationID, _fontTitle, XBrushes.Black, new XRect(300, 120, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_translationMetadataService.Get("ApplicationVersionTxt", TargetMetadataType.Application) + " - " + _reportsHeaderData.ApplicationVersion, _fontTitle, XBrushes.Black, new XRect(300, 130, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            _gfx.DrawString(_reportsHeaderData.Title, _fontTitle, XBrushes.Black, new XRect(30, 150, _currentPage.Width - 150, _currentPage.Height - 100), XStringFormats.TopLeft);
            // Matches the first page's content start, so every page puts its tables at the same
            // height.
            startY = 170;
            currentX = 30;

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Ended", _classDetails, strMethodDetails, null), Applications.Core.LogLevel.TRACE);
        }

        /// <summary>
        /// Cuts one word into pieces character by character: when adding a character makes the
        /// piece wider than maxWidth, that character is removed, the piece is stored, and a new
        /// piece starts with it. Example: if four characters fit, "ABCDEFGHI" gives "ABCD", "EFGH",
        /// "I". The last piece is always added, even if it is short.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> SplitText(string text, XFont font, double maxWidth, XGraphics gfx)
        {
            List<string> lines = new List<string>();
            string currentLine = "";
            for (int i = 0; i < text.Length; i++)
            {
                currentLine += text[i];
                if (gfx.MeasureString(currentLine, font).Width > maxWidth)
                {
                    currentLine = currentLine.Substring(0, currentLine.Length - 1);
                    lines.Add(currentLine);
                    currentLine = text[i].ToString();
                }
            }
            lines.Add(currentLine);
            return lines;
        }
    }
}
