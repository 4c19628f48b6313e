using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Applications.Core;

namespace Common
{
    /// <summary>
    /// Singleton MsgLogger - a class to process and log log entries in sequence in a multi-threaded application.
    /// </summary>
    public class MsgLogger
    {
        public LogLevel CurrentLogLevel { get; set; }
        public bool IsInitialized { get; private set; }
        public event EventHandler StreamWriterResetRequested = delegate { };
        public bool IsWriterResetRequested { get; private set; }
        public static MsgLogger Instance { get; private set; }
        //-- Call type named in the prefix of a method's trace messages.
        public const string EXECUTE = "Execute";
        //-- Message texts of a method's buffer (entry/exit) and exception trace lines (BMSSpeedEcuCalibrationService).
        public const string BUFFER_FORMAT = "Buffer", EXCEPTION_FORMAT = "Exception";

        static MsgLogger()
        {
            // Lazy is evaluated at once here, so the instance and its worker task are created when
            // the type is first used.
            MsgLogger.Instance = new Lazy<MsgLogger>(() => new MsgLogger()).Value;
        }


        private readonly ConcurrentQueue<string> logMsgs = new ConcurrentQueue<string>();
        private readonly ManualResetEvent LogResetEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent FlushedEvent = new ManualResetEvent(false);
        private bool IsRunning = true;
        private StreamWriter LogStreamWriter;
        private EncryptStringDelegate StringEncryptor = null;

        private MsgLogger()
        {
            IsWriterResetRequested = false;
            IsInitialized = false;
            IsRunning = true;

            // start the log message processing thread and wait for log messages
            Task.Run(RunBackgroundWorker);
        }

        ~MsgLogger()
        {
            IsInitialized = false;
            IsRunning = false;
            StringEncryptor = null;
            LogResetEvent.Set();
            FlushedEvent.Set();
        }

        /// <summary>
        /// Until this is called, messages passed to WriteLine are dropped rather than queued.
        /// </summary>
        public bool Initialize(StreamWriter logStreamWriter, LogLevel logLevel, EncryptStringDelegate stringEncryptor = null)
        {
            if (logStreamWriter == null)
                throw new ArgumentNullException(nameof(logStreamWriter), "Null value passed for log streamwriter object.");

            StringEncryptor = stringEncryptor;
            LogStreamWriter = logStreamWriter;
            CurrentLogLevel = logLevel;
            IsInitialized = true;

            return true;
        }

        public bool Flush(int timeout)
        {
            bool flushed = false;

            lock (logMsgs)
            {
                // Waits while holding the queue lock so that a concurrent ResetStreamWriter cannot
                // swap the writer during the wait; the event is reset so the next Flush waits for
                // new output.
                if (FlushedEvent.WaitOne(timeout) == true)
                {
                    FlushedEvent.Reset();
                    flushed = true;
                }
            }

            return flushed;
        }

        public bool ResetStreamWriter(StreamWriter logStreamWriter)
        {
            bool reset = false;

            if (logStreamWriter == null)
                throw new ArgumentNullException(nameof(logStreamWriter), "Null value passed for log streamwriter object.");

            lock (logMsgs)
            {
                // A new writer is accepted only after a write failure has requested one; otherwise
                // it is ignored and false is returned.
                if (IsWriterResetRequested == true)
                {
                    IsWriterResetRequested = false;
                    LogStreamWriter = logStreamWriter;
                    // Wakes the worker so that it retries the message that failed.
                    LogResetEvent.Set();

                    reset = true;
                }
            }

            return reset;
        }

        #region Private member functions

        //-- Start the background worker that processes the log messages.
        private async Task RunBackgroundWorker()
        {
            await BackgroundWorkerThread();
        }

