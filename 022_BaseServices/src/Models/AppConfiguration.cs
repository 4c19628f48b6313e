namespace BaseServices.Models
{
    /// <summary>
    /// A class that contains the initalization parameters of the diagnostic tool.
    /// </summary>
    public class AppConfiguration
    {
        #region Properties

        /// <summary>
        /// The tool instance.
        /// </summary>
        public byte[] ToolInstance { get; set; }

        /// <summary>
        /// The tool identifier.
        /// </summary>
        public byte[] ToolID { get; set; }

        /// <summary>
        /// The tool version.
        /// </summary>
        public byte[] ToolVersion { get; set; }

        /// <summary>
        /// The path of the base directory for the application.
        /// </summary>
        public string BaseDir { get; set; }

        /// <summary>
        /// The path of the working directory for the application.
        /// </summary>
        public string WorkingDir { get; set; }

        /// <summary>
        /// The name of the user of the diagnostic tool.
        /// </summary>
        public string UserName { get; set; }
        #endregion
    }
}
