/*
 * Holds a calibration update check result, adding a revision calibration type to what the base
 * class stores.
 */
using BaseServices.Services.ECUCalibration.Models;

namespace EltaNia.Services
{
    public class ZenvivanCalibrationUpdateCheckResultDataOM : CalibrationUpdateCheckResultDataOM
    {
        public RevisonCalType RevisonCalType { get; private set; }

        public string AvailableSoftwarePartNumber { get; private set; }

        /// <summary>
        /// The base constructor takes the revision code before the source, the reverse of this
        /// parameter order; an omitted revision type stays None.
        /// </summary>
        public ZenvivanCalibrationUpdateCheckResultDataOM(
            bool isRevisionAvailable,
            CalibrationSource source = default(CalibrationSource),
            string availableRevisionCode = "",
            RevisonCalType revisonCalType = RevisonCalType.None,
            ECUCalibrationError error = null) : base(isRevisionAvailable, availableRevisionCode, source, error)
        {
            RevisonCalType = revisonCalType;
        }
    }
}
