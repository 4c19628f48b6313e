/*
 * Holds the result of reading a flash package: the configuration XML, the blocks chosen for
 * flashing in flashing order, the flash file and parsed flash data for each block, and the summed
 * reflash size. The package reader fills these members after constructing the object.
 */
using BaseServices.Services.ECUFlashing.Readers;
using ELFA3Services.Models;
using System.Collections.Generic;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    public class ELFA3_V3_1FlashPackageData : IFlashPackageData
    {
        #region Implementation Of Private Members



        /// <summary>
        /// All three collections are created here, so the reader can add to them right after
        /// construction without null checks.
        /// </summary>
        public ELFA3_V3_1FlashPackageData()
        {
            ApplicableConfigsForFlashing = new SortedList<int, ConfigurationFile>();
            ApplicableBlocksWithFlashFiles = new Dictionary<ConfigurationFile, FlashFile>();
            ConfigurationsFlashData = new Dictionary<ConfigurationFile, ELFA3_V3_1ConfigFlashData>();
        }

        #endregion



        #region Implementation Of Public Members

        public IReadOnlyCollection<string> SourceFilePaths { get; internal set; }

        /// <summary>
        /// Keyed by flashing order. The reader puts a flash driver block at key 0 and the others at
        /// 1, 2, 3 in XML order, so enumerating the values yields the driver first.
        /// </summary>
        internal SortedList<int, ConfigurationFile> ApplicableConfigsForFlashing { get; set; }

        internal Dictionary<ConfigurationFile, FlashFile> ApplicableBlocksWithFlashFiles { get; private set; }

        internal Dictionary<ConfigurationFile, ELFA3_V3_1ConfigFlashData> ConfigurationsFlashData { get; private set; }

        internal int EffectiveReflashSize { get; set; }

        public FlashFile FlashFileData { get; set; }

        internal ELFAFlashFileConfigurations ConfigXmlData { get; set; }

        #endregion
    }
}