        //-- Background worker finally task to process and write log messages in sequence.
        private async Task BackgroundWorkerThread()
        {
            // The writer captured here is whatever LogStreamWriter holds when the worker starts,
            // which is before Initialize can run, so this using block disposes only that first
            // value and never a writer set later.
            using (var logStreamWriter = LogStreamWriter)
            {
                while (IsRunning == true)
                {
                    // Blocks until WriteLine or ResetStreamWriter sets the event; each pass then
                    // writes at most one queued message, so the loop repeats until the queue is
                    // empty and the event is reset.
                    LogResetEvent.WaitOne();

                    if (IsInitialized == true)
                    {
                        await TryWriteLogMsgs();

                        // FlushedEvent is set only once the queue is drained, so a pending Flush
                        // returns only after every message queued so far has been written.
                        if (logMsgs.IsEmpty == true)
                            FlushedEvent.Set();
                    }
                    else
                        LogResetEvent.Reset();
                }
            }
        }

        // Try to write the next log message to file.
        private async Task TryWriteLogMsgs()
        {
            string msg;
            // The message is peeked rather than dequeued so that a failed write leaves it at the
            // head of the queue, to be retried first with the replacement writer.
            if (IsWriterResetRequested == false && logMsgs.TryPeek(out msg) == true)
            {
                try
                {
                    if (StringEncryptor != null)
                        await LogStreamWriter.WriteLineAsync(StringEncryptor(msg));
                    else
                        await LogStreamWriter.WriteLineAsync(msg);

                    await LogStreamWriter.FlushAsync();

                    // dequeue the log message from queue.
                    logMsgs.TryDequeue(out msg);
                }
                catch
                {
                    // On a write error the worker stops, marks a reset as pending and raises the
                    // event; logging resumes only when ResetStreamWriter supplies a new writer.
                    LogResetEvent.Reset();
                    IsWriterResetRequested = true;

                    StreamWriterResetRequested(this, new EventArgs());
                }
            }
            else
            {
                LogResetEvent.Reset();

                // A message queued between the peek and the reset must not lose its signal.
                if (IsWriterResetRequested == false && logMsgs.IsEmpty == false)
                    LogResetEvent.Set();
            }
        }

        //-- Check the message log level and log the exception stack trace if permitted.
        public void Log(Exception ex, LogLevel logLevel = LogLevel.INF)
        {
            // Only the stack trace is logged, not the exception message.
            WriteLine(ex.StackTrace, logLevel);
        }

        //-- Add the log message to the queue to be written in sequence in the log.
        public void LogMeassage(string message, LogLevel logLevel = LogLevel.DBG)
        {
            WriteLine(message, logLevel);
        }

        //-- Write the log message asynchoronously with the configured log level        
        public void WriteLine(string message, LogLevel logLevel)
        {
            try
            {
                // check if we can write the log message based on log level.
                if (CanLogMsg(logLevel) == true && IsInitialized == true)
                {
                    logMsgs.Enqueue(message);

                    // reset the flushed event.
                    FlushedEvent.Reset();

                    // set to log the pending log messages in the queue.
                    LogResetEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Failed to write log. Error: " + ex.Message);
            }
        }

        //-- Write a message without a level: the level that Conversions.BuildLogMsg wrote into it
        //-- decides, and a message that names none counts as Information.
        public void WriteLine(string message)
        {
            var match = Regex.Match(message ?? string.Empty, "\"msgLogLevel\":\"(\\w+)\"");
            WriteLine(message, match.Success && Enum.TryParse(match.Groups[1].Value, out LogLevel logLevel) ? logLevel : LogLevel.Information);
        }

        //-- Log an exception raised in the named method of the named class.
        public static void Exception(string className, string methodName, Exception ex) => Instance?.WriteLine(Models.Conversions.BuildLogMsg(LogLevel.Error, ex?.Message, className, methodName, null, null, ex), LogLevel.Error);

        //-- Check the message log level with current log level.
        //-- Without a level: whether any message can be logged.
        public bool CanLogMsg(LogLevel logLevel = LogLevel.Critical)
        {
            // Levels compare by numeric order: a message is kept when its level is at or below the
            // current level, and NON is never logged.
            return logLevel != LogLevel.NON && (logLevel <= CurrentLogLevel);
        }

        #endregion
    }
}
