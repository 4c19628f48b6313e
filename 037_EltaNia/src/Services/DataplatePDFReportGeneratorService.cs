namespace EltaNia.Services
{
    using EltaNia.Models.Reports;

    /// <summary>
    /// Concrete class to generate Dataplate Report
    /// </summary>
    internal class DataplatePDFReportGeneratorService : PDFReportGeneratorService
    {
        public DataplatePDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        /// <summary>
        /// Overrides Generate() method of base class
        /// To Generate Dataplate Report
        /// </summary>
        /// <param name="request"></param>
        public override void Generate(ReportGenerationRequest request)
        {
            // The Dataplate PDF uses the base PDF printing without changes.
            PrintPDF(request);
        }
    }
}
