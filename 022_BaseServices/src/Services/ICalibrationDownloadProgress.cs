/*
 * Reports download progress as a total size and the amount downloaded so far, both as doubles.
 */
namespace BaseServices.Services
{
    public interface ICalibrationDownloadProgress
    {
        double TotalDownloadDataSize { get; }
        double DownloadedSoFar { get; }
    }
}
