/*
 * Moves image documents in and out of password-protected zip packages that each hold one XML file.
 * ExtractImage checks that no archive entry points outside a temporary folder, extracts the
 * archive there, and loads the first entry as XML. ImportImage and ExportImage then rebuild that
 * XML into a new document and hand it to CreatedEncryptedPackage to zip. CreateImage builds the
 * document by filling ImageInputArguments with parameter and DTC data, serializing it to a
 * temporary file, and packaging that file. It raises ImageCreationStatus once per parameter and
 * stops on cancellation. Import and export log failures and return an error code, while
 * CreateImage logs the exception and rethrows it.
 */
using Applications.Core;
using EltaNia.Models.Workorder;
using Common;
using Common.Models;
using CommServices.Models;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using BaseServices.Models;
using BaseServices;
using EltaNia.Models.Workorder.Image;
using System.Threading;

namespace EltaNia.Services
{
    public partial class ImageServices
    {
        /// <summary>
        /// Starts with an empty handler so CreateImage can raise the event with no null check even
        /// when nobody has subscribed.
        /// </summary>
        internal event EventHandler<ISCMImageCreationEventArgs> ImageCreationStatus = delegate { };

        #region Import Image
        /// <summary>
        /// Takes the Image element from an exported package at sourceFilePath, stores it as the
        /// root of a new XML file, and packs that file into destinationFilePath.
        /// </summary>
        internal ErrorCodes ImportImage(string sourceFilePath, string destinationFilePath)
        {
            // Stays at the failure code unless packaging succeeds, so any thrown exception or a
            // null extraction result is reported as a failed import.
            ErrorCodes errorCode = ErrorCodes.ImportImageFilesFailed;
            try
            {

                // Returns null if the archive could not be opened, checked, extracted or parsed;
                // that case skips straight to the failure return.
                XmlDocument image = ExtractImage(sourceFilePath);

                if (image != null)
                {
                    string filename = string.Empty;
                    XmlNode node = image.SelectSingleNode("/ExportedImage/Image");
                    // Only backslash separators are split here, so a path that uses forward
                    // slashes is treated as one long file name.
                    var path = sourceFilePath.Split('\\');
                    // For example, "D:\images\truck.img" gives "truck", and
                    // "D:\images\truck.170ISCMIMG" also gives "truck". That name, with no
                    // extension, becomes the temporary file to be zipped.
                    if (path[path.Length - 1].Contains(".img"))
                    {
                        filename = path[path.Length - 1].Replace(".img", "");
                    }
                    else
                    {
                        filename = path[path.Length - 1].Replace(".170ISCMIMG", "");
                    }
                    string tempfile = Path.Combine(Path.GetTempPath(), filename);


                    XmlDocument newimage = new XmlDocument();
                    XmlDeclaration xmldecl;
                    xmldecl = newimage.CreateXmlDeclaration("1.0", "UTF-8", null);
                    // Only the exported file's Image element is copied under a fresh UTF-8
                    // declaration, as the work order stores an image. If that element is missing,
                    // node is null and the catch below turns it into a failed import.
                    newimage.LoadXml(xmldecl.OuterXml + node.OuterXml);

                    // Writes the new document into the system temp folder under the bare file
                    // name, so a later import with the same name overwrites it.
                    newimage.Save(tempfile);

                    //save back to new format for PC
                    bool bolResult = CreatedEncryptedPackage(tempfile, destinationFilePath);
                    // The temporary file is removed whether packaging succeeded or not; only
                    // bolResult decides the returned code.
                    if (File.Exists(tempfile))
                        System.IO.File.Delete(tempfile);

                    if (bolResult)
                        errorCode = ErrorCodes.NoError;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return errorCode;
        }

        /// <summary>
        /// Shared by import and export: unzips the archive into the "SCMImageFiles" temp folder,
        /// loads the first entry as XML, and removes the folder again. Any failure is logged and
        /// returns null.
        /// </summary>
        private XmlDocument ExtractImage(string archiveFile)
        {
            XmlDocument concertedFile = null;
            var source = "";
            var tempPath = Path.Combine(Path.GetTempPath(), "SCMImageFiles");
            try
            {
                var extractedtofile = false;
                using (ZipFile zip = new ZipFile(archiveFile, Encoding.UTF8))
                {
                    // Must be the same password that CreatedEncryptedPackage sets, or packages
                    // written by this class could not be read back here.
                    zip.Password = "<zip-password>";
                    // Runs before extraction so that one unsafe entry name stops the whole archive
                    // before any file is written; the exception is caught below and the method
                    // returns null.
                    EnsureEntriesStayInFolder(zip, tempPath);
                    // Existing files from an earlier extraction into the same folder are
                    // overwritten without a prompt.
                    zip.ExtractAll(tempPath, ExtractExistingFileAction.OverwriteSilently);
                    // An empty archive leaves extractedtofile false, so no document is loaded and
                    // null is returned.
                    if (zip.EntryFileNames.Count > 0)
                    {
                        source = Path.Combine(tempPath, zip.EntryFileNames.ElementAt(0));
                        // The first entry is renamed to the ".img" extension whatever its original
                        // extension was, and source takes the new name, so it is loaded under that
                        // name below (an entry "Image v1.5" becomes "Image v1.img", not "Image v1.5.img").
                        File.Move(source, source = Path.ChangeExtension(source, "img"));
                        extractedtofile = true;

                    }
                }

                if (extractedtofile)
                {
                    XmlDocument doc = new XmlDocument();
                    // After ChangeExtension the name always ends in ".img". Four characters are
                    // cut and ".img" is added back, so the same file is loaded:
                    // "...\SCMImageFiles\abc.img" becomes "...\abc", which is loaded as
                    // "...\abc.img".
                    if (source.EndsWith(".img") || source.EndsWith(".170ISCMIMG"))
                    {
                        source = source.Substring(0, source.Length - 4);
                    }
                    doc.Load(source + ".img");
                    concertedFile = doc;
                }

                //Cleanup zipped files from temp folder
                if (Directory.Exists(tempPath))
                    Directory.Delete(tempPath, true);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return concertedFile;
        }

        /// <summary>
        /// Resolves every entry name against the extraction folder and throws if the result falls
        /// outside it. For example, an entry "..\x.xml" resolves to the temp folder itself and is
        /// rejected.
        /// </summary>
        private static void EnsureEntriesStayInFolder(ZipFile zip, string folder)
        {
            // The trailing separator makes the prefix test exact, so a sibling folder such as
            // "SCMImageFilesX" does not count as being inside "SCMImageFiles".
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (ZipEntry entry in zip)
            {
                string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                // The comparison ignores case, matching how Windows treats file paths.
                if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Archive entry '" + entry.FileName + "' resolves outside the extraction folder.");
                }
            }
        }
        #endregion Import Image

        #region Export Image
        /// <summary>
        /// Builds an export package: the caller's ExportedImage header followed by the Image root
        /// of the stored package at FilePathToExport, written to DestinationFilePath.
        /// </summary>
        internal ErrorCodes ExportImage(ExportImageInputArguments exportImageInputArguments)
        {
            ErrorCodes errorCode = ErrorCodes.ExportImageFilesFailed;
            try
            {
                // The temporary XML file takes the destination's last path segment, extension
                // included, so "C:\out\a.img" is staged as "%TEMP%\a.img".
                string[] paths = exportImageInputArguments.DestinationFilePath.Split('\\');
                string filename = paths[paths.Length - 1];
                string tempfile = Path.Combine(Path.GetTempPath(), filename);
                // A null result, for example a missing or unreadable source package, skips the
                // body and returns ExportImageFilesFailed.
                XmlDocument image = ExtractImage(exportImageInputArguments.FilePathToExport);

                if (image != null)
                {
                    // Keeps everything in the supplied content that comes before
                    // "</ExportedImage>", so the exported header and the stored Image element taken
                    // from the source archive go inside one ExportedImage element. If the marker is
                    // absent, IndexOf returns -1 and Substring throws, which is caught as an export
                    // failure.
                    string content = exportImageInputArguments.ExportedImageNodeContent.Substring(0, exportImageInputArguments.ExportedImageNodeContent.IndexOf("</ExportedImage>"));

                    // Looks for the Image element at the root, which is the shape ImportImage and
                    // CreateImage store. If it is missing, node is null, and the OuterXml below
                    // throws and is logged as a failed export.
                    XmlNode node = image.SelectSingleNode("/Image");
                    // tempfile is already an absolute path, so Path.Combine returns it unchanged.
                    string xmlSourceFile = Path.Combine(Path.GetTempPath(), tempfile);

                    XmlDocument saveImagePacket = new XmlDocument();
                    string XmlContent = content;
                    XmlContent = XmlContent + node.OuterXml;
                    XmlContent = XmlContent + "</ExportedImage>";
                    // LoadXml throws if the header and the image do not form well-formed XML
                    // together, which also ends as the failure code.
                    saveImagePacket.LoadXml(XmlContent);

                    //save back to new format for PC
                    saveImagePacket.Save(xmlSourceFile);
                    // The old package is removed first so that the zip library starts a new
                    // archive instead of opening the existing file and adding to it.
                    if (File.Exists(exportImageInputArguments.DestinationFilePath))
                    {
                        File.Delete(exportImageInputArguments.DestinationFilePath);
                    }

                    bool bolResult = CreatedEncryptedPackage(xmlSourceFile, exportImageInputArguments.DestinationFilePath);
                    //Delete the temp file
                    if (File.Exists(xmlSourceFile))
                        System.IO.File.Delete(xmlSourceFile);

                    if (bolResult)
                        errorCode = ErrorCodes.NoError;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return errorCode;
        }
        #endregion Export Image

        #region Create SCM Image
        /// <summary>
        /// Fills imageInputArguments from imageData, serializes it as XML to a temporary file, and
        /// zips that file to DestinationPath. It does nothing when imageInputArguments is null.
        /// </summary>
        internal void CreateImage(ImageData imageData, ImageInputArguments imageInputArguments, CancellationToken token)
        {
            try
            {
                if (imageInputArguments != null)
                {
                    // imageData must not be null, and it must have a parameter group; otherwise
                    // the access throws, and the exception is logged and rethrown.
                    IParameterGroup parameterGroup = imageData.Parameters;
                    string[] paths = imageInputArguments.DestinationPath.Split('\\');
                    string filename = paths[paths.Length - 1];
                    string tempfile = Path.Combine(Path.GetTempPath(), filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(ImageInputArguments));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Registering an empty prefix for the empty namespace keeps XmlSerializer from
                    // adding its default xsi and xsd declarations to the root element.
                    ns.Add("", "");

                    using (StreamWriter writer = new StreamWriter(tempfile))
                    {
                        int parameterCount = parameterGroup.Count;
                        // Any parameter list from an earlier call on the same arguments object is
                        // replaced, not appended to.
                        imageInputArguments.ImageParameterGroup = new ImageParameterGroup();
                        imageInputArguments.ImageParameterGroup.Parameters = new List<ParameterArguments>();
                        foreach (var parameter in parameterGroup)
                        {
                            prepareParameterXmlNode((Parameter)parameter, imageInputArguments);

                            // Cancellation is checked after each parameter is added.
                            // ThrowIfCancellationRequested raises OperationCanceledException,
                            // which the catch logs and rethrows to the caller.
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }
                            else
                            {
                                // Each event carries the total parameter count, not the current
                                // position, so a listener must count the events itself to compute
                                // progress.
                                ImageCreationStatus(this, new SCMImageCreationEventArgs(parameterCount));
                            }
                        }

                        // DTC groups are set after the parameter loop and before serialization, so
                        // they appear in the same XML document.
                        CreateDTCImageNodes(imageData, imageInputArguments);

                        serializer.Serialize(writer, imageInputArguments, ns);
                    }
                    // The boolean result is ignored here; a packaging failure is logged inside
                    // CreatedEncryptedPackage but is not reported to the caller.
                    CreatedEncryptedPackage(tempfile, imageInputArguments.DestinationPath);
                    if (File.Exists(tempfile))
                        System.IO.File.Delete(tempfile);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Sets the DTC, freeze-frame and extended-data groups from imageData. A group stays null
        /// when its source is null or empty, so XmlSerializer leaves that element out.
        /// </summary>
        private void CreateDTCImageNodes(ImageData imageData, ImageInputArguments imageInputArguments)
        {
            // The groups of the capture before are dropped; only a group with content is set again.
            imageInputArguments.ImageDTCGroup = null;
            imageInputArguments.ImageDTCFFGroup = null;
            imageInputArguments.ImageDTCEDRGroup = null;
            bool isDTCAvailable = imageData.DTCs != null && imageData.DTCs.Any();
            if (isDTCAvailable)
            {
                // Codes are written in uppercase hexadecimal without a prefix; for example, code
                // 6699 becomes "1A2B".
                imageInputArguments.ImageDTCGroup = new ImageDTCGroup()
                {
                    DTCs = imageData.DTCs.Select(dtc => new DTCArguments()
                    {
                        Code = dtc.Code.ToString("X"),
                        Status = dtc.Status.ToString(),
                        SPN = dtc.SPN.ToString(),
                        FMI = dtc.FMI.ToString()
                    }).ToList()
                };
            }

            Dictionary<long, List<DTCFreezeFrameRecord>> freezeFrameRecords = imageData.FreezeFrameRecords;
            // Runs only when freeze-frame data exists; with a null dictionary the result is null
            // and the group stays unset.
            List<DTCFFArguments> DTCFFs = freezeFrameRecords?.Select(record =>
            {
                List<DTCFFRecord> dtcRecords = record.Value.Select(freezeFrameRecord =>
                {
                    ImageParameterGroup imageParameterGroup = new ImageParameterGroup() { Parameters = new List<ParameterArguments>() };
                    // Converts each record's data items into a fresh group with one of the
                    // recursive overloads below, so nested items keep their structure.
                    prepareParameterXmlNode(freezeFrameRecord.DataItems, imageParameterGroup);
                    return new DTCFFRecord()
                    {
                        RecordID = freezeFrameRecord.RecordId.ToString(),
                        ImageParameterGroup = imageParameterGroup
                    };
                }).Where(dtcRecord => dtcRecord.ImageParameterGroup != null
                                      && dtcRecord.ImageParameterGroup.Parameters?.Any() == true).ToList();

                // A DTC whose records all had no parameters gives null, and the Where below drops
                // it, so no empty DTC entries are written.
                if (dtcRecords == null || !dtcRecords.Any())
                {
                    return null;
                }

                return new DTCFFArguments()
                {
                    Code = record.Key.ToString("X"),
                    DTCFFRecordGroup = new List<DTCFFRecordGroup>()
                    {
                        new DTCFFRecordGroup()
                        {
                            // All of a DTC's remaining records go into one record group.
                            DTCFFRecords = dtcRecords
                        }
                    }
                };
            }).Where(DTCFF => DTCFF != null).ToList();

            if (DTCFFs != null && DTCFFs.Any())
            {
                imageInputArguments.ImageDTCFFGroup = new ImageDTCFFGroup() { DTCFFs = DTCFFs };
            }

            Dictionary<long, List<DTCExtendedDataRecord>> extendedDataRecords = imageData.ExtendedDataRecords;
            // Each extended-data record adds three fixed parameters; SelectMany flattens them, so
            // a DTC with two records gets six parameters in one group.
            List<DTCEDRArguments> DTCEDRs = extendedDataRecords?.Select(record =>
            {
                List<ParameterArguments> parameters = record.Value.SelectMany(extendedData =>
                    new List<ParameterArguments>()
                    {
                        new ParameterArguments()
                        {
                            // The lamp colour is written as the numeric value of the enum, not its
                            // name.
                            ID = "DTC Lamp Color",
                            Type = "Enumeration",
                            Value = ((int)extendedData.LampColor).ToString()
                        },
                        new ParameterArguments()
                        {
                            ID = "DTC Lamp Status",
                            Type = "Bit",
                            Value = extendedData.LampStatus.ToString()
                        },
                        new ParameterArguments()
                        {
                            ID = "DTC Count",
                            Type = "Bit",
                            Value = extendedData.DTCCount.ToString()
                        }
                    }).ToList();

                // Reached only when a DTC key maps to an empty list; that DTC is then left out.
                if (!parameters.Any())
                {
                    return null;
                }

                return new DTCEDRArguments()
                {
                    CODE = record.Key.ToString("X"),
                    ImageParameterGroup = new ImageParameterGroup()
                    {
                        Parameters = parameters
                    }
                };
            }).Where(DTCEDR => DTCEDR != null).ToList();

            if (DTCEDRs != null && DTCEDRs.Any())
            {
                imageInputArguments.ImageDTCEDRGroup = new ImageDTCEDRGroup() { DTCEDRs = DTCEDRs };
            }
        }

        /// <summary>
        /// Recursively copies a list of parameters into imageParameterGroup. GROUP and LIST values
        /// nest their elements under Elements, and a parameter with a null RawValue is still added
        /// with a null Type and Value.
        /// </summary>
        private void prepareParameterXmlNode(List<BaseServices.Models.IParameter> paramList, ImageParameterGroup imageParameterGroup)
        {
            foreach (BaseServices.Models.IParameter param in paramList)
            {
                ParameterArguments parameter = new ParameterArguments() { ID = param.ID, Type = param.RawValue?.Type.ToString(), Value = param.RawValue?.Value?.ToString() };
                if (param.RawValue?.Type == Common.ValueDataType.GROUP || param.RawValue?.Type == Common.ValueDataType.LIST)
                {
                    parameter.Elements = new ImageParameterGroup() { Parameters = new List<ParameterArguments>() };
                    prepareParameterXmlNode(param.RawValue.Elements, parameter.Elements);
                }
                else if (param.RawValue?.Type == Common.ValueDataType.PHYSICAL_LIST)
                {
                    parameter.Type = Common.ValueDataType.STRING.ToString();
                    // PHYSICAL_LIST values are reported as strings holding the display text, in
                    // place of the raw value.
                    parameter.Value = param.DisplayValue;
                }
                imageParameterGroup.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Same recursion for raw parameter values, with no special handling for PHYSICAL_LIST.
        /// </summary>
        private void prepareParameterXmlNode(List<ParameterValue> param, ImageParameterGroup imageParameterGroup)
        {
            foreach (ParameterValue paramValue in param)
            {
                ParameterArguments parameter = new ParameterArguments()
                {
                    ID = paramValue.Id,
                    Type = paramValue.Type.ToString(),
                    Value = paramValue.Value?.ToString()
                };
                if (paramValue.Type == ValueDataType.GROUP || paramValue.Type == ValueDataType.LIST)
                {
                    parameter.Elements = new ImageParameterGroup() { Parameters = new List<ParameterArguments>() };
                    prepareParameterXmlNode(paramValue.Elements, parameter.Elements);
                }
                imageParameterGroup.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Appends one top-level parameter to the image. Listed scalar types keep their type and
        /// text value, GROUP and LIST gain child elements, and PHYSICAL_LIST becomes hex text. Any
        /// other type, or a null RawValue, is added with only its ID.
        /// </summary>
        private void prepareParameterXmlNode(Parameter parameter, ImageInputArguments imageInputArguments)
        {
            ParameterArguments paramArg = new ParameterArguments()
            { ID = parameter.ID };
            switch (parameter.RawValue?.Type)
            {
                case Common.ValueDataType.STRING:
                case Common.ValueDataType.BOOLEAN:
                case Common.ValueDataType.BIT:
                case Common.ValueDataType.BYTE:
                case Common.ValueDataType.UINT:
                case Common.ValueDataType.INT:
                case Common.ValueDataType.FLOAT:
                case Common.ValueDataType.ULONG:
                case Common.ValueDataType.LONG:
                case Common.ValueDataType.DTC_STRING:
                case Common.ValueDataType.DTC_ID:
                case Common.ValueDataType.UTC:
                // The numeric types the metadata gives a parameter (and its read value) keep their value too.
                case Common.ValueDataType.INT8: case Common.ValueDataType.INT16: case Common.ValueDataType.INT32: case Common.ValueDataType.INT64: case Common.ValueDataType.DOUBLE:
                case Common.ValueDataType.UINT8: case Common.ValueDataType.UINT16: case Common.ValueDataType.UINT32: case Common.ValueDataType.UINT64: case Common.ValueDataType.ENUMERATION:
                // So do the kinds a UDS read gives them (CommService.BuildParameterValue).
                case Common.ValueDataType.SIGNED: case Common.ValueDataType.UNSIGNED: case Common.ValueDataType.ENUMERATED: case Common.ValueDataType.BYTE_FIELD:
                    paramArg.Type = parameter.RawValue?.Type.ToString();
                    paramArg.Value = parameter.RawValue?.Value?.ToString();
                    break;
                case Common.ValueDataType.GROUP:
                case Common.ValueDataType.LIST:
                    paramArg.Type = parameter.RawValue?.Type.ToString();
                    paramArg.Elements = new ImageParameterGroup();
                    paramArg.Elements.Parameters = new List<ParameterArguments>();
                    updateChildParameterXmlNode(parameter.RawValue.Elements, paramArg, imageInputArguments);
                    break;
                case Common.ValueDataType.PHYSICAL_LIST:
                    paramArg.Type = Common.ValueDataType.STRING.ToString();
                    // Value must be a byte array here; BitConverter turns {0x0A, 0xFF, 0x10} into
                    // "0A-FF-10". Any other value type makes the cast throw, which CreateImage
                    // logs and rethrows.
                    paramArg.Value = BitConverter.ToString((byte[])parameter.RawValue.Value);
                    break;
                default:
                    break;
            }
            imageInputArguments.ImageParameterGroup.Parameters.Add(paramArg);
        }

        /// <summary>
        /// Walks nested values depth-first, appending each child to its parent's Elements before
        /// filling in that child's own children.
        /// </summary>
        private void updateChildParameterXmlNode(List<ParameterValue> paramValueElements, ParameterArguments parameter, ImageInputArguments imageInputArguments)
        {
            foreach (ParameterValue param in paramValueElements)
            {
                ParameterArguments paramArg = new ParameterArguments();
                paramArg.ID = param.Id;
                paramArg.Type = param.Type.ToString();
                paramArg.Value = param.Value?.ToString();
                parameter.Elements.Parameters.Add(paramArg);
                if (param.Type == Common.ValueDataType.GROUP || param.Type == Common.ValueDataType.LIST)
                {
                    paramArg.Elements = new ImageParameterGroup();
                    paramArg.Elements.Parameters = new List<ParameterArguments>();
                    updateChildParameterXmlNode(param.Elements, paramArg, imageInputArguments);
                }
            }
        }
        #endregion Create SCM Image

        /// <summary>
        /// Zips one file into a password-protected archive at destinationFilePath, creating the
        /// target folder if needed. It returns true only after Save completes and logs any
        /// exception and returns false otherwise.
        /// </summary>
        private bool CreatedEncryptedPackage(string sourceFilePath, string destinationFilePath)
        {
            bool result = false;
            try
            {
                // A destination with no backslash gives -1 from LastIndexOf, Substring throws, and
                // the method returns false.
                string directoryPath = destinationFilePath.Substring(0, destinationFilePath.LastIndexOf("\\"));
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                using (ZipFile zipFile = new ZipFile(destinationFilePath, Encoding.UTF8))
                {
                    zipFile.Password = "<zip-password>";
                    // The second argument sets the folder path the entry is stored under inside
                    // the archive.
                    zipFile.AddFile(sourceFilePath, Path.GetTempPath());
                    zipFile.Save();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return result;
        }
    }
}
