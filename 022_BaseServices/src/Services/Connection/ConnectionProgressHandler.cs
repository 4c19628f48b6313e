/*
 * Works out a running progress value while VCI channels are scanned to connect to one vehicle
 * system, and raises it through ConnectionStatusUpdate. Each channel takes a block of 100 units,
 * so the maximum is the channel count times 100. The caller sets the current channel with
 * SetScanningInfo and then reports each status through TriggerOnConnectionStatusUpdateEvent. Most
 * statuses add their table value to the running total. Connected and FailedToConnect jump the
 * total to the end of the current channel's block.
 */
using CommServices.Services.VCIs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.Connection
{
    internal class ConnectionProgressHandler
    {
        private readonly IVehicleSystem _scanningForVehicleSystem;
        /// <summary>
        /// Null until SetScanningInfo is called; IndexOf then returns -1 (unless the list holds
        /// null), so an end-of-channel status gives a progress of 0.
        /// </summary>
        private IVCIChannel _scanningOnVCIChannel = null;
        private readonly List<IVCIChannel> _channels;
        /// <summary>
        /// Running progress, in units where each channel spans 100.
        /// </summary>
        private double _overallConnectionVCIAndProtocolScanning = 0;

        /// <summary>
        /// Lookup tabel with the percentage of time that should be added to the progress for every status
        /// </summary>
        private static readonly Dictionary<ConnectionProgressStatus, double> StatusProgressTbl = new Dictionary<ConnectionProgressStatus, double>()
        {
            { ConnectionProgressStatus.NotInitialized, 0 }
            , { ConnectionProgressStatus.Initialized, 5 }
            , { ConnectionProgressStatus.Scanning, 30 }
            , { ConnectionProgressStatus.Identifying, 30 }
            , { ConnectionProgressStatus.Identified, 10 }
            , { ConnectionProgressStatus.IdentificationFailed, 10}
            , { ConnectionProgressStatus.Connecting, 10 }
            , { ConnectionProgressStatus.Connected, double.MaxValue } //Used to indicate the end of a channel scan... Can only be changed if you adjust the code in TriggerOnConnectionStatusUpdateEvent
            , { ConnectionProgressStatus.FailedToConnect, double.MaxValue } //Used to indicate the end of a channel scan... Can only be changed if you adjust the code in TriggerOnConnectionStatusUpdateEvent
        };

        /// <summary>
        /// Starts as a no-op handler that cannot be removed from outside, so the Invoke at the end
        /// of TriggerOnConnectionStatusUpdateEvent works with no subscribers.
        /// </summary>
        private EventHandler<IConnectionStatusEventArgs> ConnectionStatusUpdateEvent = (sender, e) => { };

        internal event EventHandler<IConnectionStatusEventArgs> ConnectionStatusUpdate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: build the combined delegate and store it only if the field still
                // holds the value that was read, otherwise retry with the newer value, so
                // concurrent subscribers are not lost.
                EventHandler<IConnectionStatusEventArgs> obj = ConnectionStatusUpdateEvent;
                EventHandler<IConnectionStatusEventArgs> currentObj;
                do
                {
                    currentObj = obj;
                    var newObj = (EventHandler<IConnectionStatusEventArgs>)Delegate.Combine(currentObj, value);
                    obj = System.Threading.Interlocked.CompareExchange(ref ConnectionStatusUpdateEvent, newObj, currentObj);
                }
                while (obj != currentObj);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same compare-exchange retry loop as add, using Delegate.Remove.
                EventHandler<IConnectionStatusEventArgs> obj = ConnectionStatusUpdateEvent;
                EventHandler<IConnectionStatusEventArgs> currentObj;
                do
                {
                    currentObj = obj;
                    var newObj = (EventHandler<IConnectionStatusEventArgs>)Delegate.Remove(currentObj, value);
                    obj = System.Threading.Interlocked.CompareExchange(ref ConnectionStatusUpdateEvent, newObj, currentObj);
                }
                while (obj != currentObj);
            }
        }
        /// <summary>
        /// Keeps the caller's list; its count sets the maximum and each channel's position sets
        /// where its block ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ConnectionProgressHandler(IVehicleSystem scanningForVehicleSystem, List<IVCIChannel> channels)
        {
            _scanningForVehicleSystem = scanningForVehicleSystem;
            _channels = channels;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetScanningInfo(IVCIChannel scanningOnVCIChannel)
        {
            // Call this before reporting statuses for a channel, since the end-of-channel jump
            // uses this channel's index in _channels.
            _scanningOnVCIChannel = scanningOnVCIChannel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus status, ISystemConnectionResult successfulSystemConnectionResult = null)
        {
            double addedPercentage;
            // A status missing from the table resets progress to 0.
            if (StatusProgressTbl.TryGetValue(status, out addedPercentage))
            {
                if (addedPercentage == double.MaxValue)
                {
                    // Example: channels [A, B, C] while scanning B (index 1): FailedToConnect sets
                    // progress to 200 of 300, whatever was accumulated for B.
                    _overallConnectionVCIAndProtocolScanning = (_channels.IndexOf(_scanningOnVCIChannel) + 1) * 100;
                }
                else
                {
                    // Example: from 100 after the first channel, Initialized gives 105 and
                    // Scanning gives 135.
                    _overallConnectionVCIAndProtocolScanning += addedPercentage;
                }
            }
            else
            {
                _overallConnectionVCIAndProtocolScanning = 0;
            }

            if (status == ConnectionProgressStatus.Connected)
            {
                // Connected forces full progress even when a channel before the last one connects,
                // overriding the block end set above.
                _overallConnectionVCIAndProtocolScanning = _channels.Count * 100;
            }

            // An empty channel list gives a maximum of 0.
            ConnectionStatusEventArgs eventArgs = new ConnectionStatusEventArgs(status, _overallConnectionVCIAndProtocolScanning, _channels.Count * 100,
                                                                                     _scanningForVehicleSystem, _scanningOnVCIChannel, successfulSystemConnectionResult);
            // Handlers run synchronously on the calling thread.
            ConnectionStatusUpdateEvent.Invoke(this, eventArgs);
        }

    }
}
