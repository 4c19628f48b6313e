using System;
using System.IO;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Process-wide log of the update manager parts; entries go to a text file under the common
    /// application data folder once OpenLogger has named it.
    /// </summary>
    public class Logger
    {
        private readonly object syncRoot = new object();
        private int openCount;

        public static Logger DefaultInstance { get; } = new Logger();

        public bool FlushEveryEntry { get; set; }

        public string LogFilePath { get; private set; }

        public void OpenLogger(string logName)
        {
            lock (syncRoot)
            {
                if (openCount++ == 0)
                {
                    LogFilePath = Path.Combine(UpdateManagerConstants.LogFolder, logName + ".log");
                }
            }
        }

        public void CloseLogger()
        {
            lock (syncRoot)
            {
                if (openCount > 0 && --openCount == 0)
                {
                    LogFilePath = null;
                }
            }
        }

        public bool TryLog(object sender, Exception exception)
        {
            return TryLog(sender, exception?.ToString());
        }

        public bool TryLog(object sender, string message)
        {
            lock (syncRoot)
            {
                if (LogFilePath == null)
                {
                    return false;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    string source = sender == null ? "-" : sender as string ?? sender.GetType().Name;
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + source + " " + message + Environment.NewLine);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    public enum LogMessagesLevel
    {
        Level1 = 1,
        Level2,
        Level3,
        Level4
    }

    /// <summary>
    /// Formats the text of a log entry, with its level when one is given.
    /// </summary>
    public static class LogMessages
    {
        public static string GetLogMessage(string message)
        {
            return message;
        }

        public static string GetLogMessage(LogMessagesLevel level, string message)
        {
            return "[" + level + "] " + message;
        }
    }

    /// <summary>
    /// Base of the objects that release resources once: Cleanup runs on the first Dispose only.
    /// </summary>
    [Serializable]
    public abstract class DisposableObject : IDisposable
    {
        public bool Disposed { get; private set; }

        protected virtual void Cleanup()
        {
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                Cleanup();
                GC.SuppressFinalize(this);
            }
        }
    }

    /// <summary>
    /// The product's string cipher. Its strings are hidden, so this gives a neutral placeholder made
    /// from the key and decodes nothing.
    /// </summary>
    public static class Cryption
    {
        public static string Crypt(string text, int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
