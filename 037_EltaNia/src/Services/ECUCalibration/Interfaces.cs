/*
 * Declares numeric error codes for the ECU calibration feature: one code for a prohibited flashing
 * path and a set of compatibility-check results. Several of those results go by more than one
 * name.
 */
using BaseServices.Services.ECUCalibration.Models;

namespace EltaNia.Services.ECUCalibration
{
  /// <summary>
  /// Indicates the status of ECUCalibration Feature at use.
  /// </summary>
  public enum ZenvivanEcuCalibrationErrorCodes
  {    
    /// <summary>
    /// Reprogramming of ECU by using PEAK Adapter is prohibited.
    /// 0x0201_1215
    /// </summary>
    PEAK_ADAPTER_FLASHING_PROHIBITED_ERROR = 0x0201_1215
  }

  /// <summary>
  /// SUCCESS is 0, the enum default, so an unset result reads as success; each failure has an
  /// explicit 0x0201_11xx value written with digit separators.
  /// </summary>
  public enum CalibrationCompatibilityCheckErrorCodes
  {
    SUCCESS = 0,
    INCOMPATIBLE_CALIBRATION_ERROR = 0x0201_110E,
    HARDWARE_PN_COMPATIBILITY_FAILED = 0x0201_1103,
    UNABLE_TO_READ_HARDWARE_PN_FROM_CONTROLLER = 0x0201_1109,
    UNABLE_TO_READ_HARDWARE_PN_FROM_SPEED = 0x0201_110B,
    UNABLE_TO_READ_SOFTWARE_PN_FROM_CONTROLLER = 0x0201_110C,
    UNABLE_TO_READ_SOFTWARE_PN_FROM_SPEED = 0x0201_110D,
    SOFTWARE_PN_COMPATIBILITY_FAILED = 0x0201_110A,
    SOFTWARE_UserActionRequiredOnCompatibilityCheck = 0x0201_110F,
    /// <summary>
    /// The mixed-case names reuse the codes above; for example,
    /// HardwarePartNumberMissingSecurityFailure equals INCOMPATIBLE_CALIBRATION_ERROR
    /// (0x0201_110E), so a check against either name matches both.
    /// </summary>
    HardwarePartNumberMissingSecurityFailure = INCOMPATIBLE_CALIBRATION_ERROR, SoftwarePartNumberMissingSecurityFailure = SOFTWARE_PN_COMPATIBILITY_FAILED,
    PartNumberMissingSecurityFailure = HARDWARE_PN_COMPATIBILITY_FAILED, CalibrationFailedPartNumberNotRetrieved = UNABLE_TO_READ_HARDWARE_PN_FROM_CONTROLLER,
    HardwarePartNumberNotFoundInDecisionMap = UNABLE_TO_READ_HARDWARE_PN_FROM_SPEED, SoftwarePartNumberNotRetreived = UNABLE_TO_READ_SOFTWARE_PN_FROM_CONTROLLER,
    SoftwarePartNumberNotFound = UNABLE_TO_READ_SOFTWARE_PN_FROM_SPEED, RomBootInstallationAllowed = SOFTWARE_UserActionRequiredOnCompatibilityCheck,
  }
}
