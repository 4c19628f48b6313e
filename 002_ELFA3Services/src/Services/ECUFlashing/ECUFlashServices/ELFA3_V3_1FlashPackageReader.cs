/*
 * Reads a flash package made of an XML configuration file plus the flash files it names, and
 * builds an ELFA3_V3_1FlashPackageData from them. ReadPackage deserializes the XML and asks
 * BuildFlashingBlocks to pick one package file for each participating block name and to order the
 * blocks. It then loads each chosen file through the reader that ZenvivanFlashFileReaderProvider
 * returns for the system type. Errors inside ReadPackage's try, whether thrown or signalled by a
 * null block list, are logged by its catch, which returns null instead of partly filled data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Exceptions;
using Common.Models;
using ELFA3Services.Models;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    internal class ELFA3_V3_1FlashPackageReader : FlashPackageReader
    {
        #region Private Variables

        private readonly string _className = "ELFA3_V3_1FlashPackageReader";
        private string _systemType;
        /// <summary>
        /// These are the block names a package must supply. ReadPackage requires the built block
        /// list to have exactly as many entries as this list.
        /// </summary>
        private readonly List<string> FlashPackageBlocksParticipated;

        #endregion


        #region Implementation Of Inherited Members



        internal ELFA3_V3_1FlashPackageReader(List<string> filesInFlashPackage,string systemType) : base(filesInFlashPackage)
        {
            _systemType = string.Empty;
            FlashPackageBlocksParticipated = new List<string>
            {
                "FCSSecurityUtility","Application","BatteryVoltage","VehiclePower",
                "StockBootConfiguration","SetupEnvironmentRLComm","Restart"
            };
            _systemType = systemType;
        }




        public override IFlashPackageData ReadPackage()
        {
            string actionDescription = "Reading Flash Package Files";
            ELFA3_V3_1FlashPackageData flashPackageData = null;



            // Only a list with a count of zero or less skips reading and returns null. A null list
            // passes this test, because the lifted comparison null <= 0 is false, and the
            // exception that follows inside the try is caught.
            if (!(FilesInFlashPackage?.Count <= 0))
            {
                try
                {
                    // An empty or null system type is rejected before any file is read, because it
                    // later selects the flash file reader.
                    if (string.IsNullOrEmpty(_systemType))
                    {
                        throw new DiagnosticException("Invalid system type.");
                    }
                    // The first file ending in .xml, in any letter case, is the configuration. If
                    // there is none, FirstOrDefault gives null and File.ReadAllText throws, which
                    // the catch turns into a null result.
                    var xmlData = File.ReadAllText(FilesInFlashPackage.FirstOrDefault(e => e.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)));


                    var configXmlSerializer = new XmlSerializer(typeof(ELFAFlashFileConfigurations));
                    var configXmlData =
                        (ELFAFlashFileConfigurations)
                        configXmlSerializer.Deserialize(new StringReader(xmlData));


                    if (!HasValidPackageData(configXmlData))
                    {
                        throw new DiagnosticException("Unable to read flash file configuration data.");
                    }



                    var sortedApplicableFlashingBlocksToFlashPackage = BuildFlashingBlocks(configXmlData);


                    // A null list means some block matched zero or several package files. A count
                    // other than the number of participating names also fails the package, for
                    // example six when one name has no entry in the XML or has an empty Src.
                    if ((sortedApplicableFlashingBlocksToFlashPackage == null) ||
                        (FlashPackageBlocksParticipated.Count != sortedApplicableFlashingBlocksToFlashPackage.Count))
                    {
                        throw new DiagnosticException("Unable to identify applicable flash file configuration data.");
                    }



                    flashPackageData = new ELFA3_V3_1FlashPackageData
                    {
                        ConfigXmlData = configXmlData,
                        ApplicableConfigsForFlashing = sortedApplicableFlashingBlocksToFlashPackage
                    };



                    // Values are walked in key order, so the flash driver block at key 0 is loaded
                    // first and its size is added first.
                    foreach (var flashingBlockData in flashPackageData.ApplicableConfigsForFlashing.Values)
                    {
                        FlashFile flashFileData = null;

                        if (!flashPackageData.ApplicableBlocksWithFlashFiles.TryGetValue(flashingBlockData,
                                out flashFileData))
                        {
                            // A source path that does not exist is not rejected here.
                            // flashFileData stays null, and the check below throws with the block
                            // name.
                            if (File.Exists(flashingBlockData.ActiveSourceFile))
                            {
                                var flashFileReader =
                                    new ZenvivanFlashFileReaderProvider().GetFlashFileReader(
                                        _systemType);
                                var configFlashData = new ELFA3_V3_1ConfigFlashData();


                                // All three conditions must hold, in order: the reader must be an
                                // IntelHexFile, its Load of the block's file must return 255, and
                                // ELFA3_V3_1ConfigFlashData.Load must accept the block with that
                                // reader. Short-circuiting keeps later steps from running after an
                                // earlier one fails.
                                if ((flashFileReader is IntelHexFile) &&
                                    (255 ==
                                     (int)((IntelHexFile)flashFileReader).Load(flashingBlockData.ActiveSourceFile)) &&
                                    configFlashData.Load(flashingBlockData, (IntelHexFile)flashFileReader))
                                {
                                    flashFileData = flashFileReader;


                                    flashPackageData.ApplicableBlocksWithFlashFiles.Add(flashingBlockData, flashFileData);
                                    flashPackageData.ConfigurationsFlashData.Add(flashingBlockData, configFlashData);


                                    // EffectiveFlashSize is cast to int before it is added. For
                                    // example, blocks of 1024 and 4096 give a package total of
                                    // 5120.
                                    flashPackageData.EffectiveReflashSize += (int)configFlashData.EffectiveFlashSize;
                                }
                                else
                                {
                                    throw new DiagnosticException("Unable to open or read flash file : " +
                                        flashingBlockData.ActiveSourceFile);
                                }
                            }
                        }


                        if (flashFileData == null)
                        {
                            throw new DiagnosticException("Unable to identify flash file information corresponding to " +
                                                          flashingBlockData.Name);
                        }



                        if (flashPackageData.ApplicableBlocksWithFlashFiles.ContainsKey(flashingBlockData))
                        {
                            flashPackageData.ApplicableBlocksWithFlashFiles[flashingBlockData] = flashFileData;
                        }
                        else
                        {
                            flashPackageData.ApplicableBlocksWithFlashFiles.Add(flashingBlockData, flashFileData);
                        }
                    }



                }
                catch (Exception ex)
                {
                    // Any exception, including XML deserialization errors and duplicate-key
                    // errors, discards the partial data, so null is returned rather than a package
                    // with only some blocks loaded.
                    flashPackageData = null;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                                    "Error occurred while executing " + actionDescription +
                                                    " in " + _className, _className, actionDescription,
                                                    null, null, ex),
                                                LogLevel.Error);
                }
            }



            return flashPackageData;
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// True only when the deserialized object, its ConfigurationTable and its
        /// ConfigurationFiles are all non-null and the list has at least one entry.
        /// </summary>
        private bool HasValidPackageData(ELFAFlashFileConfigurations configXmlData)
        {
            return (configXmlData != null) && ((configXmlData.ConfigurationTable?.ConfigurationFiles?.Any()) == true);
        }





        /// <summary>
        /// For each configuration entry whose Name is a participating block, picks the single
        /// package file listed in its Src and gives the entry an order key. Flashdriver "1" gets
        /// key 0; the rest get 1, 2, 3 in XML order. For example, entries Application,
        /// StockBootConfiguration with Flashdriver "1", and Restart get keys 1, 0 and 2. Returns an
        /// empty list when the XML has no configuration files, and null when a participating entry
        /// matches zero or several package files.
        /// </summary>
        private SortedList<int, ConfigurationFile> BuildFlashingBlocks(ELFAFlashFileConfigurations configXmlData)
        {
            string actionDescription = "Build Flash Blocks";
            var sortedApplicableFlashBlocks = new SortedList<int, ConfigurationFile>();


            if (configXmlData?.ConfigurationTable?.ConfigurationFiles == null)
            {
                return sortedApplicableFlashBlocks;
            }


            int index = 0;
            foreach (var configFile in configXmlData.ConfigurationTable.ConfigurationFiles)
            {
                // List<string>.Contains compares exactly, so a name that differs only in letter
                // case is not picked up.
                if (FlashPackageBlocksParticipated.Contains(configFile.Name))
                {
                    // Entries with an empty Src are skipped without error. This leaves the block
                    // count short, which fails ReadPackage's count check.
                    if (!((configFile?.Src.Count) <= 0))
                    {
                        // Only the file-name part of each package path is compared against Src, so
                        // the folder a package file sits in does not matter.
                        var applicableFiles = FilesInFlashPackage.Where(f=>configFile.Src.Contains(Path.GetFileName(f))).ToList();
                        if (1 > applicableFiles.Count)
                        {
                            MsgLogger.Instance.WriteLine(
                                    Conversions.BuildLogMsg(LogLevel.Error,
                                        "Invalid Flash File Group : " + configFile.Name +
                                        ". One or more files expected to participate in flashing not found.",
                                    _className, actionDescription),
                                    LogLevel.Error);
                            // Null ends the loop at the first bad entry, and ReadPackage treats it
                            // as a failure.
                            sortedApplicableFlashBlocks = null;
                            break;
                        }



                        if (1 == applicableFiles.Count)
                        {
                            // ActiveSourceFile is written onto the deserialized entry itself, and
                            // ReadPackage later opens the file it names.
                            configFile.ActiveSourceFile = applicableFiles[0];

                            if ("1".Equals(configFile.Flashdriver))
                            {
                                // A second entry with Flashdriver "1" would reuse key 0.
                                // SortedList.Add throws on a duplicate key, and that exception
                                // leaves this method and is caught in ReadPackage.
                                sortedApplicableFlashBlocks.Add(0, configFile);
                            }
                            else
                            {
                                // Pre-increment makes the first non-driver key 1, which keeps key
                                // 0 free for the driver wherever it appears in the XML.
                                sortedApplicableFlashBlocks.Add(++index, configFile);
                            }
                        }
                        else
                        {
                            MsgLogger.Instance.WriteLine(
                                    Conversions.BuildLogMsg(LogLevel.Error,
                                        "Invalid Flash File Group : " + configFile.Name +
                                        ". Two or more files expected to participate in flashing not found.",
                                    _className, actionDescription),
                                    LogLevel.Error);
                            sortedApplicableFlashBlocks = null;
                            break;
                        }
                    }
                }
            }

            return sortedApplicableFlashBlocks;
        }

        #endregion
    }
}
