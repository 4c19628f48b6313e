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

        ConnectionLost
    }
}
