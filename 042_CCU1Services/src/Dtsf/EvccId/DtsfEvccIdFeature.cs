/*
 * Turns the controller's MCP base ECU part number into an editable EVCCID input with a part field
 * and a version field, and writes an edited value back to the controller. PopulateInput swaps the
 * base input for an EVCCIDInput built from a fresh read and stores it in _evccIdInput. The send
 * command created there uses CanExecute_SendToControllerCommand and
 * Execute_SendToControllerCommand, and both read that field, so they only have fields to act on
 * after PopulateInput has built the input. On send, the two field texts are joined into one value
 * by UpdateModifiedSCMParameterValues. The value is then written inside an extended diagnostic
 * session, and the fields' edit markers are cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CCU1Services.Services;
using CCU1Services.Services.DTSF;
using CCU1Services.Services.Features.DTSF;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace Dtsf.EvccId
{
    internal class DtsfEvccIdFeature : DTSFService
    {
        /// <summary>
        /// Type name used in every log message of this class; it is set near the end of the
        /// constructor.
        /// </summary>
        private string _className;

        private readonly IRelayCommand<object> _sendToControllerCommand;

        private DTSFGRidInput _gridInput;

        private List<EVCCIDParameter> _parameters;

        private EVCCIDInput _evccIdInput;

        /// <summary>
        /// NoInlining keeps MethodBase.GetCurrentMethod reporting this method, so the logged method
        /// and parameter names stay correct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DtsfEvccIdFeature(string featureName, IDataService dataService, IMetadataService metadataService)
            : base(featureName, dataService, metadataService)
        {
            _parameters = new List<EVCCIDParameter>();

            string methodName = MethodBase.GetCurrentMethod().Name;
            // The argument list is built only when verbose logging is on, so the reflection calls
            // cost nothing otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).Name,
                    Value = featureName,
                    Type = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).ParameterType.Name
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entry", _className, methodName, list), LogLevel.Verbose);
            }

            _className = MethodBase.GetCurrentMethod().DeclaringType.Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName), LogLevel.Verbose);
        }

        /// <summary>
        /// Returns the base feature unchanged; if the base throws, the exception is logged and null
        /// is returned instead of propagating.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DTSFFeature ReadInitialState()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entry", _className, methodName), LogLevel.Verbose);
            try
            {
                DTSFFeature dTSFFeature = base.ReadInitialState();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName, null, new ReturnValue
                {
                    Type = ((MethodInfo)MethodBase.GetCurrentMethod()).ReturnType.Name,
                    Value = dTSFFeature
                }), LogLevel.Verbose);
                return dTSFFeature;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception Occurred", _className, methodName, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName), LogLevel.Verbose);
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).Name,
                    Value = inputMetadata,
                    Type = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).ParameterType.Name
                });
                list.Add(new Argument
                {
                    Name = MethodBase.GetCurrentMethod().GetParameters().ElementAt(1).Name,
                    Value = sectionMetadata,
                    Type = MethodBase.GetCurrentMethod().GetParameters().ElementAt(1).ParameterType.Name
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entry", _className, methodName, list), LogLevel.Verbose);
            }
            // The base input is returned as is unless the part number can be read and the input is
            // of EVCCID type.
            DTSFInput dTSFInput = base.PopulateInput(inputMetadata, sectionMetadata);
            IParameter parameter = (_dataService as CCU1DataService).Read("MCPBaseECUPartNumber");
            if (parameter != null && dTSFInput.Type == DTSFInputType.EVCCID)
            {
                // Maps translation keys to translated labels for the input. The two keys
                // TXT_TT_PartNumber and TXT_MCMMCMVersion are also the names the handlers below
                // use to find the fields in Parameters.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary["TXT_TT_PartNumber"] = _metadataService.TranslationMetadata.Get("TXT_TT_PartNumber");
                dictionary["TXT_MCMMCMVersion"] = _metadataService.TranslationMetadata.Get("TXT_MCMMCMVersion");
                dictionary["TXT_TT_Part"] = _metadataService.TranslationMetadata.Get("TXT_TT_Part");
                // A length above 2 keeps Substring(2) non-empty: "AB12345" is passed whole, as
                // "AB" and as "12345". A null value, or one of 2 characters or fewer, takes the
                // placeholder branch.
                if (parameter.DisplayValue != null && parameter.DisplayValue.Length > 2)
                {
                    _evccIdInput = new EVCCIDInput(parameter.DisplayValue, parameter.DisplayValue.Substring(0, 2), parameter.DisplayValue.Substring(2), new RelayCommandBase<object>(Execute_SendToControllerCommand, CanExecute_SendToControllerCommand), dTSFInput, dictionary, parameter);
                }
                else
                {
                    // Placeholder texts stand in for an unusable display value, but the read
                    // parameter is still passed so the input keeps its link to the controller
                    // value.
                    _evccIdInput = new EVCCIDInput("xxxxxxx", "HC", "Serie6", new RelayCommandBase<object>(Execute_SendToControllerCommand, CanExecute_SendToControllerCommand), dTSFInput, dictionary, parameter);
                }
                // Returning the EVCCIDInput in place of the base input hands the feature-specific
                // input, with its send command, to the caller.
                dTSFInput = _evccIdInput;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName, null, new ReturnValue
            {
                Type = ((MethodInfo)MethodBase.GetCurrentMethod()).ReturnType.Name,
                Value = dTSFInput
            }), LogLevel.Verbose);
            return dTSFInput;
        }

        /// <summary>
        /// Sending is enabled only when at least one field exists, no field has a tooltip text, and
        /// at least one field has a non-empty OriginalValue. For example, two fields, one edited
        /// and both without tooltips, give true. Any tooltip text gives false. Before PopulateInput
        /// has run, _evccIdInput is null and the result is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanExecute_SendToControllerCommand(object parameter)
        {
            ObservableCollection<EVCCIDParameter> parameters = _evccIdInput?.Parameters;
            if (parameters == null || parameters.Count == 0)
            {
                return false;
            }
            bool allValid = parameters.All((EVCCIDParameter x) => string.IsNullOrEmpty(x.ToolTip));
            bool anyModified = parameters.Any((EVCCIDParameter x) => !string.IsNullOrEmpty(x.OriginalValue));
            return allValid && anyModified;
        }

        /// <summary>
        /// Runs in this order: confirm, show progress, compose the value, enter the session, write,
        /// then report and reset the fields. Any exception along the way is logged and swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Execute_SendToControllerCommand(object obj)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).Name,
                    Value = obj,
                    Type = MethodBase.GetCurrentMethod().GetParameters().ElementAt(0).ParameterType.Name
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entry", _className, methodName, list), LogLevel.Verbose);
            }
            try
            {
                // The dialog service is resolved on each send from the application's service
                // locator.
                IDialogService instance = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                DialogContext context = new DialogContext(_metadataService.TranslationMetadata.Get("TXT_SendToControllerConfirmMsg"), MessageType.Question, ResultSelectionOptions.YesNo, DialogResult.Yes);
                context.Title = _metadataService.TranslationMetadata.Get("TXT_TT_SendConfiguration");
                IDialog dialog = instance.CreateDialog(context);
                // Only a Yes answer continues; No, or any other result, leaves the controller and
                // the fields untouched.
                if (dialog.ShowDialog() == DialogResult.Yes)
                {
                    context = new DialogContext(_metadataService.TranslationMetadata.Get("TXT_SendToControllerProgressMsg"), MessageType.Information);
                    context.Title = _metadataService.TranslationMetadata.Get("TXT_TT_AcceleraIXRAREX");
                    dialog = instance.CreateDialog(context);
                    // Show, not ShowDialog, so the progress window stays up while the compose,
                    // session and write steps below run.
                    dialog.Show();
                    // The composed value is computed before the session starts. If composing fails
                    // it comes back as null, and that null is what gets sent.
                    string inputValue = UpdateModifiedSCMParameterValues();
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    // The dictionary key is the same parameter id that PopulateInput reads, so the
                    // write targets that value.
                    dictionary.Add("MCPBaseECUPartNumber", inputValue);
                    // The write is attempted only after the controller enters the extended
                    // diagnostic session. If entering the session fails, nothing is written, no
                    // result message is shown and the progress dialog is closed.
                    if ((_dataService as CCU1DataService).GotoExtendedDiagnosticSession())
                    {
                        List<string> writtenParameters = (_dataService as CCU1DataService).Write(dictionary);
                        // The progress dialog is closed before either result dialog opens.
                        dialog.Close();
                        // Write returns the ids that failed to write, so an empty list means the value was written.
                        if (writtenParameters != null && writtenParameters.Count == 0)
                        {
                            // The controller now holds the value sent, so neither field counts as edited any more
                            // and the send command is disabled until the user edits again (as after a refusal).
                            _evccIdInput.EVCCIDText = inputValue;
                            foreach (EVCCIDParameter field in _evccIdInput.Parameters) field.OriginalValue = null;
                            context = new DialogContext(_metadataService.TranslationMetadata.Get("TXT_SendToControllerCompleteMsg"), MessageType.Information, ResultSelectionOptions.OK, DialogResult.OK);
                            dialog = instance.CreateDialog(context);
                            dialog.ShowDialog();
                        }
                        else
                        {
                            // Unlike the success dialog, the error dialog is given an explicit
                            // title.
                            context = new DialogContext(_metadataService.TranslationMetadata.Get("TXT_SendToControllerErrorMsg"), MessageType.Information, ResultSelectionOptions.OK, DialogResult.OK);
                            context.Title = _metadataService.TranslationMetadata.Get("TXT_TT_AcceleraIXRAREX");
                            dialog = instance.CreateDialog(context);
                            dialog.ShowDialog();
                            // The current controller value is read back and rebound to both
                            // fields, which drops the typed text. Clearing OriginalValue
                            // afterwards disables the send command until the next edit.
                            IParameter parameter = (_dataService as CCU1DataService).Read("MCPBaseECUPartNumber");
                            // If a field with this name is absent, FirstOrDefault yields null and
                            // the assignment throws; the catch below logs it.
                            _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter o) => o.Name == "TXT_TT_PartNumber").ValueParameter = parameter;
                            _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter o) => o.Name == "TXT_MCMMCMVersion").ValueParameter = parameter;
                            _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter o) => o.Name == "TXT_TT_PartNumber").OriginalValue = null;
                            _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter o) => o.Name == "TXT_MCMMCMVersion").OriginalValue = null;
                            // The combined text shows the value read back, which the controller
                            // still holds (not the refused one typed in the fields).
                            _evccIdInput.EVCCIDText = parameter?.DisplayValue;
                        }
                    }
                    else
                    {
                        dialog.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception Occurred", _className, methodName, null, null, ex), LogLevel.Error);
            }
        }

        /// <summary>
        /// Builds the value to write from the two field texts. A field whose Text is null keeps its
        /// share of the controller's current value, read afresh in this method. With the controller
        /// at "AB12345": part "CD" plus version "999" gives "CD999", part "CD" alone gives
        /// "CD12345", version "999" alone gives "AB999", and neither gives "AB12345".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UpdateModifiedSCMParameterValues()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entry", _className, methodName), LogLevel.Verbose);
            try
            {
                // A missing field makes this line throw. The catch then logs it and the method
                // returns null.
                string partText = _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter x) => x.Name == "TXT_TT_PartNumber").Text;
                string versionText = _evccIdInput.Parameters.FirstOrDefault((EVCCIDParameter x) => x.Name == "TXT_MCMMCMVersion").Text;
                // Stays empty when the controller value cannot be read, whatever the fields
                // contain.
                string result = string.Empty;
                IParameter parameter = (_dataService as CCU1DataService).Read("MCPBaseECUPartNumber");
                if (parameter != null)
                {
                    string displayValue = parameter.DisplayValue;
                    result = displayValue;
                    if (partText != null && versionText != null)
                    {
                        result = partText + versionText;
                    }
                    else if (partText != null)
                    {
                        // Substring(2) throws if the controller value has fewer than 2 characters;
                        // that case ends in the catch and a null result.
                        result = partText + displayValue.Substring(2);
                    }
                    else if (versionText != null)
                    {
                        // The first two characters of the controller value are kept as the part
                        // and only the version is replaced.
                        result = displayValue.Substring(0, 2) + versionText;
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName, null, new ReturnValue
                {
                    Type = ((MethodInfo)MethodBase.GetCurrentMethod()).ReturnType.Name,
                    Value = result
                }), LogLevel.Verbose);
                return result;
            }
            catch (Exception ex)
            {
                // On any exception the method logs it and falls through to return null, not an
                // empty string.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception Occurred", _className, methodName, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", _className, methodName), LogLevel.Verbose);
            return null;
        }
    }
}
