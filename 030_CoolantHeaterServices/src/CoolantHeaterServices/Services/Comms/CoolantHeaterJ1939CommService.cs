/*
 * Wraps each CAN message the base J1939 service receives as a J1939 message and passes on only
 * those from a fixed set of source addresses, raising them through this class's own
 * MessageReceived event. The base class calls the OnMessageReceived override, which filters by
 * source address and logs the payload at debug level before notifying subscribers. Exceptions
 * thrown by subscribers are caught and logged as errors, so they don't propagate back into the
 * receive call. The class also builds a channel configuration from a controller's baud rate and
 * CAN IDs, using the J1939 request ID format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Applications.Core;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.J1939;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;

namespace CoolantHeaterServices.Services.Comms
{
    public class CoolantHeaterJ1939CommService : J1939CommService
    {
        #region Properties
        private string _className;
        /// <summary>
        /// Allowed source addresses; a message from any other address is dropped without logging or
        /// raising the event.
        /// </summary>
        private List<byte> _sourceAddressList;
        #endregion

        #region Events
        public event EventHandler<J1939Message> MessageReceived;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workingDir">The working directory.</param>
        /// <param name="commsConfigurations">The list of comm configurations for each VCI.</param>
        public CoolantHeaterJ1939CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            _sourceAddressList = new List<byte>() { 0x44, 0x45, 0xA0, 0xA1 };
            // The empty handler keeps MessageReceived non-null, so invoking it directly below
            // doesn't throw when nobody has subscribed.
            MessageReceived += (s, e) => { };
            _className = nameof(CoolantHeaterJ1939CommService);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Custom handler for OnMessageReceived event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            var logMethodName = nameof(OnMessageReceived);
            var jMsg = new J1939Message(args.Message);

            // For example, a message with source address 0xA0 is forwarded, while one from 0x00 is
            // ignored.
            if ( _sourceAddressList.Contains(jMsg.SourceAddress) )
            {
                // Checking the level first skips building the byte string and argument list when
                // debug logging is off.
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
                {
                    var args2 = new List<Argument>() { new Argument() { Name = nameof(args), Value = args } };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Received messasge: " + string.Join(" ", jMsg.Data.Select(b => b.ToString(CultureInfo.InvariantCulture))) + "| Source Address: " + jMsg.SourceAddress.ToString(CultureInfo.InvariantCulture), _className, logMethodName, args2), LogLevel.Debug);
                }
                // If a subscriber throws, the handlers after it in the invocation list don't run
                // for that message, but the exception is logged here instead of escaping.
                try
                {
                    MessageReceived(this, jMsg);
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error at MessageReceived Event", _className, logMethodName, null, null, ex), LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Override method to return a custom channel configuration for Coolant Heater.
        /// </summary>
        /// <param name="controller">The ECU controller.</param>
        /// <param name="startTesterPresent">Flag indicating if TP should be started after initialization.</param>
        /// <returns>Channel configuration dictionary.</returns>
        protected override VCIChannelConfiguration<string, object> GetChannelConfiguration(Controller controller, bool startTesterPresent)
        {
            var logMethodName = nameof(GetChannelConfiguration);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var args = new List<Argument>() { new Argument() { Name = nameof(controller), Value = controller }, new Argument() { Name = nameof(startTesterPresent), Value = startTesterPresent } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Start of function", _className, logMethodName, args), LogLevel.Debug);
            }

            // ExtendedID is filled from the controller's response CAN ID and RequestID from its
            // request CAN ID, and FD mode is turned off.
            var retValue = new VCIChannelConfiguration<string, object>()
            {
                [VCIConstants.BaudRate] = controller.BaudRate,
                [VCIConstants.ExtendedID] = controller.ResponseCANID,
                [VCIConstants.FDMode] = false,
                [VCIConstants.J2534Settings] = new byte[] { 2, 0, 64, 1, 2, 4, 8, 5 },
                [VCIConstants.RequestID] = controller.RequestCANID,
                [VCIConstants.RequestIDFormat] = VCIConstants.J1939,
            };

            // Unlike the start-of-function log, this argument list is built and written without
            // first checking whether debug logging is enabled.
            var args2 = new List<Argument>() { new Argument() { Name = nameof(retValue), Value = retValue } };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Returned value", _className, logMethodName, args2), LogLevel.Debug);
            return retValue;
        }
        #endregion
    }
}
