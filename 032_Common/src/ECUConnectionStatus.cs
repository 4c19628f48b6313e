namespace Common
{
    /// <summary>
    /// Unknown is zero, so a new value reads as Unknown until it is set.
    /// </summary>
    public enum ECUConnectionStatus
    {
        Unknown,

        Connected,

        Disconnected,

        Suspended,

        Resumed,

        ConnectionLost,
        SuspendGateway, ResumeGateway, ConnectedNegotiatedSession = Connected,
        // A reconnect is under way; the connection is being made to the vehicle (ConnectionService).
        INPROGRESS = ResumeGateway + 1, ConnectingToVin,

        // Other names the parts use for these values.
        DISCONNECTED = Disconnected, GoodConnection = Connected, BadConnection = Disconnected,
        BroadcastMode = Suspended, ResumeSuccess = Resumed, ResumeFail = ConnectionLost,
        CONNECTED = Connected, CONNECTION_SUCCESS = Connected, CONNECTIONOPENED = Connected, CONNECTION_LOST = ConnectionLost,
        CONNECTIONCLOSED = Disconnected, Closed = Disconnected, PAUSED = Suspended,
        Open = Connected,
        ConnectEnd = Suspended, ConnectReady = Resumed, StartFail = ConnectionLost,
        // The CAN repeater gateway (CanRepeaterService) reports these.
        Aborted = ConnectingToVin + 1, Connecting,
        // The connected event, as GEN45SystemService and MSCMSystemService name it.
        ConnectedToBootMode = Connected,
        CONNECTIONALREADYOPEN = Connected, CONNECTIONALREADYCLOSED = Disconnected, Connected_Down = ConnectionLost, Communicating = Connected
    }
}
