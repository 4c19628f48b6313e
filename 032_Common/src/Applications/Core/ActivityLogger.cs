using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Common;

namespace Applications.Core
{
    /// <summary>
    /// A per tool instance class, to hold details of a particular instance of activity logging
    /// </summary>
    public class ActivityLogger : IActivityLogger, ILogger
    {

        #region PrivateMembers

        /// <summary>
        /// Placeholder: supply the 256-bit log encryption key
        /// </summary>
        private static readonly byte[] LogEncryptionKey = new byte[32];

        /// <summary>
        /// Threshold in bytes for rollover; an entry that would bring the file to this size or
        /// beyond triggers a switch to the alternate file.
        /// </summary>
        private readonly long _cDefaultFileLength = 1024000;      // default value in byte

        /// <summary>
        /// Serialises WriteLog, CreateFile and Close so the shared _text buffer and the file
        /// position are never used by two threads at once.
        /// </summary>
        private readonly object _writeLogLockObj = new object();

        /// <summary>
        /// Reused buffer: each write path clears it first, fills it through the formatter and hands
        /// it to EncryptAndSaveLogs, which clears it again.
        /// </summary>
        private readonly StringBuilder _text;

        private string mFilePath;

        private readonly string mToolInstance;

        /// <summary>
        /// Bytes still free in the chosen file, set by IdentifyFile; for example 1024000 - 300000 =
        /// 724000 when the first file holds 300000 bytes.
        /// </summary>
        private long mLocalfileSize;

        /// <summary>
        /// Base directory for saving the log file
        /// </summary>
        private readonly string _baseDirectory;

        private readonly IDataFormatter _formatter;

        /// <summary>
        /// Log details for the activity log while instantiation
        /// </summary>
        private readonly LogConfig _logConfigDetails;

        #endregion

        #region PublicMembers

        /// <summary>
        /// Get log config details
        /// </summary>
        public LogConfig LogConfig
        {
            get => _logConfigDetails;
        }

        private DataFormat type = DataFormat.Json;

        /// <summary>
        /// Get or set the current file save type
        /// </summary>
        public DataFormat Type { get => type; set => type = value; }

        #endregion


        #region Constructor

        /// <summary>
        /// No Parameter constructor, default instance 
        /// </summary>
        public ActivityLogger()
        {
            _cDefaultFileLength = 1024000;
            _writeLogLockObj = new object();
            _text = new StringBuilder();
            _baseDirectory = string.Empty;
        }


        /// <summary>
        /// Creates an instance of <see cref="ActivityLogger"/>
        /// </summary>
        /// <param name="logConfigDetails"><see cref="LogConfig">Log details</see></param>
        public ActivityLogger(LogConfig logConfigDetails, DataFormat type = DataFormat.Json)
        {
            _cDefaultFileLength = 1024000;
            _writeLogLockObj = new object();
            _text = new StringBuilder();
            _baseDirectory = string.Empty;
            _logConfigDetails = logConfigDetails;
            _baseDirectory = logConfigDetails.FilePath;
            mToolInstance = logConfigDetails.ToolInstance;
            this.Type = type;
            // The formatter is fixed here, so changing Type after construction does not change the
            // output format of this instance.
            _formatter = this.Type == DataFormat.Json ? ((IDataFormatter)new ActivityLogJSONFormatter()) : new ActivityLogCSVFormatter();
            // IdentifyFile must run before CreateFile so mFilePath points at the file that
            // receives the header.
            IdentifyFile();
            CreateFile();
        }

        #endregion


        #region PublicMethods

