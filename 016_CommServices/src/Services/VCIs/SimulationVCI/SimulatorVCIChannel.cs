/*
 * Simulates a vehicle channel with one open flag shared by every connection id. Connect sets the
 * flag from a thread-pool task and returns a result object. Disconnect clears the flag, and
 * IsConnected and IsConnectionActive both report it, whatever id is passed. Failures in Connect
 * come back as error codes rather than exceptions.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CommServices.Services.VCIs.SimulationVCI
{
    internal class SimulatorVCIChannel :
        IVCIChannel
    {
        public VCIChannelProperties ChannelProperties { get; } = new VCIChannelProperties();

        private readonly String tagName;
        private readonly UInt32 channelID;
        /// <summary>
        /// This is the only connection state in the class. It is set by LongLastingOperation and
        /// cleared by Disconnect or a failed Connect.
        /// </summary>
        private Boolean isOpen;

        public SimulatorVCIChannel(
            UInt32 channelID)
        {
            tagName = Utilities.RemoveMemberPrefix(MethodBase.GetCurrentMethod().Name);
            this.channelID = channelID;
            this.isOpen = false;
        }

        public UInt32 Id
        {
            get { return this.channelID; }
        }

        public Boolean IsConnectionActive(UInt32 connectionID)
        {
            // The connectionID is not consulted, so every id reports the same state as
            // IsConnected.
            return this.isOpen;
        }

        public Boolean IsConnected
        {
            get { return this.isOpen; }
        }

        public event EventHandler<Tuple<IVCIChannel, CANMessageEx>> MessageReceived;

        public async Task<ICommsResult> Connect(
            VCIChannelConfiguration<String, Object> channelConfiguration, CancellationToken cancellationToken = default)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogFunctionTag, tagName, methodName), LogLevel.Info);

            ICommsResult returnValue;

            try
            {
                // Task.Run honours the token only if it is cancelled before the task starts. That
                // case throws OperationCanceledException, which becomes ConnectionRequestAborted
                // below. A cancellation after the task starts lets the flag be set and Connect
                // succeed.
                await Task.Run(new Action(this.LongLastingOperation), cancellationToken);
                returnValue = new CommsResult(true, UInt32.MaxValue);
            }
            catch (OperationCanceledException exc)
            {
                // This handler must come before the general Exception handler, because
                // OperationCanceledException derives from Exception and would otherwise be caught
                // as OpenConnectionFailed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LogError, tagName, methodName, null, null, exc), LogLevel.Error);
                // A failed or cancelled connect leaves the channel reported as closed.
                this.isOpen = false;
                returnValue = new CommsResult(CommsErrorCode.ConnectionRequestAborted);
            }
            catch (Exception exc)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LogError, tagName, methodName, null, null, exc), LogLevel.Error);
                this.isOpen = false;
                returnValue = new CommsResult(CommsErrorCode.OpenConnectionFailed);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogReturn, tagName, methodName, null, Conversions.BuildReturnValue(Constants.Result, returnValue.GetType(), returnValue)), LogLevel.Info);
            return returnValue;
        }

        public Boolean Disconnect(
            UInt32 connectionID)
        {
            Boolean returnValue;

            // Clearing the shared flag closes the channel for every connection id, not just the
            // one passed, and the result is true even if it was never open.
            returnValue = true;
            this.isOpen = false;

            return returnValue;
        }

        public Byte[] ExecuteRawRequest(UInt32 connectionID, Byte[] requestBytes, Int32 timeoutMilliseconds)
        {
            throw new NotImplementedException();
        }

        public Byte[] ExecuteRawRequest(UInt32 connectionID, Byte[] requestBytes)
        {
            throw new NotImplementedException();
        }

        public Boolean Ping(
            UInt32 connectionID)
        {
            // The result is true whether or not the channel is open.
            Boolean returnValue = true;

            return returnValue;
        }

        public CANMessageEx Read(UInt32 connectionID, Boolean waitTillRead)
        {
            throw new NotImplementedException();
        }

        public Int16 Send(UInt32 connectionID, CANMessageEx canMessage)
        {
            throw new NotImplementedException();
        }

        public Dictionary<UInt32, Byte[]> ExecuteFunctionalRawRequest(UInt32 connectionID, Byte[] requestBytes, Int32 timeoutMilliseconds)
        {
            throw new NotImplementedException();
        }

        #region Private Methods

        /// <summary>
        /// This is the work that Connect runs on the thread pool; setting the flag is what marks
        /// the channel open.
        /// </summary>
        private void LongLastingOperation()
        {
            this.isOpen = true;
        }

        #endregion
    }
}
