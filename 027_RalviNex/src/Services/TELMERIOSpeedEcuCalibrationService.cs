/*
 * Asks the user to confirm the speed ECU calibration SCM code before flashing, returning true only
 * when a dialog is closed with OK. ShowFlashConfirmationDialog picks the dialog from the
 * controller's boot state and, outside boot state, from whether the SCM code read from the
 * controller matches the one in the validation parameters. ShowInstallConfirmationDialog builds
 * the confirmation dialog used in both the matching and boot-state cases. Dialog text comes from
 * translation metadata, and dialogs are obtained through the application service locator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;

namespace RalviNex.Services
{
    public class TELMERIOSpeedEcuCalibrationService : ZenvivanSpeedEcuCalibrationService
    {
        /// <summary>
        /// Second dot-separated part of the name Utility.GetClassName returns, used as the class
        /// label in log messages.
        /// </summary>
        private readonly string _className = Utility.GetClassName().Split('.')[1];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TELMERIOSpeedEcuCalibrationService(string workingDir, IDataService dataService, IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, dataService, metadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ShowFlashConfirmationDialog(IReadOnlyDictionary<string, string> validationParameters)
        {
            string methodName = Utility.GetMethodName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var inputs = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "validationParameters",
                        Value = validationParameters,
                        Type = "System.Collections.Generic.IReadOnlyDictionary`2[System.String,System.String]"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering Method", _className, methodName, inputs), LogLevel.DEBUG);
            }

            // Stays false unless a dialog returns OK, so a null dictionary, a missing
            // CalibrationScmCode entry or an exception before a dialog answers all yield false.
            var isInstalled = false;
            try
            {
                // Set when the controller's SCM code cannot be read or differs from the requested
                // one; it switches to the please-install dialog instead of the confirmation
                // dialog.
                var areParametersRead = false;
                // In boot state the controller's SCM code is not read at all; the requested code
                // goes straight to the confirmation dialog in the else-if branch.
                var isController = _dataService.IsControllerInBootState();
                // Filled by TryGetValue in whichever branch condition reaches it, and passed as
                // the format argument to the dialog text.
                string installScm = string.Empty;

                // if not bootloader, use the the installed flash scm and compare with the scm id used to flash the controller
                if (!isController && validationParameters != null && validationParameters.TryGetValue(TELMERIOMetaConstants.CalibrationScmCode, out installScm))
                {
                    var flashScm = _dataService.Read(TELMERIOMetaConstants.FlashParamScmFileId, ReadWriteFlags.NoCache, true);
                    // A null result, a status other than Ok or an empty display value all count as
                    // unreadable and lead to the please-install dialog.
                    if (flashScm != null && flashScm.ReadStatus.Status == Status.Ok && !string.IsNullOrEmpty(flashScm.DisplayValue))
                    {
                        var d = flashScm.DisplayValue;
                        var DTA = TELMERIOMetaConstants.DTAFormat;
                        // Both strings are reduced to the DTAValue group of the DTAFormat pattern,
                        // matched case-insensitively; a string that does not match yields an empty
                        // code, so if neither matches the two codes compare equal and the
                        // confirmation dialog is shown.
                        var FlashScmCode = Regex.Match(d, DTA, RegexOptions.IgnoreCase);
                        var FlashcalibrationScmCode = FlashScmCode.Success ? FlashScmCode.Groups[TELMERIOMetaConstants.DTAValue].Value : string.Empty;
                        var scmInstalleCode = Regex.Match(installScm, DTA, RegexOptions.IgnoreCase);
                        var InstallCalibrationScmCode = scmInstalleCode.Success ? scmInstalleCode.Groups[TELMERIOMetaConstants.DTAValue].Value : string.Empty;
                        // A mismatch between the extracted codes asks the user to install the ECU
                        // for the requested code rather than confirming it.
                        if (InstallCalibrationScmCode != FlashcalibrationScmCode)
                        {
                            areParametersRead = true;
                        }
                        else
                        {
                            isInstalled = ShowInstallConfirmationDialog(installScm);
                        }
                    }
                    else
                    {
                        areParametersRead = true;
                    }
                }

                // if controller in bootloader, show dialog with the scm id used to flash
                else if (isController && validationParameters != null && validationParameters.TryGetValue(TELMERIOMetaConstants.CalibrationScmCode, out installScm))
                {
                    isInstalled = ShowInstallConfirmationDialog(installScm);
                }

                if (areParametersRead)
                {
                    var errorMessage = string.Empty;
                    // installScm, the requested code rather than the value read from the
                    // controller, is the format argument for the translated message.
                    errorMessage = string.Format(_metadataService.TranslationMetadata.Get("PLEASE_INSTALL_SPEED_ECU", TargetMetadataType.General), installScm);
                    var context = new DialogContext(errorMessage, MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Cancel);
                    context.Title = _metadataService.TranslationMetadata.Get("SPEED_ECU_INSTALLATION_REQUIRED", TargetMetadataType.General);
                    context.Message = errorMessage;
                    // isInstalled becomes true only when ShowDialog returns DialogResult.OK; any
                    // other result leaves it false.
                    isInstalled = ApplicationContext.ServiceLocator.GetInstance<IDialogService>().CreateDialog(context).ShowDialog() == DialogResult.OK;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the read, the regex matching or the dialogs are logged together
                // with the current result and then swallowed, so the caller only sees the returned
                // flag.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _className, methodName, returnValue: new ReturnValue() { Type = "System.Boolean", Value = isInstalled }, exception: e), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting Method", _className, methodName, returnValue: new ReturnValue() { Type = "System.Boolean", Value = isInstalled }), LogLevel.DEBUG);

            return isInstalled;
        }

        /// <summary>
        /// Shows the confirmation dialog for scmCode and returns true only when ShowDialog returns
        /// DialogResult.OK; it reads no controller state itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ShowInstallConfirmationDialog(string scmCode)
        {
            string errorMessage = string.Empty;

            // scmCode is passed as the single format argument for the translated
            // CONFIRM_SPEED_ECU_INSTALLATION text.
            errorMessage = string.Format(_metadataService.TranslationMetadata.Get("CONFIRM_SPEED_ECU_INSTALLATION", TargetMetadataType.General), scmCode);
            var context = new DialogContext(errorMessage, MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Cancel);
            context.Title = _metadataService.TranslationMetadata.Get("CONFIRM_SPEED_ECU_INSTALLATION_TITLE", TargetMetadataType.General);
            context.Message = errorMessage;
            return ApplicationContext.ServiceLocator.GetInstance<IDialogService>().CreateDialog(context).ShowDialog() == DialogResult.OK;
        }
    }
}
