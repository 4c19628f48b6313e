/*
 * Bundles a file ID and an ECUCalibrationError into one result object. Both are set only through
 * the constructor, whose default arguments let callers leave either out, and private setters keep
 * them unchanged afterwards.
 */
using BaseServices.Services.ECUCalibration.Models;

namespace EltaNia.Services
{
    internal class ZenvivanCalibrationDownloadCheckResultDataOM
    {
        private string m_FileID;
        private ECUCalibrationError m_Error;

        internal string FileID
        {
            get => m_FileID;
            private set => m_FileID = value;
        }

        internal ECUCalibrationError Error
        {
            get => m_Error;
            private set => m_Error = value;
        }

        internal ZenvivanCalibrationDownloadCheckResultDataOM(string fileID = "", ECUCalibrationError error = null)
        {
            FileID = fileID;
            Error = error;
        }
    }
}
