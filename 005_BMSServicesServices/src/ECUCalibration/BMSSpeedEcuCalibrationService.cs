/*
 * Turns a Speed calibration file into a single application file path. ExtractCalibration lets the
 * base class extract the calibration, then the decrypter unpacks the first result as a zip, and
 * the files from before the unzip are deleted. When the unzip yields at least two files,
 * ValidateCalFile asks IdentifyFiles to compare the first two by size, deletes the smaller one and
 * returns the larger one's path. If that comparison fails, all the unzipped files are deleted and
 * null is returned. Each method logs its entry and result through the shared MsgLogger, tagged
 * with the className field.
 */
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;
using SecurityServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using BMSServices.Services.ECUCalibration;

namespace BMSServices.Services.ECUCalibration
{
    /// <summary>
    /// Implements Gm Reflash Service for Accelera Speed platform
    /// </summary>
    public class BMSSpeedEcuCalibrationService : AcceleraSpeedEcuCalibrationService
    {
        /// <summary>
        /// Fixed tag written into every log message this class produces. It is set once in the
        /// constructor.
        /// </summary>
        private readonly string className;

        /// <summary>
        /// Only the first three arguments reach the base constructor; it receives null in place of
        /// each of the optional ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BMSSpeedEcuCalibrationService(
            string workingDir,
            IDataService dataService,
            IMetadataService metadataService,
            WebServiceWrapper webServiceWrapper = null,
            ICalFileDecrypter calFileDecrypter = null,
            IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, dataService, metadataService, null, null, null)
        {
            className = "AcceleraSpeedEcuCalibrationService";
        }
        /// <summary>
        /// Returns the same list the base gives when it is null or empty. Returns the unzipped list
        /// unchanged when the unzip gives null or one entry. Otherwise it returns a one-entry list
        /// holding the larger of the first two unzipped files, or null if they cannot be told
        /// apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            // The current method's name goes into each log entry as its caller name.
            MethodBase method = MethodBase.GetCurrentMethod();

