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

        // Other names the parts use for these values.
        DISCONNECTED = Disconnected, GoodConnection = Connected, BadConnection = Disconnected,
        BroadcastMode = Suspended, ResumeSuccess = Resumed, ResumeFail = ConnectionLost,
        CONNECTED = Connected, CONNECTION_SUCCESS = Connected, CONNECTIONOPENED = Connected, CONNECTION_LOST = ConnectionLost,
        CONNECTIONCLOSED = Disconnected, Closed = Disconnected, PAUSED = Suspended
    }
}
