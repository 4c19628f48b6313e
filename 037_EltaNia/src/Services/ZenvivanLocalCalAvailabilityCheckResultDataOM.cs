/*
 * Holds the outcome of a local calibration availability check: a Result together with the path,
 * file revision and drive name where the calibration was found.
 */
using Common.Models;

namespace EltaNia.Services
{
    public class ZenvivanLocalCalAvailabilityCheckResultDataOM
    {
        private readonly Result result;
        private readonly string availableAtPath;
        private readonly string fileRevision;
        private readonly string driveName;

        /// <summary>
        /// All four values are fixed at construction and exposed read-only; none is validated, so
        /// null strings are stored as given.
        /// </summary>
        public ZenvivanLocalCalAvailabilityCheckResultDataOM(Result result, string availableAtPath, string fileRevision, string driveName)
        {
            this.result = result;
            this.availableAtPath = availableAtPath;
            this.fileRevision = fileRevision;
            this.driveName = driveName;
        }

        public Result Result => result;
        public string AvailableAtPath => availableAtPath;
        public string FileRevision => fileRevision;
        public string DriveName => driveName;
    }
}
