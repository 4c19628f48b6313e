using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using EltaNia.Models.Reports;
using EltaNia.Services;
using PdfSharp.Pdf.IO;
using Xunit;

namespace EltaNia.Tests
{
    public class ReportPagesTests
    {
        // A fault list longer than a page: each page is labelled with its number of the report's page count.
        [Fact]
        public void EveryPdfPageIsLabelledWithThePageCount()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ReportTests).TypeHandle);
            using (var sim = new SimSystem())
            {
                var table = new DataTable();
                table.Columns.Add("Code");
                for (int i = 0; i < 60; i++) table.Rows.Add("P" + i);
                var request = new ReportGenerationRequest(Path.Combine(sim.Dir, "faults.pdf"), new List<ReportTableSection> { new ReportTableSection(table) }, ReportType.PDF,
                    new ReportsHeaderData { Title = "Fault report" }, "FaultsDashBoardViewModel");
                new DTCPDFReportGeneratorService(request, sim.Metadata.TranslationMetadata).Generate(request);
                var pdf = PdfReader.Open(request.OutputPath, PdfDocumentOpenMode.Import);
                Assert.True(pdf.PageCount > 1);
                for (int page = 0; page < pdf.PageCount; page++)
                    Assert.Contains($"(Page {page + 1} of {pdf.PageCount})", Encoding.ASCII.GetString(pdf.Pages[page].Contents.CreateSingleContent().Stream.UnfilteredValue));
            }
        }
    }
}
