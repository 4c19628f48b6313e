/*
 * Produces a report as PDF: the constructor hands the request's data to the base generator, and
 * Generate prints the request passed to it.
 */
using EltaNia.Models.Reports;

namespace EltaNia.Services.ECUFlashing
{
    internal partial class SNRPDFReportGeneratorService : PDFReportGeneratorService
    {
        public SNRPDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        public override void Generate(ReportGenerationRequest request)
        {
            PrintPDF(request);
        }
    }
}
