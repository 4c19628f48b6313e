/*
 * Reads an ELFA3 flash package into an ELFA3FlashPackageData. ReadPackage finds the package's
 * .hexConfigurations XML, deserializes it and checks that it has configuration entries
 * (ValidateHexConfiguration). BuildFlashingBlocks then keeps the entries with listed names, pairs
 * each with exactly one package file and orders them with the flash driver first. Each chosen
 * source is loaded as an Intel hex file through the reader for the system type, and the readers,
 * per-configuration flash data and summed flash size are stored. Any failure is logged and turns
 * the result into null rather than an exception.
 */
namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using EltaNia.Services.ECUFlashServices.FlashFileReaders;
    using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
    using BaseServices.Services.ECUFlashing.Readers;
    using Common;
    using Common.Exceptions;
    using Common.Models;
    using ELFA3Services.Models;

    /// <summary>
    /// ELFA3 concrete implementation for FlashPackageReader. 
    /// </summary>
    internal class ELFA3FlashPackageReader : FlashPackageReader
    {
        /// <summary>
        /// Used both as the log message suffix and as the method-name argument of every error log
        /// written by this reader.
        /// </summary>
        private readonly string methodNameNotAvailable;
        private readonly string elfA3SystemType;
        /// <summary>
        /// Names of the configuration entries taken for flashing; entries with any other name are
        /// ignored, and ReadPackage requires exactly this many blocks, currently seven, to be
        /// built.
        /// </summary>
        private readonly List<string> configurationBlackList;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ELFA3Services.Services.ECUFlashing.ECUFlashServices.ELFA3FlashPackageReader"/> class.
        /// </summary>
        /// <param name="filesInFlashPackage">The files in flash package.</param>
        /// <param name="systemType">The system type (vehicle type) for the active dataset.</param>
        internal ELFA3FlashPackageReader(List<string> filesInFlashPackage, string systemType) : base(filesInFlashPackage)
        {
            this.elfA3SystemType = string.Empty;
            this.configurationBlackList = new List<string>
            {
                "11_A_ExternalCalibration",
                "11_B_Calibration",
                "41_A_Calibration",
                "CrcData",
                "45_Calibration",
                "46_Calibration",
                "47_Calibration"
            };

            // Overwrites the empty default set above; ReadPackage rejects a null or empty system
            // type.
            this.elfA3SystemType = systemType;
            this.methodNameNotAvailable = "Method name not available";
        }

        /// <summary>
        /// Gets the flash package data for ELFA3 for provided system type
        /// </summary>
        /// <returns>The <see cref="T:BaseServices.Services.ECUFlashing.Readers.IFlashPackageData"/>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Fortify", "Path Manipulation", Justification = "Trusted paths will be sent so there is no risk of path traversal")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "LocalizableElement", Justification = "Used for logging no need to localize.")]
        public override IFlashPackageData ReadPackage()
        {
            string methodName = "ELFA3FlashPackageReader.ReadPackage";
            ELFA3FlashPackageData flashPackage = null;

            // A lifted comparison with a null collection is false, so a null file list passes this
            // check and fails later inside the try. An empty list returns null here without
            // logging.
            if (this.FilesInFlashPackage?.Count <= 0)
            {
                return flashPackage;
            }

            try
            {
                if (string.IsNullOrEmpty(this.elfA3SystemType))
                {
                    throw new DiagnosticException("System type is not Valid.");
                }

                // If no file ends with .hexConfigurations, FirstOrDefault yields null and
                // File.ReadAllText throws, which the catch turns into a null result; with several
                // such files only the first is read.
                var flashInfoFile = File.ReadAllText(this.FilesInFlashPackage.FirstOrDefault(a => a.EndsWith(".hexConfigurations", StringComparison.OrdinalIgnoreCase)));
                var configurationXml = new XmlSerializer(typeof(ELFAFlashFileConfigurations));
                var configXmlData = (ELFAFlashFileConfigurations)configurationXml.Deserialize(new StringReader(flashInfoFile));

                if (!this.ValidateHexConfiguration(configXmlData))
                {
                    throw new DiagnosticException("Configuration file is incomplete");
                }

                // Only exceptions thrown by BuildFlashingBlocks reach the catch below. Duplicate
                // keys from the SortedList, such as two flash driver entries, throw there and also
                // end as a null result.
                var configFiles = 
                    this.BuildFlashingBlocks(configXmlData);
                // Null means a listed configuration had zero or several matching files. A count
                // different from the name list means some listed name was missing from the XML or
                // had no sources.
                if (configFiles == null || this.configurationBlackList.Count != configFiles.Count)
                {
                    throw new DiagnosticException("Configuration file is incomplete");
                }

                // The ConfigurationFile objects in ApplicableConfigsForFlashing are the same
                // instances held in ConfigXmlData, now carrying the ActiveSourceFile set by
                // BuildFlashingBlocks.
                flashPackage = new ELFA3FlashPackageData
                {
                    ConfigXmlData = configXmlData,
                    ApplicableConfigsForFlashing = configFiles
                };

                // Values come in ascending key order: the flash driver at key 0 first, then the
                // other blocks in their XML order.
                foreach (var config in flashPackage.ApplicableConfigsForFlashing.Values)
                {
                    FlashFile flashfile = null;
                    if (!flashPackage.ApplicableBlocksWithFlashFiles.TryGetValue(config, out flashfile))
                    {
                        // A missing source file leaves flashfile null, which the check below turns
                        // into an exception.
                        if (File.Exists(config.ActiveSourceFile))
                        {
                            // A new provider and reader are created for each configuration, so
                            // every block keeps its own loaded reader.
                            FlashFileReaderProvider readerProvider = new ZenvivanFlashFileReaderProvider();
                            var fileReader = readerProvider.GetFlashFileReader(this.elfA3SystemType);

                            var flashConfigData = new ELFA3ConfigFlashData();
                            var configReader = fileReader as IntelHexFile;

                            // The reader must be an IntelHexFile, its Load of the source file must
                            // return 255, and ELFA3ConfigFlashData.Load must accept the
                            // configuration; if any of these fails, reading stops with an
                            // exception.
                            if (configReader != null && 255 == (int)configReader.Load(config.ActiveSourceFile) &&
                                flashConfigData.Load(config, configReader))
                            {
                                flashfile = fileReader;
                                flashPackage.ApplicableBlocksWithFlashFiles.Add(config, flashfile);
                                flashPackage.ConfigurationsFlashData.Add(config, flashConfigData);
                                // Sums each block's effective flash size, truncated to int, for
                                // example 0x8000 and 0x4000 give 0xC000 in total.
                                flashPackage.EffectiveReflashSize += (int)flashConfigData.EffectiveFlashSize;
                            }
                            else
                            {
                                throw new DiagnosticException("Intel Hex File could not be read : " + config.ActiveSourceFile);
                            }
                        }
                    }

                    if (flashfile == null)
                    {
                        throw new DiagnosticException("Failed to read Intel Hex file for configuration : " + config.Name);
                    }

                    if (flashPackage.ApplicableBlocksWithFlashFiles.ContainsKey(config))
                    {
                        flashPackage.ApplicableBlocksWithFlashFiles[config] = flashfile;
                    }
                    else
                    {
                        flashPackage.ApplicableBlocksWithFlashFiles.Add(config, flashfile);
                    }
                }
            }
            catch (Exception e)
            {
                // Callers get null for every failure, including a bad system type, a missing or
                // invalid XML file and an unreadable hex file.
                flashPackage = null;
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(Applications.Core.LogLevel.Error,
                        "Error in " + methodName + " : " + this.methodNameNotAvailable,
                        this.methodNameNotAvailable,
                        methodName,
                        exception: e),
                    Applications.Core.LogLevel.Error);
            }

            return flashPackage;
        }

        /// <summary>
        /// Validates configurations in file.
        /// </summary>
        /// <param name="e">Flash File Xml Data</param>
        /// <returns><c>true</c> if xml is not null and has configuratins defined., otherwise <c>false</c>.</returns>
        private bool ValidateHexConfiguration(ELFAFlashFileConfigurations e)
        {
            // True only when the table exists and lists at least one configuration file; an empty
            // list counts as incomplete.
            return e != null && e.ConfigurationTable?.ConfigurationFiles?.Any() == true;
        }

        /// <summary>
        /// Builds the flashing blocks by analysing xml data.
        /// Error will be logged when there are no src files found for a configuration.
        /// </summary>
        /// <param name="configXmlData">The configure XML data.</param>
        /// <returns>Returns the config files  in system type with sources.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Fortify", "Path Manipulation", Justification = "Trusted paths will be sent so there is no risk of path traversal")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "LocalizableElement", Justification = "Used for logging no need to localize.")]
        private SortedList<int, ConfigurationFile> BuildFlashingBlocks(ELFAFlashFileConfigurations configXmlData)
        {
            string methodName = "ELFA3FlashPackageReader.BuildFlashingBlocks";
            SortedList<int, ConfigurationFile> list = new SortedList<int, ConfigurationFile>();
            // Returns an empty list, not null, when the table is missing; ReadPackage then fails
            // the count check.
            if (configXmlData?.ConfigurationTable?.ConfigurationFiles == null)
            {
                return list;
            }

            int nCount = 0;
            foreach (ConfigurationFile data in configXmlData.ConfigurationTable.ConfigurationFiles)
            {
                // Entries with names not in the list are skipped and use no key.
                if (this.configurationBlackList.Contains(data.Name))
                {
                    // Entries with an empty Src list are skipped without an error, so the missing
                    // block surfaces only as a count mismatch in ReadPackage.
                    if (data?.Src.Count <= 0)
                    {
                        continue;
                    }

                    // Matches on the file name part of each package path only, so the same name in
                    // two subfolders counts as two matches.
                    var sourceFile = this.FilesInFlashPackage.Where(file => data.Src.Contains(Path.GetFileName(file))).ToList();
                    if (1 > sourceFile.Count)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Source file not found for configuration: " + data.Name + " in the source package. Reflash validation failed!", this.methodNameNotAvailable, methodName), Applications.Core.LogLevel.Error);
                        list = null;
                        break;
                    }
                    else if (1 == sourceFile.Count)
                    {
                        // Stores the full package path on the deserialized entry for ReadPackage
                        // to load.
                        data.ActiveSourceFile = sourceFile[0];
                        // Only the exact string "true" marks the flash driver; it takes key 0 so
                        // it sorts and flashes first.
                        if ("true".Equals(data.Flashdriver))
                        {
                            list.Add(0, data);
                        }
                        else
                        {
                            // Pre-increment gives the other blocks keys 1, 2, 3 in XML order; for
                            // example a driver, then two blocks yield keys 0, 1, 2 whatever their
                            // position in the XML.
                            list.Add(++nCount, data);
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Multiple source file found for configuration: " + data.Name + " in the source package.", this.methodNameNotAvailable, methodName), Applications.Core.LogLevel.Error);
                        list = null;
                        break;
                    }
                }
            }

            return list;
        }
    }
}
