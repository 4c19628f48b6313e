/*
 * Turns a Speed calibration file into its extracted contents and keeps only the configuration XML
 * and CBDX files when the XML lists every required section. ExtractCalibration runs the inherited
 * extraction first, unzips the first file it returns with the speed decrypter, and then deletes
 * the files the base step wrote. The first XML file among the unzipped files is deserialized by
 * ReadAndValidateXmlFile and checked by IsExpectedConfigFile. If that check fails, the whole
 * unzipped list is returned unfiltered. Logging goes through the shared MsgLogger, tagged with the
 * runtime class name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BaseServices.Services.ECUCalibration;
using Common;
using Common.Models;
using System.Runtime.CompilerServices;
using SecurityServices;
using MetadataServices.Services;
using System.Xml.Serialization;
using ELFA3Services.Models;
using System.Xml;
using System.Xml.XPath;
using EltaNia.Services.ECUCalibration;

namespace ELFA3Services.Services.ECUCalibration
{
    //Class to perform ELFA3 Speed calibration file decryption operations.
    public class ELFA3SpeedECUCalibrationService : EltaNia.Services.ZenvivanSpeedEcuCalibrationService
    {
        /// <summary>
        /// Set from GetType().Name, so a subclass logs under its own name rather than this class's.
        /// </summary>
        private readonly string className;

        // WebServiceWrapper can be null, so don't make it a mandatory parameter.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3SpeedECUCalibrationService(
            string workingDir,
            BaseServices.Services.IDataService dataService,
            MetadataServices.Metadata.IMetadataService metadataService,
            BaseServices.Services.WebServiceWrapper webServiceWrapper = null,
            BaseServices.Services.ICalFileDecrypter calFileDecrypter = null,
            MetadataServices.Services.IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, dataService, metadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService)
        {
            this.className = this.GetType().Name;
        }

        //Extracts the calibration file.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            string methodName = nameof(ExtractCalibration);

            #region Log Method Parameters
            // Building the argument list is skipped unless Debug logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(authToken), Value = authToken, Type = "AuthToken" },
                    new Argument { Name = nameof(calibrationFilePath), Value = calibrationFilePath, Type = "string" },
                    new Argument { Name = nameof(outputFolderPath), Value = outputFolderPath, Type = "string" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodBase.GetCurrentMethod().Name, className, methodName, argumentList), Applications.Core.LogLevel.Debug);
            }
            #endregion

            List<string> outputCalFiles = new List<string>();
            
            // The base class produces the intermediate file list; only its first entry is treated
            // as the zip archive below.
            outputCalFiles = base.ExtractCalibration(authToken, calibrationFilePath, outputFolderPath);
            

            if (outputCalFiles != null && outputCalFiles.Count > 0 )
            {
                // The base output paths are copied before the variable is reassigned, so they can
                // still be deleted after the archive is unzipped.
                List<string> originalFilePaths = new List<string>(outputCalFiles);
                // The cast requires CalFileDecrypter to be a SpeedCalibrationFileDecrypter at run
                // time; any other decrypter type makes this line throw InvalidCastException.
                outputCalFiles = ((SpeedCalibrationFileDecrypter)CalFileDecrypter).ExtractZipFile(outputCalFiles[0], null);
       
                // The base output files are deleted after the unzip has read them, whether or not
                // the unzip produced anything.
                DeleteFiles(originalFilePaths);

                if (outputCalFiles != null && outputCalFiles.Count > 0)
                {
                    // Both filters compare lower-cased names, so "CAL.XML" and "Data.CBDX" are
                    // matched.
                    List<string> xmlFiles = GetXmlFiles(outputCalFiles);
                    List<string> cbdxFiles = GetCbdxFiles(outputCalFiles);

                    // Only the first XML file is validated; with no XML file the result counts as
                    // invalid and the unfiltered list is kept.
                    var (isValid, configFile) = xmlFiles.Count > 0 ? ReadAndValidateXmlFile(xmlFiles[0]) : (false, (ELFAFlashFileConfigurations)null);

                    // On success the list is rebuilt with XML files first, then CBDX files, and
                    // any other extracted file is dropped. For example, ["a.xml", "b.cbdx",
                    // "c.txt"] becomes ["a.xml", "b.cbdx"]; if validation fails, all three are
                    // returned.
                    if (isValid == true)
                    {
                        outputCalFiles.Clear();
                        outputCalFiles.AddRange(xmlFiles);
                        outputCalFiles.AddRange(cbdxFiles);
                        
                    }

                    return outputCalFiles;
                }
                
            }
            
            // Reached only when the base step or the unzip gave null or an empty list; that value
            // is logged as an error and returned as is.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, MethodBase.GetCurrentMethod().Name, className, methodName, returnValue: new ReturnValue { Type = "List<string>", Value = outputCalFiles }), Applications.Core.LogLevel.Error);

            return outputCalFiles;
        }

        /// <summary>
        /// Retrieves a list of XML files from the provided list of file paths.
        /// </summary>
        /// <param name="filePaths">The list of file paths to filter.</param>
        /// <returns>A list of file paths that end with ".xml".</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetXmlFiles(List<string> filePaths)
        {
            // A null input is passed through as null rather than an empty list.
            if (filePaths == null)
            {
                return null;
            }

            return filePaths.Where(file => file.ToLower().EndsWith(".xml")).ToList();
        }

        /// <summary>
        /// Retrieves a list of CBDX files from the provided list of file paths.
        /// </summary>
        /// <param name="filePaths">The list of file paths to filter.</param>
        /// <returns>A list of file paths that end with ".cbdx".</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetCbdxFiles(List<string> filePaths)
        {
            // Unlike GetXmlFiles there is no null check here, so the caller must pass a non-null
            // list, as ExtractCalibration does.
            return filePaths.Where(file => file.ToLower().EndsWith(".cbdx")).ToList();
        }

        /// <summary>
        /// Deletes the specified files.
        /// </summary>
        /// <param name="filePaths">List of file paths to delete.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteFiles(List<string> filePaths)
        {
            string methodName = nameof(DeleteFiles);
            #region Log Method Parameters
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument { Name = "filePaths", Value = filePaths, Type= "List<string>" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodBase.GetCurrentMethod().Name, className, methodName, argumentList), Applications.Core.LogLevel.Debug);
            }
            #endregion

            // Delete the files
            foreach (var filePath in filePaths)
            {
                // Each file has its own try, so a locked or protected file is logged and the rest
                // are still deleted. A null list would throw at the foreach, outside this handler.
                try
                {
                    // Paths that no longer exist are skipped without logging.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception exc)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, MethodBase.GetCurrentMethod().Name, className, methodName, exception: exc), Applications.Core.LogLevel.Error);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodBase.GetCurrentMethod().Name, this.className, methodName), Applications.Core.LogLevel.Debug);
        }


        /// <summary>
        /// Reads and validates an XML file to ensure it contains the correct configuration.
        /// </summary>
        /// <param name="xmlFilePath">The path to the XML file.</param>
        /// <returns>Whether the configuration contains the expected entries, together with the deserialized configuration (null if the file could not be read).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public (bool IsValid, ELFAFlashFileConfigurations ConfigFile) ReadAndValidateXmlFile(string xmlFilePath)
        {
            string methodName = nameof(ReadAndValidateXmlFile);
            // Stays null when reading or deserializing fails, and IsExpectedConfigFile then
            // reports the file as invalid.
            ELFAFlashFileConfigurations configFile = null;

            try
            {
                var serializer = new XmlSerializer(typeof(ELFAFlashFileConfigurations));
                string xmlContent = File.ReadAllText(xmlFilePath);
                // With DTD processing prohibited, a document containing a DTD raises an
                // XmlException, which the catch below logs, leaving configFile null.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(new StringReader(xmlContent), readerSettings))
                {
                    configFile = (ELFAFlashFileConfigurations)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception exc)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, MethodBase.GetCurrentMethod().Name, className, methodName, exception: exc), Applications.Core.LogLevel.Error);
            }

            // Deserialization errors never leave this method; the caller sees them only as a false
            // result with a null configuration.
            return (IsExpectedConfigFile(configFile), configFile);
        }

        /// <summary>
        /// Validates if the provided ELFAFlashFileConfigurations object contains the expected configuration.
        /// </summary>
        /// <param name="configFile">The ELFAFlashFileConfigurations object to validate.</param>
        /// <returns>True if the configuration is valid, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsExpectedConfigFile(ELFAFlashFileConfigurations configFile)
        {
            // A configuration file name must equal one of these entries exactly, ignoring case; an
            // entry that only appears inside a longer name does not count.
            var expectedFiles = new List<string>
            {
                "_CalVectorMap",
                "_UDSConfig",
                "_EcuConfig",
                "_Header",
                "_Manifest"
            };

            bool status = false;

            // The result holds the expected names that are missing from the configuration. A null
            // configuration, table or file list becomes an empty name list, so all five names
            // count as missing. Extra or duplicate names in the configuration do not affect the
            // result. For example, a table with "_header", "_Manifest", "_EcuConfig" and
            // "_UDSConfig" leaves only "_CalVectorMap" missing.
            var mandatoryFiles = expectedFiles.Where(file => !(new List<string>(configFile?.ConfigurationTable?.ConfigurationFiles?.Select(configurationFile => configurationFile.Name).ToList()?? new List<string>())).Contains(file, StringComparer.OrdinalIgnoreCase)).ToList();

            // The configuration is valid only when all five expected names were found.
            if (!mandatoryFiles.Any())
            {
                status = true;
            }

            return status;
        }
    }
}
