/*
 * Puts a device into its bootloader over a raw CAN channel. It resends an unlock frame at a fixed
 * interval, and after the first unlock it sends a fixed request frame once. It stops when a
 * matching response arrives, the caller cancels, or the timeout expires. The receive event handler
 * completes a TaskCompletionSource that the send loop polls. That completion source and the
 * expected response id and payload are shared between the sending call and the event thread,
 * guarded by a lock. Each call subscribes the handler, then unsubscribes it and releases its
 * registration in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using Common;
using Common.Models;
using CommServices.Services.VCIs;
using CommServices.Services.RawCAN;

namespace ELFA3Services.Services.Comms
{
    /// <summary>
    /// Extends the base raw CAN service with a single request/response exchange. Only one pending
    /// exchange is registered at a time.
    /// </summary>
    public class ELFA3_V3_1RawCANCommService : RawCANCommService
    {
        //Lock object to guard a sole access to the shared resource, reponseCompletionSource
        private readonly object _lock = new object();
        // Shared resource.
        private TaskCompletionSource<CANMessageEx> responseCompletionSource;
        /// <summary>
        /// Frame id the handler compares against. It is set per call under the lock.
        /// </summary>
        private uint expectedResponseId;
        /// <summary>
        /// Exact bytes a response must carry. It is cleared to null when the owning call finishes.
        /// </summary>
        private byte[] expectedResponsePayload;

        // Constructor
        public ELFA3_V3_1RawCANCommService(string workingDir, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            // Class name used in every log message written by this service.
            _className = "ELFA3_V3_1RawCANCommService";
        }

        /// <summary>
        /// Returns true only if a matching response completed the registered completion source. For
        /// example, timeout 100 and interval 10 allow roughly ten unlock sends before the timeout
        /// cancels the wait.
        /// </summary>
        public async Task<bool> GoToBootloaderAsync(uint requestId, byte[] requestPayload, uint expectedResponseId, byte[] expectedResponsePayload, short timeoutMilliSeconds = 100, short intervalTimeMilliSeconds = 10, CancellationToken cancellationToken = default)
        {
            // Method name passed to every log entry below.
            string funcName = nameof(GoToBootloaderAsync);
            // Builds the argument list only when verbose logging is enabled, so normal runs skip
            // the allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = nameof(requestId   ), Value = requestId   , Type = "UNIT32" },
                    new Argument() { Name = nameof(requestPayload ), Value = requestPayload , Type = "BYTE[]" },
                    new Argument() { Name = nameof(expectedResponseId ), Value = expectedResponseId , Type = "UNIT32" },
                    new Argument() { Name = nameof(expectedResponsePayload ), Value = expectedResponsePayload , Type = "BYTE[]" },
                    new Argument() { Name = nameof(timeoutMilliSeconds ), Value = timeoutMilliSeconds , Type = "INT16" },
                    new Argument() { Name = nameof(intervalTimeMilliSeconds ), Value = intervalTimeMilliSeconds , Type = "INT16" },
                    new Argument() { Name = nameof(cancellationToken), Value = cancellationToken, Type = "CancellationToken" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, null, _className, funcName, args), LogLevel.VERBOSE);
            }

            // Rejects the call before anything is sent or registered. For example, a timeout of 0
            // returns false immediately.
            if (requestPayload == null || expectedResponsePayload == null || timeoutMilliSeconds <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invalid arguments", _className, funcName), LogLevel.DEBUG);
                return false;
            }
            // This fixed frame goes out only once, right after the first unlock frame.
            var requestMessage = new CANMessageEx(requestId, new byte[] { 0x02, 0x11, 0x01, 0x55, 0x55, 0x55, 0x55, 0x55 }, true);
            var unlockMessage = new CANMessageEx(requestId, requestPayload, true);

            // Create a new TaskCompletionSource
            var tcs = new TaskCompletionSource<CANMessageEx>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lock)
            {
                // A call still in flight sees its task become completed (Canceled), leaves its
                // loop and returns false. This call then takes over the shared slot.
                responseCompletionSource?.TrySetCanceled();    // Cancel previous waiting call safely.
                responseCompletionSource = tcs;                // Write a Shared resource by previous task.
                // Save settings.
                this.expectedResponseId = expectedResponseId;
                this.expectedResponsePayload = expectedResponsePayload;
            }

            // Subscribed only after the completion source is registered. A response arriving now
            // therefore finds this call's source rather than null.
            _controller.VCIChannel.MessageReceived += VCIChannel_MessageReceived;

            // Create a cancellation token source that will be cancelled after the specified timeout
            var timeoutCts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeoutMilliSeconds));

            // The outer try disposes the timeout source on every exit path, including early
            // returns from the inner block.
            try
            {
                // Create a linked cancellation token source to combine the user-provided cancellation token and the internal timeout token
                using (var internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token))
                {
                    try
                    {
                        // Send the unlock message repeatedly until a response is received or the operation is cancelled
                        bool isUnlockSent = false;
                        // The loop exits either when the token is cancelled between iterations or
                        // when a response, or cancellation by a newer call, completes the task.
                        while (!internalCts.Token.IsCancellationRequested && !tcs.Task.IsCompleted)
                        {
                            // The unlock frame is resent on every iteration.
                            _controller.VCIChannel.Send(_connectionID, unlockMessage);
                            if (!isUnlockSent)
                            {
                                // RawCAN Channel is now unlocked.
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Raw CAN Channel Is Unlocked.", _className, funcName), LogLevel.DEBUG);
                                _controller.VCIChannel.Send(_connectionID, requestMessage);
                                isUnlockSent = true;
                            }
                            // Throws OperationCanceledException if the timeout or the caller's
                            // token fires during the delay, which leads to the catch below.
                            await Task.Delay(intervalTimeMilliSeconds, internalCts.Token);
                        }

                        // A return value of false here also covers the case where a newer call
                        // cancelled this call's task.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Finished to send request messages", _className, funcName), LogLevel.DEBUG);

                        // Return true if the response was received, or false if the operation was cancelled by the caller
                        return tcs.Task.Status == TaskStatus.RanToCompletion;
                    }
                    catch (OperationCanceledException)
                    {
                        // A timeout and caller cancellation both end up here and look the same to
                        // the caller.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "CAN Bus communication task is cancelled.", _className, funcName), LogLevel.DEBUG);
                        return false;
                    }
                    finally
                    {
                        // Unsubscribes before the shared state is cleared, so this call's handler
                        // no longer runs afterwards.
                        _controller.VCIChannel.MessageReceived -= VCIChannel_MessageReceived;

                        // Clear shared resource.
                        lock (_lock)
                        {
                            // Clears the state only if no newer call has replaced this
                            // registration. This keeps a newer call's pending wait intact.
                            if (this.responseCompletionSource == tcs)
                            {
                                this.responseCompletionSource = null;
                                this.expectedResponsePayload = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disposed after the linked source has already been disposed by its using block.
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Runs on the channel's receive thread for every incoming frame while subscribed. If
        /// several calls have subscribed, it runs once per subscription. TrySetResult tolerates
        /// this repeated completion.
        /// </summary>
        private void VCIChannel_MessageReceived(object sender, Tuple<IVCIChannel, CANMessageEx> e)
        {
            string funcName = nameof(VCIChannel_MessageReceived);
            if (e?.Item2 == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Empty Received Message.", _className, funcName), LogLevel.DEBUG);
                return;
            }

            // Read a shared resource.
            TaskCompletionSource<CANMessageEx> _tmpCompletionSource;
            // The reference is copied under the lock and used outside it. A source already
            // cancelled by a newer call just makes TrySetResult return false.
            lock (_lock)
            {
                _tmpCompletionSource = responseCompletionSource;
            }

            if (_tmpCompletionSource == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Response wasn't registered", _className, funcName), LogLevel.DEBUG);
                return;
            }

            // The match is checked against the id and payload saved by the latest registering
            // call.
            if (IsExpectedResponse(e.Item2))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Bootloader responded to switching request", _className, funcName), LogLevel.DEBUG);
                _tmpCompletionSource.TrySetResult(e.Item2);
            }
        }

        /// <summary>
        /// A frame matches only when its id equals the expected id and its data equals the expected
        /// payload byte for byte.
        /// </summary>
        private bool IsExpectedResponse(CANMessageEx msg)
        {
            string funcName = nameof(IsExpectedResponse);
            if (msg == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invalid response object", _className, funcName), LogLevel.ERROR);
                return false;
            }

            // A frame with a wrong id and null data is not caught here, but the length check below
            // rejects it.
            if (msg.Id != expectedResponseId && msg.Data != null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"unlock response not match {msg.Id} {BitConverter.ToString(msg.Data)} {msg.Data.Length}", _className, funcName), LogLevel.ERROR);
                return false;
            }

            // Guards SequenceEqual against null and lets a size mismatch fail early. For example,
            // an 8-byte expected payload against a 3-byte frame returns false.
            if (msg.Data == null || expectedResponsePayload == null || msg.Data.Length != expectedResponsePayload.Length)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invalid response payload data length", _className, funcName), LogLevel.ERROR);
                return false;
            }

            // Compares element by element in order. The lengths are already known to be equal at
            // this point.
            bool isMatch = msg.Data.SequenceEqual(expectedResponsePayload);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Responded Data:\nisMatch={isMatch}\nmsg.Id={msg.Id}\nmsg.Data={BitConverter.ToString(msg.Data)}\nmsg.Data.Length={msg.Data.Length}", _className, funcName), LogLevel.ERROR);
            return isMatch;
        }

    }
}
