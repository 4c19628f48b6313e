/*
 * Collects four certificate file paths for injection: a root, two sub CA certificates and a
 * vehicle leaf certificate. Each browse command opens a modal file picker through IDialogService.
 * The picker is configured from the CCUFileDialogContext given to the constructor. On OK, the
 * chosen path is written both into that context and into the matching bound property. The OK
 * button is enabled only when the leaf path is set and the other three files exist on disk. The OK
 * and Cancel handlers record the outcome in the context's Result after the base handler has run.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class CertificateDialogContextViewModel : DialogContextViewModel
    {
        /// <summary>
        /// Stays null if the service locator has no IDialogService registered. Every browse method
        /// calls it directly, so a registered service is a precondition for browsing.
        /// </summary>
        private IDialogService _dialogService = null;
        /// <summary>
        /// Serves as both the source of the picker settings (filter, directory, checks, dialog
        /// type) and the destination for the chosen paths and the final Result.
        /// </summary>
        private VCCUServices.CCUFileDialogContext cCUFileDialogContext;
        /// <summary>
        /// These four backing fields feed the bindable path properties. They change only when a
        /// browse picker returns OK, which keeps each one equal to its counterpart in the context.
        /// </summary>
        private string v2GRootCertificatePath;
        private string vehicleSubCertificateCA1Path;
        private string vehicleSubCertificateCA2Path;
        private string vehicleCertificatePath;

        /// <summary>
        /// Created once in the constructor; the private setters keep the bindings pointing at the
        /// same command objects.
        /// </summary>
        public ICommand BrowseV2GRootCertificateCommand { get; private set; }
        public ICommand BrowseVehicleSubCertificateCA1Command { get; private set; }
        public ICommand BrowseVehicleSubCertificateCA2Command { get; private set; }
        public ICommand BrowseVehicleCertificateCommand { get; private set; }
      
        /// <summary>
        /// Get and Set the V2GRootCertificatePath
        /// </summary>
        public string V2GRootCertificatePath
        {
            get { return v2GRootCertificatePath; }
            // Assigning this property updates only the backing field. The context's V2G_20_Root,
            // which OnCanExecute_OKCommand checks, changes only in
            // BrowseV2GRootCertificateCommand_Execute.
            set { SetPropertyValue(ref v2GRootCertificatePath, value); }
        }

        /// <summary>
        /// Get and Set the VehicleSubCertificateCA1Path
        /// </summary>
        public string VehicleSubCertificateCA1Path
        {
            get { return vehicleSubCertificateCA1Path; }
            // As with the root path, setting this does not touch the context's V2G_20_Sub1, which
            // is what the OK check reads.
            set { SetPropertyValue(ref vehicleSubCertificateCA1Path, value); }
        }

        /// <summary>
        /// Get and Set the VehicleSubCertificateCA2Path
        /// </summary>
        public string VehicleSubCertificateCA2Path
        {
            get { return vehicleSubCertificateCA2Path; }
            // Setting this does not touch the context's V2G_20_Sub2, which is what the OK check
            // reads.
            set { SetPropertyValue(ref vehicleSubCertificateCA2Path, value); }
        }

        /// <summary>
        /// Get and Set the VehicleCertificatePath
        /// </summary>
        public string VehicleCertificatePath
        {
            get { return vehicleCertificatePath; }
            // The OK check reads the context's ZenvivanTest, not this property, so assigning here
            // alone does not enable OK.
            set { SetPropertyValue(ref vehicleCertificatePath, value); }
        }

        /// <summary>
        /// Supplies the class label in every log message this class writes.
        /// </summary>
        private string _className = "CertificateDialogContextViewModel";
       
        /// <summary>
        /// This is the constructor for the CertificateDialogContextViewModel type.
        /// </summary>
        /// <remarks>Sets the passed in object to the one wrapped in this view model 
        /// type passed in from the Loading System Data command.</remarks>
        /// <param name="cCUFileDialogContext">Information about the Certificates including the location</param>
        public CertificateDialogContextViewModel(VCCUServices.CCUFileDialogContext cCUFileDialogContext)
            : base(String.Empty, MessageType.NONE, ResultSelectionOptions.OKCancel, DialogResult.Cancel)
        {
            #region Debug
            // log entry into function
            string procName = "CertificateDialogContextViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName));

            // These literals are fallbacks that stay in place if a resource lookup below throws.
            string okButtonTag = "INJECT CERTIFICATES";
            string cancelButtonTag = "CANCEL";
            string dialogTag = "Inject Certificates to CCU";

            #endregion

            HasWindowChrome = false;

            try
            {
                // A missing resource key gives null, and calling ToString on it throws, which the
                // catch logs. The lookups run in order, so a failure on the second key keeps the
                // first localized text and leaves the second and third as fallbacks.
                okButtonTag= Application.Current.Resources["INJECT_CERTIFICATES"].ToString();
                cancelButtonTag = Application.Current.Resources["CANCEL"].ToString();
                dialogTag = Application.Current.Resources["READANDWRITEUSAGEANDCONTACTORHISTOGRAMS"].ToString();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR_LOG, "Exception occurred ", _className, procName, null, null, ex), LogLevel.ERROR_LOG);
            }

            // Runs whether or not the lookups succeeded, so the buttons always get either
            // localized or fallback text.
            OverrideButtonDisplayText(DialogResult.OK, okButtonTag);
            OverrideButtonDisplayText(DialogResult.Cancel, cancelButtonTag.ToString());

            DialogTitle = dialogTag;
            // Must be stored before any command can run, because every browse method and both
            // OK/Cancel handlers dereference it.
            this.cCUFileDialogContext = cCUFileDialogContext;
            ViewModelType = "CertificateDialogContextViewModel";

            // Each command is wired to one browse method, and each method fills exactly one
            // certificate slot.
            BrowseV2GRootCertificateCommand = new RelayCommand(BrowseV2GRootCertificateCommand_Execute);
            BrowseVehicleSubCertificateCA1Command = new RelayCommand(BrowseVehicleSubCertificateCA1Command_Execute);
            BrowseVehicleSubCertificateCA2Command = new RelayCommand(BrowseVehicleSubCertificateCA2Command_Execute);
            BrowseVehicleCertificateCommand = new RelayCommand(BrowseVehicleCertificateCommand_Execute);
 
            // If this returns false, _dialogService stays null.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogObject))
            {
                _dialogService = dialogObject;
            }

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion
        } // CertificateDialogContextViewModel

        /// <summary>
        /// Perform the BrowseVehicleCertificateCommand_Execute method. 
        /// </summary>        
        private void BrowseVehicleCertificateCommand_Execute(object obj)
        {
            #region Debug
            // log entry into function
            string procName = "BrowseVehicleCertificateCommand_Execute";
            // The argument list is built only when debug logging is enabled; the exit message
            // below is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="obj", Value=obj, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // The picker settings are copied from the context on every click, so a change to the
            // context between clicks takes effect. Only the title Message differs between the four
            // browse methods. This resource lookup is outside any try block, so the key must
            // exist.
            FileDialogContext dialogContext = new FileDialogContext
            {
                CheckFileExists = cCUFileDialogContext.CheckFileExists,
                FileDialogType = cCUFileDialogContext.FileDialogType,
                FileMode = cCUFileDialogContext.FileMode,
                Filter = cCUFileDialogContext.Filter,
                CheckPathExists = cCUFileDialogContext.CheckPathExists,
                InitialDirectory = cCUFileDialogContext.InitialDirectory,
                Message = Application.Current.Resources["SELTHELEAFTESTCERT"].ToString()
            };
            // Blocks until the picker closes. The chosen path is then read from this same
            // dialogContext object, so the dialog has to write FileName back into the context it
            // was given.
            DialogResult result = _dialogService.CreateDialog(dialogContext).ShowDialog();
            
            // On Cancel or any other non-OK result, neither the context nor the property changes.
            // For example, picking a file, reopening the picker and cancelling keeps the earlier
            // path.
            if (DialogResult.OK == result)
            {
                // The leaf certificate is stored as ZenvivanTest, the field OnCanExecute_OKCommand
                // checks for null.
                cCUFileDialogContext.ZenvivanTest = dialogContext.FileName;
                // The property is read back from the context field so that the displayed path and
                // the checked path are always the same string.
                VehicleCertificatePath = cCUFileDialogContext.ZenvivanTest;
            }

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion
        }//BrowseVehicleCertificateCommand_Execute

        /// <summary>
        /// Perform the BrowseVehicleSubCertificateCA2Command_Execute method. 
        /// </summary>        
        private void BrowseVehicleSubCertificateCA2Command_Execute(object obj)
        {
            #region Debug
            // log entry into function
            string procName = "BrowseVehicleSubCertificateCA2Command_Execute";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="obj", Value=obj, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // Same settings as the other browse methods; only the title resource key differs.
            FileDialogContext dialogContext = new FileDialogContext
            {
                CheckFileExists = cCUFileDialogContext.CheckFileExists,
                FileDialogType = cCUFileDialogContext.FileDialogType,
                FileMode = cCUFileDialogContext.FileMode,
                Filter = cCUFileDialogContext.Filter,
                CheckPathExists = cCUFileDialogContext.CheckPathExists,
                InitialDirectory = cCUFileDialogContext.InitialDirectory,
                Message = Application.Current.Resources["SELTHESUB2CERT"].ToString()
            };
            DialogResult result = _dialogService.CreateDialog(dialogContext).ShowDialog();

            // A non-OK result leaves any earlier Sub2 choice in place.
            if (DialogResult.OK == result)
            {
                cCUFileDialogContext.V2G_20_Sub2 = dialogContext.FileName;
                // V2G_20_Sub2 is the field the OK check tests with File.Exists.
                VehicleSubCertificateCA2Path = cCUFileDialogContext.V2G_20_Sub2;
            }

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion
        }//BrowseVehicleSubCertificateCA2Command_Execute

        /// <summary>
        /// Perform the BrowseVehicleSubCertificateCA1Command_Execute method. 
        /// </summary>        
        private void BrowseVehicleSubCertificateCA1Command_Execute(object obj)
        {
            #region Debug
            // log entry into function
            string procName = "BrowseVehicleSubCertificateCA1Command_Execute";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="obj", Value=obj, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // Same settings as the other browse methods; only the title resource key differs.
            FileDialogContext dialogContext = new FileDialogContext
            {
                CheckFileExists = cCUFileDialogContext.CheckFileExists,
                FileDialogType = cCUFileDialogContext.FileDialogType,
                FileMode = cCUFileDialogContext.FileMode,
                Filter = cCUFileDialogContext.Filter,
                CheckPathExists = cCUFileDialogContext.CheckPathExists,
                InitialDirectory = cCUFileDialogContext.InitialDirectory,
                Message = Application.Current.Resources["SELTHESUB1CERT"].ToString()
            };
            DialogResult result = _dialogService.CreateDialog(dialogContext).ShowDialog();

            // A non-OK result leaves any earlier Sub1 choice in place.
            if (DialogResult.OK == result)
            {
                cCUFileDialogContext.V2G_20_Sub1 = dialogContext.FileName;
                // V2G_20_Sub1 is the field the OK check tests with File.Exists.
                VehicleSubCertificateCA1Path = cCUFileDialogContext.V2G_20_Sub1;
            }

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion
        }//BrowseVehicleSubCertificateCA1Command_Execute

        /// <summary>
        /// Perform the BrowseV2GRootCertificateCommand_Execute method. 
        /// </summary>        
        private void BrowseV2GRootCertificateCommand_Execute(object obj)
        {
            #region Debug
            // log entry into function
            string procName = "BrowseV2GRootCertificateCommand_Execute";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="obj", Value=obj, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // Same settings as the other browse methods; only the title resource key differs.
            FileDialogContext dialogContext = new FileDialogContext
            {
                CheckFileExists = cCUFileDialogContext.CheckFileExists,
                FileDialogType = cCUFileDialogContext.FileDialogType,
                FileMode = cCUFileDialogContext.FileMode,
                Filter = cCUFileDialogContext.Filter,
                CheckPathExists = cCUFileDialogContext.CheckPathExists,
                InitialDirectory = cCUFileDialogContext.InitialDirectory,
                Message = Application.Current.Resources["SELTHEV2GCERT"].ToString()
            };
            DialogResult result = _dialogService.CreateDialog(dialogContext).ShowDialog();

            // A non-OK result leaves any earlier root choice in place.
            if (DialogResult.OK == result)
            {
                cCUFileDialogContext.V2G_20_Root = dialogContext.FileName;
                // V2G_20_Root is the field the OK check tests with File.Exists.
                V2GRootCertificatePath = cCUFileDialogContext.V2G_20_Root;
            }

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion

        }//BrowseV2GRootCertificateCommand_Execute

        /// <summary>
        /// This function calls the base function to set the dialog result and hide and close
        /// the window and passes in the Context which contains the objects information.
        /// </summary>
        /// <param name="commandParameter">The command parameter.</param>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            #region Debug
            // log entry into function
            string procName = "OnExecute_OKCommand";
            // The argument list is built only when debug logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="commandParameter", Value=commandParameter, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // call the base function to set the result and close the window
            base.OnExecute_OKCommand(commandParameter);
            // The context's Result is set only here and in OnExecute_CancelCommand. The browse
            // methods never change it, so it reflects how the dialog was closed and not what
            // happened in the pickers.
            cCUFileDialogContext.Result = DialogResult.OK;

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion

        }//OnExecute_OKCommand


        /// <summary>
        /// Determines whether the OK Command can be executed.
        /// </summary>
        /// <param name="commandParameter">The command parameter</param>
        /// <returns>True if the vehicle certificate is selected and the root and sub certificate files exist, otherwise false.</returns>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            {
                // The leaf is only checked for null, while the other three must exist on disk.
                // File.Exists returns false for a null or missing path. For example, with the leaf
                // and root chosen, Sub1 existing and Sub2 never picked (null), the result is false
                // and OK stays disabled.
                return (cCUFileDialogContext.ZenvivanTest != null) 
                  && (System.IO.File.Exists(cCUFileDialogContext.V2G_20_Root)) 
                  && (System.IO.File.Exists(cCUFileDialogContext.V2G_20_Sub1)) 
                  && (System.IO.File.Exists(cCUFileDialogContext.V2G_20_Sub2));

            }
        }//OnCanExecute_OKCommand

        /// <summary>
        /// This function calls the base function to set the dialog result and hide and close
        /// the window and passes in the Context which contains the objects information.
        /// </summary>
        /// <param name="commandParameter">The command parameter.</param>
        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            #region Debug
            // log entry into function
            string procName = "OnExecute_CancelCommand";
            // The argument list is built only when debug logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="commandParameter", Value=commandParameter, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // call the base function to set the result and close the window
            base.OnExecute_CancelCommand(commandParameter);
            // Mirrors the OK handler, so the context's Result reads Cancel after this command.
            cCUFileDialogContext.Result = DialogResult.Cancel;

            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));
            #endregion

        }//OnExecute_CancelCommand

    } // CertificateDialogContextViewModel
} // EvsaNia.ViewModels
