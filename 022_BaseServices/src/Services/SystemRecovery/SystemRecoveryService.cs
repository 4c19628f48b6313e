using BaseServices.SystemRecovery;
using Common;
using Common.Models;
using CommServices;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.SystemRecovery
{
    /// <summary>
    /// This class is responsible for try to recover the system from a communications failure.
    /// </summary>
    /// <seealso cref="IRecoverable" />
    internal class SystemRecoveryService : ISystemRecoverer
    {
        #region Private Constant Fields

        /// <summary>
        /// The number of recovery attempts on each VCI channel.
        /// </summary>
        private const int RecoverRetriesCount = 3;

        /// <summary>
        /// The error code used when an exception occurs while recovering the system.
        /// </summary>
        private const int RecoveryExceptionErrorCode = 0x01010001;

        /// <summary>
        /// The error code used when the connection could not be opened.
        /// </summary>
        private const int OpenCommunicationFailedErrorCode = 0x01010004;

        /// <summary>
        /// The error code used when the recovery was cancelled.
        /// </summary>
        private const int RecoveryCancelledErrorCode = 0x01010006;

        /// <summary>
        /// The error code used when there is no active VCI.
        /// </summary>
        private const int NullActiveVciErrorCode = 0x0101000C;

        /// <summary>
        /// The error code used when the communication service cannot be used for recovering.
        /// </summary>
        private const int CommunicationServiceUnusableErrorCode = 0x0101000D;

        /// <summary>
        /// The value used on the log messages to identify the type of the class.
        /// </summary>
        private readonly string _className = nameof(SystemRecoveryService);

        #endregion

        #region Events

        /// <summary>
        /// Notifies the UI that is recoverying the system.
        /// </summary>
        public event EventHandler<IRecoveryStatusEventArgs> RecoveryStatusUpdate = delegate { };

        #endregion

        #region Methods

        /// <summary>
        /// Attempt to recover the system running differents recovery strategies.
        /// </summary>
        /// <param name="commService">communication service initialized.</param>
        /// <param name="cancellationToken">cancellation token to stop the process.</param>
        /// <returns>
        /// A task that represents the asynchronous operation of recovering the system.
        /// A <see cref="ISystemRecoveryResult" /> that has the result of recovering the system.
        /// </returns>
        public async Task<ISystemRecoveryResult> TryRecoverSystemAsync(ICommService commService, CancellationToken cancellationToken = default)
        {
            // Related variables
            string methodName = nameof(TryRecoverSystemAsync);

            /***************************************************************************/

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, null, _className, methodName, new List<Argument>
                {
                    new Argument { Name = nameof(commService), Value = commService, Type = nameof(commService) },
                    new Argument { Name = nameof(cancellationToken), Value = cancellationToken, Type = nameof(CancellationToken) }
                }, null, null), Applications.Core.LogLevel.Debug);
            }

            // Stays null if the active VCI has no channels, or if the service is recoverable but
            // every attempt returns null; callers may then receive a null result.
            ISystemRecoveryResult recoveryResult = null;

            try
            {
                // The null-conditional on the next lines always yields a null channel here, so the
                // event carries no channel.
                if (commService == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "The comm service is null.", _className, methodName, null, null, null), Applications.Core.LogLevel.Error);
                    recoveryResult = new SystemRecoveryResult(false, CommunicationServiceUnusableErrorCode);
                    OnRecoveryStatusUpdate(commService?.Controller?.VCIChannel, recoveryResult);
                    return recoveryResult;
                }

                // Read from the registry on every call, so recovery always uses whichever VCI is
                // active at that moment.
                if (CommServices.Services.VCIs.VCIServiceRegistry.Instance.ActiveVCI == null)
                {
                    recoveryResult = new SystemRecoveryResult(false, NullActiveVciErrorCode);
                    OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "The active VCI is null.", _className, methodName, null, null, null), Applications.Core.LogLevel.Error);
                    return recoveryResult;
                }

                // Channels are tried in order, and the loop stops at the first channel where
                // recovery succeeds.
                foreach (var vciChannel in CommServices.Services.VCIs.VCIServiceRegistry.Instance.ActiveVCI.Channels)
                {
                    // Checked before each channel so that cancelling does not open a connection on
                    // the next channel.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        recoveryResult = new SystemRecoveryResult(false, RecoveryCancelledErrorCode);
                        OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);
                        return recoveryResult;
                    }

                    // Assign the VCI channel to the service communication to open a new connection.
                    commService.Controller.VCIChannel = vciChannel;

                    // Assumes Controller is non-null; a null controller throws here and ends with
                    // RecoveryExceptionErrorCode.
                    var connectionResult = await commService.OpenConnection(commService.Controller);

                    // A null connection result is not treated as a failure; recovery still
                    // proceeds on that channel.
                    if (connectionResult != null
                        && !connectionResult.IsSuccess)
                    {
                        // A single failed open ends the whole recovery instead of moving on to the
                        // next channel.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "The service communication could not opening the connection with the ECU when try to recover the system.", _className, methodName, null, null, null), Applications.Core.LogLevel.Error);
                        recoveryResult = new SystemRecoveryResult(false, OpenCommunicationFailedErrorCode);
                        OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);
                        commService.CloseConnection();
                        return recoveryResult;
                    }

                    // Checked after the connection is opened, so a non-recoverable service still
                    // opens, then closes, its connection.
                    if (commService is IRecoverable recoveringService)
                    {
                        // Sent before the first attempt with the result of the previous channel,
                        // or null on the first channel, so the UI can show which channel is being
                        // tried.
                        OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);

                        // Up to three attempts per channel; a failed attempt leaves its result in
                        // recoveryResult, so the last failure is what gets returned.
                        for (int i = 0; i < RecoverRetriesCount; i++)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                recoveryResult = new SystemRecoveryResult(false, RecoveryCancelledErrorCode);
                                OnRecoveryStatusUpdate(commService.Controller.VCIChannel, recoveryResult);
                                commService.CloseConnection();
                                return recoveryResult;
                            }

                            // The token is passed on, so cancellation inside an attempt may
                            // surface as OperationCanceledException and map to
                            // RecoveryCancelledErrorCode.
                            recoveryResult = await recoveringService.TryRecoverAsync(cancellationToken);

                            // Stop to try to recover the system in order to continue with the new connection.
                            if (recoveryResult != null
                                && recoveryResult.IsSuccess)
                            {
                                // Leaves only the retry loop; closing the connection and reporting
                                // success happen below.
                                break;
                            }
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "The communication service to use for recovering doesn't implement 'IRecoverable' interface.", _className, methodName, null, null, null), Applications.Core.LogLevel.Error);
                        recoveryResult = new SystemRecoveryResult(false, CommunicationServiceUnusableErrorCode);
                        OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);
                        commService.CloseConnection();
                        return recoveryResult;
                    }

                    // Close the communication if the connection was successfully opened to start a new one.
                    if (connectionResult != null
                        && connectionResult.IsSuccess)
                    {
                        // Closes every channel's connection, so only the final CloseConnection
                        // after the try block remains; repeated closes must be tolerated by the
                        // service.
                        commService.CloseConnection();
                    }

                    // Validate if the system was recovered from the current VCI Channel.
                    if (recoveryResult != null
                        && recoveryResult.IsSuccess)
                    {
                        // Success is reported only here; failures on the last channel fall out of
                        // the loop without a final status event.
                        OnRecoveryStatusUpdate(commService.Controller?.VCIChannel, recoveryResult);
                        break;
                    }
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                // Caught before the general handler, so cancellation gets its own error code
                // instead of the generic one.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "The operation was cancelled.", _className, methodName, null, null, operationCanceledException), Applications.Core.LogLevel.Error);
                recoveryResult = new SystemRecoveryResult(false, RecoveryCancelledErrorCode);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Error when tring to recover the system.", _className, methodName, null, null, ex), Applications.Core.LogLevel.Error);
                recoveryResult = new SystemRecoveryResult(false, RecoveryExceptionErrorCode);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, null, _className, methodName, null, new ReturnValue { Type = nameof(recoveryResult), Value = recoveryResult}, null), Applications.Core.LogLevel.Debug);
            // Also runs after the null check, where commService is null and this call would throw.
            commService.CloseConnection();
            return recoveryResult;
        }

        /// <summary>
        /// Notifies the subscribers about the status of the recovery.
        /// </summary>
        /// <param name="vciChannel">The vci channel used for recovery.</param>
        /// <param name="systemRecoveryResult">The system recovery result.</param>
        private void OnRecoveryStatusUpdate(IVCIChannel vciChannel = null, ISystemRecoveryResult systemRecoveryResult = null)
        {
            RecoveryStatusEventArgs eventArgs = new RecoveryStatusEventArgs(vciChannel, systemRecoveryResult);
            // The event starts with an empty delegate, so Invoke never runs on a null handler.
            RecoveryStatusUpdate.Invoke(this, eventArgs);
        }
        #endregion
    }
}
