using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml.Serialization;
using UpdateMangerHost;


namespace UpdateMangerHost
{
    public class Logger
    {
        private const int TraceLevelAlways = 3;

        private object LogSyncRoot { get; set; }
        private bool IsLogging { get; set; }
        private LoggerSettings LoggerSetting;
        private uint LoggerCount { get; set; }
        private string OriginalLogPath { get; set; }
        private static IntPtr hmod;
        public string LogFilename { get; private set; }
        public string LogFilePath { get; private set; }
        public bool FlushEveryEntry { get; set; }

        public Logger()
        {
            LogSyncRoot = new Object();
            IsLogging = false;
            LoggerCount = 0;
            LogFilename = string.Empty;
            FlushEveryEntry = false;
            LogFilePath = string.Empty;
            OriginalLogPath = string.Empty;
        }

        private void EnAbleLogger()
        {
            LoggerSetting.Append = true;
            LoggerSetting.LogToFile = true;
        }

        public void OpenLogger()
        {
            OpenLogger(StringTable.StringLookup.nFi63yeK2c(2156));
        }

        public void OpenLogger(string logName)
        {
            lock (LogSyncRoot)
            {
                // Only the first open of a nested sequence sets up tracing; later opens just raise
                // the count, so the log is opened once.
                if (LoggerCount == 0)
                {
                    EnAbleLogger();
                    LogFilename = logName + StringTable.StringLookup.nFi63yeK2c(2206);
                    LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.StringLookup.nFi63yeK2c(1592));
                    OriginalLogPath = Path.Combine(LogFilePath, LogFilename);

                    // Clear any previous listeners.
                    Trace.Listeners.Clear();
                    // Enable logging now if required.
                    if (LoggerSetting.LogToFile)
                    {
                        try
                        {
                            string LogFolder = Path.Combine(LogFilePath, LogFilename);
                            FileInfo LogFileInfo = new FileInfo(LogFolder);
                            if (!Directory.Exists(LogFileInfo.DirectoryName))
                            {
                                Directory.CreateDirectory(LogFileInfo.DirectoryName);
                            }

                            // The native trace library is loaded at run time; if loading fails,
                            // IsLogging stays false and nothing is written.
                            hmod = DllImport.LoadLibrary(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringTable.StringLookup.nFi63yeK2c(2218)));

                            if (IntPtr.Zero != hmod)
                            {
                                var result = DllImport.EnableMessageTrace(LogFolder, false);
                                // A zero result means tracing was enabled; only then are the
                                // banner lines written and logging marked active.
                                if (0 == result)
                                {
                                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2290), TraceLevelAlways);
                                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2396), TraceLevelAlways);
                                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2502) + DateTime.Now, TraceLevelAlways);
                                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2290), TraceLevelAlways);
                                    // Required to decide whether the actual logging can be suspended to the previous State, toggling IsLogging
                                    // While the logger is not in a working mode, there are simply no debug information being reported
                                    IsLogging = true;
                                }
                            }
                        }
                        catch (IOException) { }
                    }
                }

                // Incremented even when setup failed, so every OpenLogger must be matched by
                // exactly one CloseLogger.
                LoggerCount++;
            }
        }

        public void CloseLogger()
        {
            lock (LogSyncRoot)
            {
                // The closing banner and Disabletrace run only when the last nested caller closes.
                LoggerCount--;
                if (LoggerCount <= 0)
                {
                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2290), TraceLevelAlways);
                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2518), TraceLevelAlways);
                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2502) + DateTime.Now, TraceLevelAlways);
                    DllImport.LogTrace(StringTable.StringLookup.nFi63yeK2c(2290), TraceLevelAlways);
                    IsLogging = false;
                    DllImport.Disabletrace();
                }
            }
        }
        private void LogIntern(object o, string s)
        {
            // Runs under the same lock as open and close, so a trace line and a rotation never
            // interleave with setup or shutdown.
            lock (LogSyncRoot)
            {
                DllImport.LogTrace(DateTime.Now.ToString(StringTable.StringLookup.nFi63yeK2c(2622)) + StringTable.StringLookup.nFi63yeK2c(2658) + ((o == null) ? StringTable.StringLookup.nFi63yeK2c(2666) : o.GetType().Name) + StringTable.StringLookup.nFi63yeK2c(2658) + s, TraceLevelAlways);

                if (!String.IsNullOrEmpty(OriginalLogPath))
                {
                    ManageLogSize(OriginalLogPath);
                }
            }
        }

        private bool LogInternThreadsafe(object o, string s)
        {
            lock (LogSyncRoot)
            {
                bool ret = false;

                // Writes only while tracing is active, so calls made before setup or after
                // shutdown return false instead of failing.
                if (IsLogging)
                {
                    try
                    {
                        LogIntern(o, s);
                        ret = true;
                    }
                    catch
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }

                return ret;
            }
        }

        private void ManageLogSize(string OriginalLogPath)
        {
            // Rotation failures are swallowed so a file that is locked or missing never stops the
            // caller's trace call.
            try
            {
                FileInfo LogFilePath = new FileInfo(OriginalLogPath);
                // 10485760 bytes is 10 x 1024 x 1024; the log is left in place until it exceeds
                // that size.
                if (LogFilePath.Exists && LogFilePath.Length > 10485760) // 10MB 
                {
                    int LogIndex = 1;
                    // Finds the lowest backup number not yet in use, so with backups 1 and 2
                    // present the next rotation goes to 3.
                    while (new FileInfo(OriginalLogPath + StringTable.StringLookup.nFi63yeK2c(2680) + LogIndex).Exists)
                    {
                        LogIndex++;
                    }
                    // Only the first free slot among backups 1 to 3 takes the log; once all three
                    // exist, the oldest of them is overwritten instead.
                    if (LogIndex <= 3)
                    {
                        FileInfo file = new FileInfo(OriginalLogPath);
                        string newName = OriginalLogPath + StringTable.StringLookup.nFi63yeK2c(2680) + LogIndex;
                        FileInfo Newfile = new FileInfo(newName);
                        // Any file already at the target name is removed first, because File.Move
                        // throws when the destination exists.
                        if (Newfile.Exists)
                        {
                            Newfile.Delete();
                        }
                        if (file.Exists)
                        {
                            File.Move(OriginalLogPath, newName);
                            file.Delete();
                        }
                    }
                    else
                    {
                        FileInfo file = new FileInfo(OriginalLogPath);
                        string newName = Get_BackupLogFile(OriginalLogPath);
                        FileInfo Newfile = new FileInfo(newName);
                        if (Newfile.Exists)
                        {
                            Newfile.Delete();
                        }
                        if (file.Exists)
                        {
                            File.Move(OriginalLogPath, newName);
                            file.Delete();
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Picks the backup among numbers 1 to 3 with the earliest LastWriteTime, so the oldest
        /// backup is the one reused.
        /// </summary>
        private string Get_BackupLogFile(string OriginalLogPath)
        {
            FileInfo CleanFile = null;

            if (!String.IsNullOrEmpty(OriginalLogPath))
            {
                for (int LogIndex = 1; LogIndex <= 3; LogIndex++)
                {
                    FileInfo BackupFile = new FileInfo(OriginalLogPath + StringTable.StringLookup.nFi63yeK2c(2680) + LogIndex);
                    if (BackupFile.Exists)
                    {
                        if (LogIndex == 1)
                        {
                            CleanFile = BackupFile;
                        }
                        if (LogIndex > 1)
                        {
                            if (BackupFile.Exists)
                            {
                                // A strict comparison keeps the lower-numbered file when two
                                // backups share the same write time.
                                if (CleanFile.LastWriteTime > BackupFile.LastWriteTime)
                                {
                                    CleanFile = BackupFile;
                                }
                            }
                        }
                    }
                }
            }

            return CleanFile.FullName;
        }


        /// <summary>
        /// Writes without checking IsLogging, so the caller must already hold the logger open.
        /// </summary>
        public void Log(object sender, string message)
        {
            LogIntern(sender, message);
        }

        /// <summary>
        /// Opens and closes around a single entry; when the logger is already open, this only
        /// adjusts the nesting count.
        /// </summary>
        public bool TryLog(object sender, string message)
        {
            bool result = false;
            try
            {
                OpenLogger();
                result = LogInternThreadsafe(sender, message);
            }
            catch (Exception)
            {
                return result;
            }
            finally
            {
                // Runs even when the open fails, keeping LoggerCount balanced with the increment
                // in OpenLogger.
                CloseLogger();
            }

            return result;
        }
    }
}
