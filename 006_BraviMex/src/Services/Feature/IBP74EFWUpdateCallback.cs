/*
 * Takes status text from a firmware update while it is in progress.
 */
namespace BraviMex.Services.Feature
{
    public interface IBP74EFWUpdateCallback
    {
        void UpdateStatus(string status);
    }
}
