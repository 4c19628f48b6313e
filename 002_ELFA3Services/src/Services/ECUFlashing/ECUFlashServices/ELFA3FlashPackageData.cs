namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    using System.Collections.Generic;
    using BaseServices.Services.ECUFlashing.Readers;
    using ELFA3Services.Models;

    /// <summary>
    /// This class has all the data related to ELFA3 Flash package.
    /// </summary>
    /// <seealso cref="T:BaseServices.Services.ECUFlashing.Readers.IFlashPackageData" />
    public class ELFA3FlashPackageData : IFlashPackageData
    {
        /// <summary>
        /// Gets or sets the SourceFilePaths, that are found in the FlashPackage folder.
        /// </summary>
        public IReadOnlyCollection<string> SourceFilePaths { get; internal set; }

        /// <summary>
        /// Gets or sets list of configurations applicable for flashing.
        /// </summary>
        internal SortedList<int, ConfigurationFile> ApplicableConfigsForFlashing { get; set; } = new SortedList<int, ConfigurationFile>();

        /// <summary>
        /// Gets all applicable blocks with their relative flash files.
        /// </summary>
        internal Dictionary<ConfigurationFile, FlashFile> ApplicableBlocksWithFlashFiles { get; private set; } = new Dictionary<ConfigurationFile, FlashFile>();

        /// <summary>
        /// Gets configurations to Flash file data
        /// </summary>
        internal Dictionary<ConfigurationFile, ELFA3ConfigFlashData> ConfigurationsFlashData { get; private set; } = new Dictionary<ConfigurationFile, ELFA3ConfigFlashData>();

        /// <summary>
        /// Gets or sets the effective reflash size.
        /// </summary>
        /// <value>
        /// The effective reflash size.
        /// </value>
        internal int EffectiveReflashSize { get; set; }

        /// <summary>
        /// Gets or sets the file data.
        /// </summary>
        /// <value>
        /// The file data.
        /// </value>
        public FlashFile FlashFileData { get; set; }

        /// <summary>
        /// Gets or sets the configuration XML data.
        /// </summary>
        /// <value>
        /// The configuration XML data.
        /// </value>
        internal ELFAFlashFileConfigurations ConfigXmlData { get; set; }
    }
}
