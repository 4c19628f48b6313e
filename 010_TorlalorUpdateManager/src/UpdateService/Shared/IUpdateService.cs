namespace Torlalor.UpdateManager.UpdateServiceShared
{
    /// <summary>
    /// The update service as the service host drives it across its application domain.
    /// </summary>
    public interface IUpdateService
    {
        void OnStart(string[] args, IUpdateServiceCallback updateServiceCallbackProxy);

        void OnStop();

        void OnCustomCommand(int command);
    }

    /// <summary>
    /// The service host, as the hosted update service calls it back.
    /// </summary>
    public interface IUpdateServiceCallback
    {
        /// <summary>
        /// Asks the host to restart the update service and then hand it the command.
        /// </summary>
        void OnRestartRequired(int command);
    }
}
