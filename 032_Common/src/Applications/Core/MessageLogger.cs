using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Applications.Core
{
    /// <summary>
    /// A per tool instance class, to hold details of a particular instance of message logging
    /// </summary>
    public class MessageLogger : IMessageLogger, ILogger
    {

        #region PrivateMembers

        /// <summary>
        /// Placeholder: supply the 256-bit log encryption key
        /// </summary>
        private static readonly byte[] LogEncryptionKey = new byte[32];

        /// <summary>
        /// Absolute path of created file
        /// </summary>
        private string mFilePath;

        /// <summary>
        /// base directory for saving the log file
        /// </summary>
        private readonly string mBaseDirectory;

        /// <summary>
        /// Value to lock object in writeLog
        /// </summary>
        private readonly object _writeLogLockObj = new object();

        /// <summary>
        /// String to hold text to be writen to log file
        /// </summary>
        private static StringBuilder _text = new StringBuilder();
        
        /// <summary>
        /// Log details for the message log while instantiation
        /// </summary>
        private readonly LogConfig _logConfigDetails;

        #endregion


        #region PublicMembers

        /// <summary>
        /// Get log details
        /// </summary>
        public LogConfig LogConfig
        {
            get => this._logConfigDetails;
        }

        private DataFormat type = DataFormat.Json;

        /// <summary>
        /// Get or set data format type
        /// </summary>
        public DataFormat Type { get => type; set => type = value; }

        #endregion

        #region Constructors

        /// <summary>
        /// Empty constructor for default setup of LogClass with one instance
        /// </summary>
        public MessageLogger()
        {
            this._writeLogLockObj = new object();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageLogger"/> class.
        /// </summary>
        /// <param name="logConfigDetails">The log details.</param>
        public MessageLogger(LogConfig logConfigDetails)
        {
            this._writeLogLockObj = new object();
            this._logConfigDetails = logConfigDetails;
            this.mBaseDirectory = logConfigDetails.FilePath;
            RenewFilePath();
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Method to renew file path
        /// </summary>
        private bool RenewFilePath()
        {
            // The file name holds the day of construction, so a long-running instance keeps
            // writing to the same dated file after midnight.
            string fileName = string.Format("LogFile{0}.enc", DateTime.Now.ToString("dd_MM_yyyy"));
            mFilePath = Path.Combine(mBaseDirectory, fileName);

            return true;
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Method to log the message with messge details as string
        /// </summary>
        /// <typeparam name="T">Type of log message</typeparam>
        /// <param name="logLevel">Incoming LogLevel</param>
        /// <param name="logMessageDetails">Incoming log details</param>
        public void Log<T>(LogLevel logLevel, T logMessageDetails)
        {
            this.LogMessage<T>(logLevel, logMessageDetails);


        }

        /// <summary>
        /// Wrapper to log message information
        /// </summary>
        /// <typeparam name="T">Type of log message</typeparam>
        /// <param name="logLogLevel">Log level</param>
        /// <param name="logMessageDetails">Details to be added in the log file</param>
        private void LogMessage<T>(LogLevel logLogLevel, T logMessageDetails)
        {
            MessageLogDetails<T> logMessage = new MessageLogDetails<T> { LogLevel = logLogLevel, LogMessageDetails = logMessageDetails };


            var logMsgText = string.Empty;
            if (logMessage.LogMessageDetails != null)
            {
                logMsgText = logMessage.LogMessageDetails.ToString();
                logMsgText = logMsgText.Replace("{", "").Replace("}", "");
                logMsgText = logMsgText.Replace("[", "").Replace("]", "");
                if (logMsgText.Contains("="))
                {
                    // Only the text after the first '=' is kept, matching the activity log
                    // handling.
                    logMsgText = logMsgText.Substring(logMsgText.IndexOf('=') + 1);
                }

            }

            this.WriteLogMessage(Common.Models.LogLevelConverter.NameOf(logMessage.LogLevel), logMsgText);
        }


        /// <summary>
        /// Method to writelog message
        /// </summary>
        /// <param name="messageLogLevel">Log level</param>
        /// <param name="messageDetails">Message text</param>
        private void WriteLogMessage(string messageLogLevel, string messageDetails)
        {
            lock (_text)
            {
                try
                {
                    int threadId = Thread.CurrentThread.ManagedThreadId;
                    // One tab-separated line per message, in the order local time, level, managed
                    // thread id, text.
                    string logText = string.Format("{0}\t{1}\t{2}\t{3}{4}", DateTime.Now, messageLogLevel, threadId, messageDetails, Environment.NewLine);
                    // Messages are only buffered; they reach disk when EncryptAndSaveLogs is
                    // called.
                    _text.Append(logText);
                }
                catch (Exception ex)
                {
                    // Any failure is logged again through the same path, which takes the same
                    // lock; the Monitor lock can be re-entered by the same thread.
                    Log(LogLevel.Failure, ex);
                }
            }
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
                        0xcf,
                        0xc0,
                        0xdf,
                        0x56,
                        0x7f,
                        0xc0,
                        0xc9,
                        0x0b,
                        0xf5,
                        0x0a,
                        0xdb,
                        0xc4,
                        0xd1,
                        0xd9,
                        0xbc,
                        0x8c
                    },
                    Padding = PaddingMode.PKCS7
                };

                FileStream fsTarget = new FileStream(mFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                //seek to the point where we need to save encrypted data
                fsTarget.Seek(0, SeekOrigin.Begin);//Begin
                // Each save truncates the file, so it holds only the buffer contents from this
                // save.
                fsTarget.SetLength(0); //delete everything already there.
                var crStream = new CryptoStream(fsTarget, algorithm.CreateEncryptor(algorithm.Key, algorithm.IV), CryptoStreamMode.Write);
                var swCipher = new StreamWriter(crStream);
                lock (_text)
                {
                    swCipher.Write(_text.ToString());
                    // The buffer is cleared before the streams close.
                    _text.Clear();
                }
                algorithm.Dispose();
                // Closing the writer flushes the final padded block; closing it before the file
                // stream is required for complete ciphertext.
                swCipher.Close();
                crStream.Close();
                fsTarget.Close();
            }
            catch
            {
            }
        }

        #endregion

    }
}
