namespace BaseServices.Services.BackgroundServices
{
    /// <summary>
    /// Settings handed to a background service; each service defines its own context.
    /// </summary>
    public interface IBackgroundServiceContext
    {
    }
}
