/*
 * Chooses a report generator by first switching on the request's report type, PDF or Excel, and
 * then on its feature type. Feature types are compared against constants exposed by the feature
 * service classes. Each generator receives the request and the translation metadata service given
 * at construction. Any pair not listed returns null, for example an Excel report for a feature
 * other than work orders.
 */
using EltaNia.Models.Reports;
using EltaNia.Services;
using EltaNia.Services.ECUFlashing;
using EltaNia.Services.Workorder;
using MetadataServices.Metadata;

namespace VelriVex.Factory
{
    public class ReportGeneratorServiceFactory
    {
        /// <summary>
        /// Held for the factory's lifetime and handed to every generator it creates.
        /// </summary>
        private ITranslationMetadataService _translationMetadata;
        public ReportGeneratorServiceFactory(ITranslationMetadataService translationMetadataService)
        {
            _translationMetadata = translationMetadataService;     
        }

        public IReportGeneratorService GetReportGeneratorService(ReportGenerationRequest request)
        {
            ReportType reportType = request.ReportType;

            switch (reportType)
            {
                case ReportType.PDF:
                    // The case labels are constants taken from other classes, so which generator a
                    // feature gets depends on the values those classes define.
                    switch (request.FeatureType)
                    {
                        case WorkorderService.FEATURETYPE:
                            return new DTCPDFReportGeneratorService(request, _translationMetadata);
                        case RalviNex.Services.TELMERIOFnPService.FEATURETYPE:
                            return new FnPPDFReportGeneratorService(request, _translationMetadata);
                        case DataplateService.FEATURETYPE:
                            return new DataplatePDFReportGeneratorService(request, _translationMetadata);
                        case AuditTrailService.FEATURETYPE:
                            return new AuditTrailPDFReportGeneratorService(request, _translationMetadata);
                        case SelreBex.Services.ECUFlashing.ECUFlashServices.MPCMECUFlashService.FEATURE_ID:
                            return new SNRPDFReportGeneratorService(request, _translationMetadata);                                         
                        // Matched against the work order service's feature id rather than its
                        // feature type, and selects the image report generator.
                        case WorkorderService.FEATURE_ID:
                            return new CreateImagePDFReportGeneratorService(request, _translationMetadata);
                        case TemplateTransferService.FEATURETYPE:
                            return new TemplateTransferPDFReportGeneratorService(request, _translationMetadata);
                    }
                    break;

                // Only the work-order feature type has an Excel generator; every other feature
                // breaks out to the null return.
                case ReportType.EXCEL:
                    switch (request.FeatureType)
                    {
                        case WorkorderService.FEATURETYPE:
                            return new DTCExcelReportGeneratorService(request, _translationMetadata);
                    }
                    break;
            }
            // Also reached for any report type other than PDF or EXCEL.
            return null;
        }
    }
}
