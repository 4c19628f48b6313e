using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using EltaNia.Models.Reports;
using EltaNia.Services;
using PdfSharp.Fonts;
using Xunit;

namespace EltaNia.Tests
{
    public class ReportTests
    {
        // The reports name Windows fonts; here every face is drawn with a font of this machine.
        private sealed class MachineFonts : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }

        static ReportTests() { if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new MachineFonts(); }

        private static ReportGenerationRequest Request(SimSystem sim, ReportType type, string file)
        {
            var table = new DataTable();
            table.Columns.Add("Code");
            table.Columns.Add("Description");
            table.Rows.Add("P0117", "Coolant high");
            return new ReportGenerationRequest(Path.Combine(sim.Dir, file), new List<ReportTableSection> { new ReportTableSection(table, "Faults") }, type,
                new ReportsHeaderData { Title = "Fault report", HardwareNumber = "HW1", ConnectionType = "SIM" }, "FAULTS");
        }

        [Fact]
        public void FaultReportIsWrittenAsAnExcelWorkbookOfTheFaults()
        {
            using (var sim = new SimSystem())
            {
                var excel = Request(sim, ReportType.Excel, "faults.xlsx");
                new DTCExcelReportGeneratorService(excel, sim.Metadata.TranslationMetadata).Generate(excel);
                using (var book = new XLWorkbook(excel.OutputPath))
                {
                    var cells = book.Worksheets.Single().CellsUsed().Select(c => c.GetString()).ToList();
                    Assert.Equal("Fault report", cells.First());
                    Assert.Contains("P0117", cells);
                    Assert.Contains("Coolant high", cells);
                }
            }
        }
    }
}