        /// <summary>
        /// Wrapper to log message information
        /// </summary>
        /// <typeparam name="T">Type of message to handle</typeparam>
        /// <param name="activityName">Activity to be added in log file</param>
        /// <param name="activityDetails">Data to be added in log file</param>
        /// <param name="error">Optional string type</param>
        public void Log<T>(string activityName, T activityDetails, string error = null)
        {
            // Failures are routed to MsgLogger so that logging an activity never throws to the
            // caller.
            try
            {
                // if Optional parameter got null passing string.empty value
                this.LogMessages(activityName, activityDetails, string.IsNullOrEmpty(error) ? string.Empty : error);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Failure);
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Method to format the details of the log
        /// </summary>
        /// <typeparam name="T">Type of activity details to handle</typeparam>
        /// <param name="activityName">Log activity name</param>
        /// <param name="activityDetails">Activity details to be logged</param>
        /// <param name="error">Error string</param>
        private void LogMessages<T>(string activityName, T activityDetails, string error)
        {
            var detailsLogText = string.Empty;
            if (activityDetails != null)
            {
                detailsLogText = activityDetails.ToString();
                // Braces and brackets are removed, so anonymous-object or collection text such as
                // "{ Name = x }" becomes " Name = x ".
                detailsLogText = detailsLogText.Replace("{", "").Replace("}", "");
                detailsLogText = detailsLogText.Replace("[", "").Replace("]", "");
                if (detailsLogText.Contains("="))
                {
                    // Only the text after the first '=' is kept; " Name = x" gives " x", and later
                    // pairs stay in the text unchanged.
                    detailsLogText = detailsLogText.Substring(detailsLogText.IndexOf('=') + 1);
                }
            }

            this.WriteLog(this.LogConfig.AppVersion, activityName, detailsLogText, this.LogConfig.ConnectionType, this.LogConfig.ECUInfo, error, this.LogConfig.CurrentUser);
        }

        /// <summary>
        /// Method to write the log message
        /// </summary>
        /// <param name="appVersion">Application version</param>
        /// <param name="activityId">Activity id</param>
        /// <param name="activityDetails">Details of the log</param>
        /// <param name="connectionType">Connection type</param>
        /// <param name="ecuInfo">Ecu info</param>
        /// <param name="error">Error string</param>
        /// <param name="user">User</param>
        private void WriteLog(string appVersion, string activityId, string activityDetails, string connectionType, string ecuInfo, string error, string user)
        {
            lock (_writeLogLockObj)
            {
                try
                {
                    // Empty the StringBuilder stream
                    _text.Clear();

                    // The entry is formatted before the size check because CheckFileSize adds the
                    // buffered length to the current file length.
                    this._formatter.WriteLog(_text, appVersion, activityId, activityDetails, connectionType, ecuInfo, error, user);

                    // Condition to check the file size
                    CheckFileSize();
                    // A switch to the other file empties the buffer, so the entry is formatted
                    // again as the new file's first.
                    if (_text.Length == 0)
                    {
                        this._formatter.WriteLog(_text, appVersion, activityId, activityDetails, connectionType, ecuInfo, error, user);
                    }
                    
                    // Encrypt and save the log
                    this.EncryptAndSaveLogs();
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.Log(ex, LogLevel.Failure);
                }
             }
        }

        /// <summary>
        /// Method to check and update the log file
        /// </summary>
        private void CheckFileSize()
        {
            // A missing file counts as zero bytes, so the first entry never forces a switch.
            long dDefaultClaimedSize = 0;
            // Get file length
            if (File.Exists(mFilePath))
            {
                dDefaultClaimedSize = new FileInfo(mFilePath).Length;
            }

            // Check for default log file size
            if ((dDefaultClaimedSize + _text.Length) < _cDefaultFileLength)
            {
                // New data can be written to existing log file, return
                return;
            }

            // The pending entry is dropped here so the formatter's closing text can be flushed on
            // its own; WriteLog formats it again for the new file.
            _text.Clear();
            this._formatter.Close(_text);

            if (_text.Length > 0)
            {
                this.EncryptAndSaveLogs();
            }

            // Switch to the alternate log file

            var mLogFiles = mFilePath.Split('\\', '/').ToList();
            // Only the last path segment decides the alternation between IdentifyFile's two files:
            // a name starting with "LogFile" switches to "_01_" + instance + ".dev", and any other
            // name back to "LogFile_" + instance + "_01.dev".
            var filename = mLogFiles.Last().StartsWith("LogFile") ? "_01_" + mToolInstance + ".dev" : "LogFile_" + mToolInstance + "_01.dev";


            var dTemporaryFilenames = Path.Combine(_baseDirectory, filename);

            // Remove if file exists
            if (File.Exists(dTemporaryFilenames))
            {
                // The target file is emptied on every switch, so its older entries are lost.
                File.Delete(dTemporaryFilenames);
            }

            // Creates an empty file, so EncryptAndSaveLogs starts with a new IV and CreateFile
            // writes a fresh header.
            using (File.Create(dTemporaryFilenames))
            {

            }

            mFilePath = dTemporaryFilenames;
            CreateFile();
        }

        /// <summary>
        /// Method to write and save encoded logs to target file
        /// </summary>
        public void EncryptAndSaveLogs()
        {
            try
            {
                var algorithm = new RijndaelManaged
                {
                    Key = LogEncryptionKey,
                    IV = new byte[]
                    {
                        0xb2,
                        0x1b,
                        0x24,
                        0x98,
                        0xeb,
                        0x0a,
                        0x4c,
                        0xbe,
                        0x90,
                        0x9e,
                        0x0d,
                        0xf1,
                        0xfd,
                        0x39,
                        0xdb,
                        0xa9
                    },
                    Padding = PaddingMode.PKCS7
                };

                // The file is opened for append-style continuation; its existing ciphertext tail
                // is needed to chain the new block.
                using (FileStream fsTarget = new FileStream(this.mFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] roundTripBytes = null;
                    int bytesRead = 0;
                    long fileLength = fsTarget.Length;

                    if (fileLength != 0)
                    {
                        byte[] updatedIVBytes = new byte[algorithm.IV.Length];

                        // below code for decrypting certain appended bytes which represent
                        // the IV for next block
                        // this feature or application code is included to handle cases
                        // when client tools or applications terminate abruptly
                        if (fileLength >= (algorithm.IV.Length * 2))
                        {
                            fsTarget.Position = fileLength - (algorithm.IV.Length * 2);
                            fsTarget.Read(updatedIVBytes, 0, updatedIVBytes.Length);
                            algorithm.IV = updatedIVBytes;
                        }
                        else
                        {
                            // With fewer than two blocks, the last block is decrypted with the
                            // fixed IV.
                            fsTarget.Position = fileLength - algorithm.IV.Length;
                        }

                        fsTarget.Read(updatedIVBytes, 0, updatedIVBytes.Length);
                        // Rewinding onto the last block overwrites it, so the new write
                        // re-encrypts its plaintext together with the new text and replaces its
                        // padding.
                        fsTarget.Position = fileLength - algorithm.IV.Length;
                        using (MemoryStream memoryStream = new MemoryStream(updatedIVBytes))
                        {
                            using (var decryptor = algorithm.CreateDecryptor())
                            {
                                using (var cryptoStreamRead = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    roundTripBytes = new byte[algorithm.IV.Length];
                                    // Recovers the plaintext of the last block after padding is
                                    // stripped; bytesRead is below 16 because PKCS7 always pads.
                                    bytesRead = cryptoStreamRead.Read(roundTripBytes, 0, roundTripBytes.Length);
                                }
                            }
                        }
                    }

                    using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(fsTarget, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter cipherStreamWriter = new StreamWriter(cryptoStream))
                            {
                                if (bytesRead != 0)
                                {
                                    // The recovered tail bytes are re-encrypted first so the
                                    // stream reads as one continuous plaintext.
                                    cryptoStream.Write(roundTripBytes, 0, bytesRead);
                                }

                                cipherStreamWriter.Write(_text.ToString());
                            }
                        }
                    }

                }

                // Clear the string buider.
                this._text.Clear();
                algorithm.Dispose();

            }
            catch (Exception exception)
            {
                // Errors here are swallowed, and the buffer is left uncleared when an exception
                // occurs.
                string lclErrMsg = exception.Message;
            }
        }

