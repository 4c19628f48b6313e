namespace EltaNia.Services.Workorder
{
    /// <summary>
    /// The template transfer feature as the report factory keys it: the FeatureType its failed-transfer dialog puts on a report request.
    /// </summary>
    public static class TemplateTransferService
    {
        public const string FEATURETYPE = "TemplateTransferFailedDialogContext";
    }
}
