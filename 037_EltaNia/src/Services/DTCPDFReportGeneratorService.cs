using EltaNia.Models.Reports;

namespace EltaNia.Services
{
    /// <summary>
    /// Concrete class to generate DTC PDF Report
    /// </summary>
    internal class DTCPDFReportGeneratorService : PDFReportGeneratorService
    {
        public DTCPDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        /// <summary>
        /// Overrides Generate() method of base class
        /// To Generate DTC PDF report
        /// </summary>
        /// <param name="request"></param>
        public override void Generate(ReportGenerationRequest request)
        {
            // The DTC PDF uses the shared base PDF printing.
            PrintPDF(request);
        }

    }
}