        /// <summary>
        /// Method to create the log file
        /// </summary>
        private void CreateFile()
        {
            // Create file as per new structure 
            // First file will have timestamp
            // next file will have file index 
            lock (_writeLogLockObj)
            {
                _text.Clear();

                // Only a formatter that emits a header, such as the JSON opener or the CSV column
                // line, causes a write.
                this._formatter.Initialize(_text);

                if (_text.Length > 0)
                {
                    this.EncryptAndSaveLogs();
                }
            }
        }

        /// <summary>
        /// Method to close current log file
        /// </summary>
        public void Close()
        {
            lock (_writeLogLockObj)
            {
                try
                {
                    _text.Clear();

                    this._formatter.Close(_text);

                    if (_text.Length > 0)
                    {
                        //Call EncryptAndSaveLogs only if there is anything in _text string
                        this.EncryptAndSaveLogs();
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.Log(ex, LogLevel.Failure);
                }
            }
        }

        /// <summary>
        /// Method to identify file to be created
        /// </summary>
        private bool IdentifyFile()
        {
            bool ret;

            try
            {
                // With an empty ToolInstance, mFilePath stays unset and later writes fail inside
                // their catch blocks.
                if (mToolInstance != string.Empty)
                {
                    //check whether the directory exists, if not exists create the directory
                    if (!Directory.Exists(_baseDirectory))
                    {
                        Directory.CreateDirectory(_baseDirectory);
                    }

                    var mFileName1 = "LogFile_" + mToolInstance + "_01.dev";
                    string mToolFileName = mFileName1;
                    if (File.Exists(Path.Combine(_baseDirectory, mFileName1)))
                    {
                        long Size = new FileInfo(Path.Combine(_baseDirectory, mFileName1)).Length;
                        if ( Size >= _cDefaultFileLength)
                        {
                            var mFileName2 = "_01_" + mToolInstance + ".dev";
                            if (File.Exists(Path.Combine(_baseDirectory, mFileName2)))
                            {
                                 Size = new FileInfo(Path.Combine(_baseDirectory, mFileName2)).Length;
                                 if (Size >= _cDefaultFileLength)
                                 {
                                    // When both files are full, the first file is deleted and
                                    // reused as an empty file.
                                    File.Delete(Path.Combine(_baseDirectory, mFileName1));
                                     mLocalfileSize = _cDefaultFileLength;
                                     mToolFileName = mFileName1;
                                 }
                                 else
                                 {
                                     // The alternate file still has room, so logging continues in
                                     // it.
                                     mLocalfileSize = _cDefaultFileLength - Size;
                                     mToolFileName = mFileName2;
                                 }
                            }
                            else
                            {
                                mLocalfileSize = _cDefaultFileLength;
                                mToolFileName = mFileName2;
                            }
                        }
                        else
                        {
                            mLocalfileSize = _cDefaultFileLength - Size;
                        }
                    }
                    else
                    {
                        mLocalfileSize = _cDefaultFileLength;
                    }

                    mFilePath = Path.Combine(_baseDirectory, mToolFileName);
                }
                else
                {
                    mLocalfileSize = _cDefaultFileLength;
                }
                ret = true;
            }
            catch
            {
                // Any IO failure is reported only through the return value, which the constructor
                // ignores.
                ret = false;
            }

            return ret;
        }

        #endregion

    }
}
