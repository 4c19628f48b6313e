using EltaNia.Models.Reports;

namespace EltaNia.Services
{
    internal class FnPPDFReportGeneratorService : PDFReportGeneratorService
    {
        /// <summary>
        /// This override only passes the request on to PrintPDF.
        /// </summary>
        public override void Generate(ReportGenerationRequest request)
        {
            PrintPDF(request);
        }
    }
}
