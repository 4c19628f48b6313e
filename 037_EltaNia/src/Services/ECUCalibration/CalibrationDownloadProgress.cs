/*
 * Snapshot of calibration download progress, holding a total size and the amount downloaded so far
 * as doubles; the setters are private and only the constructor assigns them, so a snapshot does
 * not change after creation.
 */
using BaseServices.Services;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.ECUCalibration
{
    internal class CalibrationDownloadProgress : ICalibrationDownloadProgress
    {
        /// <summary>
        /// Stores both values as given, with no check that downloadedSoFar stays within
        /// totalDownloadDataSize or that either is non-negative.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CalibrationDownloadProgress(double totalDownloadDataSize, double downloadedSoFar)
        {
            TotalDownloadDataSize = totalDownloadDataSize;
            DownloadedSoFar = downloadedSoFar;
        }

        public double TotalDownloadDataSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public double DownloadedSoFar
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
