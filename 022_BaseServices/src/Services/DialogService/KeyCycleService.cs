/*
 * Runs a key cycle or a key-on wait with the user while communications are paused. Each public
 * method suspends the comm service, and its gateway interface when one is open, then shows dialogs
 * with a countdown. It then resumes the gateway before the comm service and returns whether
 * resuming succeeded. The single shared instance takes its dialog service from the application
 * service locator when it is built. Initialize must supply the gateway registry before either
 * method runs, because both use it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services;
using BaseServices.Services.Connection;
using MetadataServices.Metadata;

namespace BaseServices.Services.DialogService
{
    public class KeyCycleService
    {
        private readonly IDialogService _dialogService;
        private CommsGatewayRegistry _commsGatewayRegistry;

        /// <summary>
        /// Calling .Value right away means the instance, and so the service locator lookup in the
        /// constructor, is created when the static field initializes, not on first access to
        /// Instance.
        /// </summary>
        private static KeyCycleService _instance = new Lazy<KeyCycleService>(() => new KeyCycleService()).Value;
        public static KeyCycleService Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }
        private KeyCycleService()
        {
            _dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
        }
        /// <summary>
        /// Must be called before ShowKeyCycle or ShowKeyOnUntilTimeout, otherwise
        /// _commsGatewayRegistry is null and GetCommsGatewayService throws.
        /// </summary>
        public void Initialize(CommsGatewayRegistry commsGatewayRegistry)
        {
            _commsGatewayRegistry = commsGatewayRegistry;
        }

        /// <summary>
        /// Returns false at once only for a null commService; otherwise the result is whether the
        /// gateway and comm service resumed.
        /// </summary>
        public async Task<bool> ShowKeyCycle(ICommService commService, uint defaultKeyCycleTime = 30, List<string> keyCycleParameterDIDs = null)
        {
            if (commService == null)
                return false;

            // The parameter reads run on a pool thread that blocks on .Result, and they finish
            // before the connection is suspended, while reads can still reach the controller.
            uint keyCycleTimer = await Task.Factory.StartNew(() => GetKeyCycleTime(commService, defaultKeyCycleTime, keyCycleParameterDIDs).Result);

            commService.SuspendConnection();

            var commsGatewayService = _commsGatewayRegistry.GetCommsGatewayService(commService.Controller);

            // Suspends the gateway only when the registry has a service for this controller and it
            // is open; null or closed skips this step.
            if (commsGatewayService?.IsOpen ?? false)
            {
                commsGatewayService.SuspendGatewayInterface();    
            }
            var dialogContext = new DialogContext(commService.MetadataService.TranslationMetadata.Get("WarningString_DSP_KeyCycle", TargetMetadataType.Translation) + System.Environment.NewLine + System.Environment.NewLine + commService.MetadataService.TranslationMetadata.Get("WarningString_DSP_KeyOffKeyOn5SecondsAndClickOk", TargetMetadataType.Translation), MessageType.Warning, ResultSelectionOptions.OK) { Title = commService.MetadataService.TranslationMetadata.Get("WarningString_Warning", TargetMetadataType.Translation) };
            // The countdown dialog below is built only after this warning dialog's ShowDialog call
            // returns.
            _dialogService.CreateDialog(dialogContext).ShowDialog();

            var keyCycleString = commService.MetadataService.TranslationMetadata.Get("WarningString_DSP_Performing5SecondKeyCycle", TargetMetadataType.Translation);
            IDialogContext keyCycleDialogContext = new KeyCycleDialogContext(
                keyCycleString,
                MessageType.Progress,
                ResultSelectionOptions.None, DialogResult.None) { Title = commService.MetadataService.TranslationMetadata.Get("WarningString_Warning", TargetMetadataType.Translation) };

            // The timer is started on the context before the dialog is shown, using the same
            // length argument that ShowKeyOnUntilTimeout passes as timeoutSeconds.
            var keyCycleDialog = _dialogService.CreateDialog(keyCycleDialogContext);

            (keyCycleDialogContext as KeyCycleDialogContext).StartKeyCycleTimer(keyCycleTimer,
                                                                                keyCycleString,
                                                                                commService.MetadataService.TranslationMetadata.Get("WarningString_MediumWaitTime", TargetMetadataType.Translation));
            keyCycleDialog.ShowDialog();
            dialogContext = new DialogContext(commService.MetadataService.TranslationMetadata.Get("WarningString_DSP_KeyCyclePerformedCompleteKeyOff", TargetMetadataType.Translation), MessageType.Warning, ResultSelectionOptions.OK) { Title = commService.MetadataService.TranslationMetadata.Get("WarningString_Warning", TargetMetadataType.Translation) };
            _dialogService.CreateDialog(dialogContext).ShowDialog();

            // This success result is the starting value, so with no open gateway only the comm
            // service resume decides what is returned.
            ICommsResult resumeConnectionResult = new CommsResult(true, uint.MaxValue);
            if (commsGatewayService?.IsOpen ?? false)
            {
                resumeConnectionResult = await Task.Factory.StartNew(() => commsGatewayService.ResumeGatewayInterface().Result);
            }

            // The comm service resumes only after the gateway has resumed; a failed gateway resume
            // leaves the connection suspended and returns false.
            if (resumeConnectionResult.IsSuccess)
            {
                resumeConnectionResult = await Task.Factory.StartNew(() => commService.ResumeConnection().Result);         
            }

            return resumeConnectionResult.IsSuccess;
        }

        /// <summary>
        /// Same suspend, countdown and resume flow as ShowKeyCycle, but with no warning dialogs and
        /// one countdown of timeoutSeconds.
        /// </summary>
        public async Task<bool> ShowKeyOnUntilTimeout(ICommService commService, string operationName, uint timeoutSeconds = 30)
        {
            if (commService == null)
                return false;

            // Suspend communications
            commService.SuspendConnection();
            var commsGatewayService = _commsGatewayRegistry.GetCommsGatewayService(commService.Controller);

            if (commsGatewayService?.IsOpen ?? false)
            {
                commsGatewayService.SuspendGatewayInterface();
            }

            // Create and show Key On dialog - no warning, just the countdown timer
            var keyOnString = commService?.MetadataService?.TranslationMetadata?.Get("WarningString_DSP_KeyOnUntilTimeout", TargetMetadataType.Translation) 
                                ?? "Performing {0}. Please turn key on until the countdown finishes";
            // operationName fills the {0} placeholder, for example "Flash" in the fallback text;
            // if the translated text has no placeholder, the name is dropped.
            keyOnString = string.Format(keyOnString, operationName);

            var waitString = commService.MetadataService.TranslationMetadata.Get("WarningString_Warning", TargetMetadataType.Translation);
            var waitTimeString = commService.MetadataService.TranslationMetadata.Get("WarningString_MediumWaitTime", TargetMetadataType.Translation);

            IDialogContext keyOnDialogContext = new KeyCycleDialogContext(
                keyOnString,
                MessageType.Progress,
                ResultSelectionOptions.None, DialogResult.None) { Title = waitString };

            var keyOnDialog = _dialogService.CreateDialog(keyOnDialogContext);
            (keyOnDialogContext as KeyCycleDialogContext).StartKeyCycleTimer(timeoutSeconds, keyOnString, waitTimeString);
            keyOnDialog.ShowDialog();

            // Resume communications
            ICommsResult resumeConnectionResult = new CommsResult(true, uint.MaxValue);
            // Same resume order as in ShowKeyCycle: gateway first, then the comm service only if
            // that succeeded.
            if (commsGatewayService?.IsOpen ?? false)
            {
                resumeConnectionResult = await Task.Factory.StartNew(() => commsGatewayService.ResumeGatewayInterface().Result);
            }

            if (resumeConnectionResult.IsSuccess)
            {
                resumeConnectionResult = await Task.Factory.StartNew(() => commService.ResumeConnection().Result);         
            }

            return resumeConnectionResult.IsSuccess;
        }

        /// <summary>
        /// Tries each DID in list order and returns the first read that has a value, truncated to
        /// uint, so 12.7 gives 12. A null service, a null or empty list, or no readable parameter
        /// returns defaultKeyCycleTime.
        /// </summary>
        private async Task<uint> GetKeyCycleTime(ICommService commService, uint defaultKeyCycleTime = 30, List<string> keyCycleParameterDIDs = null)
        {
            if (commService == null || keyCycleParameterDIDs == null)
                return defaultKeyCycleTime;

            // Check KeyCycle parameters
            foreach (var parameterDID in keyCycleParameterDIDs)
            {
                var parameter = await Task.Factory.StartNew(() => commService.Read(parameterDID, false));
                // A null parameter or a null Value moves on to the next DID instead of ending the
                // search.
                if (parameter != null && parameter.Value != null)
                    return (uint)parameter.ValueAs<double>();
            }

            return defaultKeyCycleTime;
        }
    }
}
