/*
 * Produces the template transfer PDF report by passing the request to the inherited PrintPDF. The
 * constructor gives the base class only the request's Data and the translation service.
 */
using System.Runtime.CompilerServices;

namespace EltaNia.Services.Workorder
{
    internal class TemplateTransferPDFReportGeneratorService : PDFReportGeneratorService
    {
        /// <summary>
        /// Only request.Data reaches the base constructor; Generate gets the whole request when it
        /// is called.
        /// </summary>
        public TemplateTransferPDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Generate(Models.Reports.ReportGenerationRequest request)
        {
            PrintPDF(request);
        }
    }
}
