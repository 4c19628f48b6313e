namespace WebServices
{
    /// <summary>
    /// The fixed texts of the web services part.
    /// </summary>
    internal static class WebManagedServicesResources
    {
        /// <summary>
        /// Matches Webservice.Type of a REST service.
        /// </summary>
        internal const string PredefinedRESTWebserviceType = "REST";
        internal const string PredefinedNewWebserviceTypeCreationMessagePrefix = "Webservice type '";
        internal const string PredefinedNewWebserviceTypeCreationMessagePostfix = "' cannot be created.";
        internal const string PredefinedMaxMessageSizeInBytes = "2147483647";
    }
}
