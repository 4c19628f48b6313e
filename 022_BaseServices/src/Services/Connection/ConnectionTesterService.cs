/*
 * Keeps a diagnostic connection alive by pinging the controller from a background thread and
 * raises OnConnectionLost when pinging fails. StartTester stores the comm service, subscribes to
 * its connection status changes and starts a thread. Status events then stop the loop, start a
 * replacement thread, or report a lost connection. Only the thread held in currentTesterThread
 * keeps looping, so starting a new thread retires the old one. StopTester unhooks the handler and
 * raises the stop flag, but only for the same service instance that was started.
 */
using System;
using System.Threading;

using Applications.Core;
using Common;
using Common.Models;
using CommServices.Services.Comms;

namespace BaseServices.Services.Connection
{
    internal partial class ConnectionTesterService
    {
        #region Fields
        private const string LOG_CLASS = nameof(ConnectionTesterService);
        private const string LOG_CONTEXT = "TesterService";

        /// <summary>
        /// Indicates whether the Tester Present is stopped
        /// </summary>
        private bool IsStopped;

        /// <summary>
        /// The ping thread that is currently allowed to run
        /// </summary>
        private volatile Thread currentTesterThread;

        /// <summary>
        /// The communication service to use to send tester 
        /// present messages
        /// </summary>
        private ICommService commService;

        #endregion

        #region Events        
        /// <summary>
        /// Starts with an empty handler, so raising it never needs a subscriber.
        /// </summary>
        public event EventHandler OnConnectionLost = delegate { };
        #endregion
        #region Methods

        /// <summary>
        /// Starts the tester present timer to send
        /// tester present messages repeatedly every
        /// TesterPresentInterval ms
        /// </summary>
        public void StartTester(ICommService commService)
        {
            // A null service or a multi-ECU service is refused with an error log, and no thread
            // starts.
            if (commService == null || (commService != null && commService.Controller.CommType == CommType.MULTIECUS))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Tester Service could not be started. Invalid communication type.", LOG_CLASS, LOG_CONTEXT), LogLevel.Error);
                return;
            }

            this.commService = commService;

            // A service that is not yet connected is kept, but it gets neither a status
            // subscription nor a ping thread.
            if (this.commService == null || !this.commService.IsConnected)
            {
                return;
            }

            this.commService.CommServiceConnectionStatusChanged += CommServiceConnectionStatusChanged;

            IsStopped = false;
            var testerThread = new System.Threading.Thread(TesterThread) { IsBackground = true };
            currentTesterThread = testerThread;
            testerThread.Start();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Tester Service (For improved connection stability) has been started.", LOG_CLASS, LOG_CONTEXT), LogLevel.Debug);
        }

        private void CommServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            switch (e)
            {
                case ECUConnectionStatus.ConnectEnd:
                    // The loop ends after its current ping, and no new thread starts until a later
                    // ConnectReady.
                    IsStopped = true;
                    break;
                case ECUConnectionStatus.ConnectReady:
                    // Each ConnectReady starts a new thread; an earlier thread ends once it sees
                    // it is no longer the current one.
                    IsStopped = false;
                    System.Threading.Thread testerThread = new Thread(TesterThread);
                    testerThread.IsBackground = true;
                    currentTesterThread = testerThread;
                    testerThread.Start();
                    break;
                case ECUConnectionStatus.StartFail:
                    IsStopped = true;
                    // A failed start stops pinging and is reported as a lost connection.
                    OnConnectionLost?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void TesterThread()
        {
            // Counts consecutive failed pings and is reset by any success. Failures one to four
            // raise it from 0 to 4, and the fifth failure in a row finds it above 3 and reports
            // the connection lost. A failed ping is retried at once, without the 750 ms pause.
            uint noOfFailuresAllowed = 0;
            while (!IsStopped && currentTesterThread == Thread.CurrentThread)
            {
                try
                {
                    if (commService.PingController())
                    {
                        noOfFailuresAllowed = 0;
                        //Pause 750 milliseconds
                        System.Threading.Thread.Sleep(750);
                    }
                    else
                    {
                        if (noOfFailuresAllowed > 3)
                        {
                            IsStopped = true;
                            OnConnectionLost?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                        else
                        {
                            noOfFailuresAllowed = noOfFailuresAllowed + 1;
                        }
                    }
                }
                catch
                {
                    // Any exception from a ping is treated as a lost connection at once.
                    IsStopped = true;
                    OnConnectionLost?.Invoke(this, EventArgs.Empty);
                    break;
                }

            }
            // A retired thread leaves the flag alone, so the newer thread keeps running.
            if (currentTesterThread == Thread.CurrentThread) IsStopped = true;
        }

        /// <summary>
        /// Stops the already started Tester Present timer
        /// </summary>
        public void StopTester(ICommService commService)
        {


            // Calls for a service instance other than the one started are ignored.
            if (this.commService != commService)
            {
                return;
            }

            if (this.commService == null || this.commService.Controller.CommType == CommType.MULTIECUS)
            {
                return;
            }

            this.commService.CommServiceConnectionStatusChanged -= CommServiceConnectionStatusChanged;
            this.commService = null;

            // The running thread sees this flag at its next loop check, so one more ping may still
            // go out.
            IsStopped = true;
        }

        #endregion        
    }
}
