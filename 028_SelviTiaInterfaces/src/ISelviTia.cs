using System;
using System.Collections.Generic;
using System.Linq;
using EllaVex.Modules.Protocols.CAN;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Implementations are IDisposable, so callers should dispose them when they are done with the
    /// module.
    /// </summary>
    public interface ISelviTia:IDisposable
    {
        /// <summary>
        /// Used to receive messages from the library.  Examples:  Problems connecting, 
        /// major state change so that UI updates can be performed.
        /// </summary>
        event EventHandler<MessageEventArgs> UserMessage;

        #region SignalEventHandling
        /// <summary>
        /// Signal read and write calls need this first; the library has NotConnectedException and
        /// InvalidConnectionException for calls made beforehand.
        /// </summary>
        void Connect(int toolAddress, int ecuAddress, int accessLevel);

        /// <summary>
        /// This method returns a Dictionary of SignalInfo items.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, ISignalInfo> GetSignals();

        /// <summary>
        /// This method returns a single named SignalInfo.
        /// </summary>
        /// <param name="signalName"></param>
        /// <returns></returns>
        ISignalInfo GetSignalInfo(string signalName);

        /// <summary>
        /// Get the current value of a signal.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ISignalValue GetSignalValue(string name);

        /// <summary>
        /// Get a 1d or 2d array signal value from the module.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        ISignalValue GetArraySignalValue(string name, int row, int col);

        /// <summary>
        /// Set the value of a signal.
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        ISignalValue SetSignalValue(ISignalInfo signal, object newValue);

        /// <summary>
        /// Set the value of a 1d or 2d array signal.
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        ISignalValue SetArraySignalValue(ISignalInfo signal, int row, int col, object newValue);


        /// <summary>
        /// Ends the session started by Connect; ConnectionState should then read DISCONNECTED.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Starts as DISCONNECTED, moves to CONNECTING while Connect runs, then to CONNECTED.
        /// </summary>
        ConnectionState ConnectionState { get; }
        #endregion SignalEventHandling

        #region Reflash
        /// <summary>
        /// Used to receive status message about a reflash session.
        /// </summary>
        event EventHandler<ReflashEventArgs> ReflashMessage;

        /// <summary>
        /// Reflash the module in its current state.
        /// </summary>
        /// <param name="packageFileName"></param>
        void Reflash(string packageFileName);

        /// <summary>
        /// Reflash the module at its current state using the ToolAddress/ECUAddress
        /// provided.
        /// </summary>
        /// <param name="toolAddress"></param>
        /// <param name="ecuAddress"></param>
        /// <param name="packageFileName"></param>
        void Reflash(int toolAddress, int ecuAddress, string packageFileName);

        /// <summary>
        /// This method can be called to cancel an on going reflash session.
        /// </summary>
        void CancelReflash();
        #endregion Reflash

        #region Protocol
        /// <summary>
        /// Event sent by the protocol class when it wishes to send a message
        /// to the device.
        /// </summary>
        event EventHandler<ProtocolMessageEventArgs> NewProtocolMessage;

        /// <summary>
        /// Call this method when a new protocol message is received from the
        /// device.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="extended"></param>
        /// <param name="data"></param>
        /// <param name="messageLength"></param>
        void AcceptProtocolMessage(uint id, bool extended, byte[] data, byte messageLength);

        /// <summary>
        /// Call this method when a new CAN message is received from the
        /// device.
        /// </summary>
        /// <param name="message"></param>
        void AcceptProtocolMessage(CANMessage message);
        
        #endregion Protocol

        #region Reporting/Troubleshooting Methods

        /// <summary>
        /// Return the current operating mode of the module.
        /// </summary>
        ModuleOperatingMode ModuleOperatingMode { get; }

        /// <summary>
        /// Return the 26-byte unique identifier/name of the softboot software.
        /// </summary>
        string SwIdTxt { get; }

        /// <summary>
        /// Return the 26-byte unique identifier/name of the calibration software.
        /// </summary>
        string CalIdTxt { get; }

        /// <summary>
        /// Return the hardware major rev ID.
        /// </summary>
        uint HwMajRev { get; }

        /// <summary>
        /// Return the hardware minor rev ID.
        /// </summary>
        int HwMinRev { get; }

        /// <summary>
        /// Return the name of the package file in use.
        /// </summary>
        string PackageFileName { get; }
        #endregion Reporting/Troubleshooting Methods
    }
}