            // Building the argument list only when DEBUG is enabled avoids that cost on the normal
            // path.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> argumentsEnter = new List<Argument>();
                argumentsEnter.Add(new Argument { Name = "authToken", Value = authToken, Type = "AuthToken" });
                argumentsEnter.Add(new Argument { Name = "calibrationFilePath", Value = calibrationFilePath, Type = "string" });
                argumentsEnter.Add(new Argument { Name = "outputFolderPath", Value = outputFolderPath, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, argumentsEnter, null, null), Applications.Core.LogLevel.DEBUG);
            }

            List<string> result = new List<string>();
            result = base.ExtractCalibration(authToken, calibrationFilePath, outputFolderPath);
            if (result != null && result.Count > 0)
            {
                // The base results are copied before result is replaced, so the pre-unzip paths
                // are still known when they are deleted below.
                var localReflashList = new List<string>(result);
                // The cast requires the decrypter to be a SpeedCalibrationFileDecrypter, and only
                // the first base result is unzipped.
                result = ((SpeedCalibrationFileDecrypter)CalFileDecrypter).ExtractZipFile(result[0], null);
                // The base results are removed once their contents have been unzipped, whatever
                // the unzip returned.
                DeleteFiles(localReflashList);
                // Size comparison needs two files, so a null, empty or single-entry unzip result
                // is returned as it stands.
                if (result == null || result.Count <= 1)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, null, new ReturnValue { Type = "List<string>", Value = result }, null), Applications.Core.LogLevel.DEBUG);
                    return result;
                }

                result = ValidateCalFile(result);
            }

            // This closing log line runs for empty base results and for validated ones alike.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, MsgLogger.BUFFER_FORMAT, className, method.Name, null, new ReturnValue { Type = "List<string>", Value = result }, null), Applications.Core.LogLevel.ERROR);
            return result;
        }

        /// <summary>
        /// Check whether the given list of reflash files are valid
        /// </summary>
        /// <param name="reflashFileList"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> ValidateCalFile(List<string> reflashFileList)
        {
            // Any exception during identification or deletion is caught here. It deletes every
            // listed file and makes the method return null, so the caller gets no paths to files
            // that may be incomplete.
            MethodBase method = MethodBase.GetCurrentMethod();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> argumentsEnter = new List<Argument>();
                argumentsEnter.Add(new Argument { Name = "reflashFileList", Value = reflashFileList, Type = "List<string>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, argumentsEnter, null, null), Applications.Core.LogLevel.DEBUG);
            }

            List<string> filePathsToReturn = new List<string>();
            try
            {
                // IdentifyFiles reads list entries 0 and 1 only. The caller guarantees at least
                // two entries, and any later entries are left on disk.
                var pathTuple = IdentifyFiles(reflashFileList);
                var BOOTFilePath = pathTuple.filePath1;
                var APPFilePath = pathTuple.filePath2;
                // The second tuple slot is kept and the first is deleted. For 5000 and 3000 byte
                // files, slot two holds the 5000 byte file, so only that path is returned.
                filePathsToReturn.Add(APPFilePath);
                DeleteFiles(new List<string> { BOOTFilePath }); // Check first one is BOOT file and then delete it
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, MsgLogger.EXCEPTION_FORMAT, className, method.Name, null, null, e), Applications.Core.LogLevel.ERROR);
                // A failed identification removes all unzipped files, so none are left behind.
                DeleteFiles(reflashFileList);
                return null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, null, new ReturnValue { Type = "List<string>", Value = filePathsToReturn }, null), Applications.Core.LogLevel.DEBUG);
            return filePathsToReturn;
        }

        /// <summary>
        /// Identify whether first one is APP or BOOT file and then return accordingly
        /// </summary>
        /// <param name="reflashFilePaths"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private (string filePath1, string filePath2) IdentifyFiles(List<string> reflashFilePaths)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> argumentsEnter = new List<Argument>();
                argumentsEnter.Add(new Argument { Name = "reflashFilePaths", Value = reflashFilePaths, Type = "List<string>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, argumentsEnter, null, null), Applications.Core.LogLevel.DEBUG);
            }

            // FileInfo.Length throws if a file is missing, and fewer than two entries throws on
            // indexing. Both exceptions propagate to ValidateCalFile.
            string APPFilePath;
            string BOOTFilePath;

            // With entry 0 at 5000 bytes and entry 1 at 3000 bytes, this branch assigns
            // APPFilePath to entry 1 and BOOTFilePath to entry 0. The smaller file always goes in
            // the first tuple slot.
            if (new FileInfo(reflashFilePaths[0]).Length > new FileInfo(reflashFilePaths[1]).Length)
            {
                APPFilePath = reflashFilePaths[1];
                BOOTFilePath = reflashFilePaths[0];
            }
            else if (new FileInfo(reflashFilePaths[0]).Length < new FileInfo(reflashFilePaths[1]).Length)
            {
                APPFilePath = reflashFilePaths[0];
                BOOTFilePath = reflashFilePaths[1];
            }
            else
            {
                // Equal sizes leave no way to order the files, so an exception is logged and
                // thrown for the caller's catch to handle.
                Exception e = new Exception("Files sizes are equal, thus could not identify whether first one is APP or BOOT file");

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, MsgLogger.EXCEPTION_FORMAT, className, method.Name, null, null, e), Applications.Core.LogLevel.ERROR);
                throw e;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, null, new ReturnValue { Type = "(string filePath1, string filePath2)", Value = (APPFilePath, BOOTFilePath) }, null), Applications.Core.LogLevel.DEBUG);
            return (APPFilePath, BOOTFilePath);
        }

        /// <summary>
        /// Delete files in the given file list
        /// </summary>
        /// <param name="filePaths"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteFiles(List<string> filePaths)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> argumentsEnter = new List<Argument>();
                argumentsEnter.Add(new Argument { Name = "filePaths", Value = filePaths, Type = "List<string>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, null, null, null), Applications.Core.LogLevel.DEBUG);
            }

            // A null list throws here, and an empty list deletes nothing.
            foreach (var path in filePaths)
            {
                // Each file has its own try so that one failed delete is logged and the remaining
                // paths are still processed.
                try
                {
                    // Delete the file if it exists.
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }

                catch (Exception e)
                {
                    // Delete failures are only logged, so callers cannot tell whether every file
                    // was removed.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, MsgLogger.EXCEPTION_FORMAT, className, method.Name, null, null, e), Applications.Core.LogLevel.ERROR);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, MsgLogger.BUFFER_FORMAT, className, method.Name, null, null, null), Applications.Core.LogLevel.DEBUG);
        }
    }
}
