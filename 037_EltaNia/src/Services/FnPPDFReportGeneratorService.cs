/*
 * Produces a report as PDF: the constructor gives the base class only the request's data and the
 * translation service, and Generate hands the request to inherited PrintPDF.
 */
using EltaNia.Models.Reports;

namespace EltaNia.Services
{
    internal class FnPPDFReportGeneratorService : PDFReportGeneratorService
    {
        public FnPPDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        public override void Generate(ReportGenerationRequest request)
        {
            PrintPDF(request);
        }
    }
}
