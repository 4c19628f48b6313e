namespace EltaNia.Services
{
    using EltaNia.Models.Reports;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Audit Trail specific PDF Report Generator.
    /// </summary>
    internal class AuditTrailPDFReportGeneratorService : PDFReportGeneratorService
    {
        public AuditTrailPDFReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        /// <summary>
        /// Generate a report.  The type of the report is
        /// determined by the additional properties on the request object.
        /// </summary>
        /// <param name="request">Report information.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Generate(ReportGenerationRequest request)
        {
            // All report types are handled by the base PDF printing; this subclass adds no
            // behaviour of its own.
            PrintPDF(request);
        }
    }
}
