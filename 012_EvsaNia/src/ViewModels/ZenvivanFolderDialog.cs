/*
 * Shows a Windows Forms folder browser described by a FolderDialogContext and converts its outcome
 * to the application's DialogResult. ShowDialog creates a new FolderBrowserDialog on each call and
 * turns on the new-folder button for the two folder types. It preselects the initial directory
 * when that directory exists and runs the dialog through TryInvokeActiveDispatcher. Afterwards it
 * writes the selected path and the mapped result back into the same context. Only modal use is
 * supported.
 */
using Applications.Core;
using System;
using System.IO;
using System.Windows.Forms;
using DialogResult = Applications.Core.DialogResult;

namespace EvsaNia.ViewModels
{
    public class ZenvivanFolderDialog : ObservableObject, IDialog
    {
        /// <summary>
        /// May be null, in which case ShowDialog shows nothing and returns None.
        /// </summary>
        FolderDialogContext _folderDialogContext = null;
        /// <summary>
        /// Backing field for Result, whose setter also raises ResultSet.
        /// </summary>
        DialogResult _result;

        /// <summary>Provide access to the dialog results so any viewmodel can determine the results of the folder dialog.</summary>
        public DialogResult Result
        {
            get => _result;
            // The event is raised only when a context exists, because the event arguments need the
            // context's ResultOptions.
            private set
            {
                _result = value;
                if (_folderDialogContext != null)
                {
                    ResultSet?.Invoke(this, new DialogResultEventArgs(_folderDialogContext.ResultOptions, value));
                }
            }
        } // Result

        /// <summary>[CONTEXT] Associated Presenter Type. Used by the custom IDialogService calls to build the proper Presenter Type.</summary>
        public Type PresenterType
        {
            // Tells the dialog service which Windows Forms presenter this context stands for.
            get => typeof(FolderBrowserDialog);
        } // PresenterType

        /// <summary>
        /// Starts with an empty delegate, so raising it never finds it null.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> ResultSet = delegate { };

        public void Close()
        {
        } // Close

        public void Show()
        {
            // Show always throws, so callers must use ShowDialog.
            throw new InvalidOperationException("FolderDialog shall always be displayed as modal.");
        }

        /// <summary>Show the FolderBrowserDialog</summary>
        public DialogResult ShowDialog()
        {
            // Stays None if there is no context or if the dispatcher lambda does not run.
            var result = DialogResult.None;

            if (_folderDialogContext != null)
            {
                // A new dialog is created on each call, so no selection carries over from an
                // earlier call except through the context.
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

                // Both folder types turn on the new-folder button; any other type keeps the
                // dialog's default setting.
                switch (_folderDialogContext.FolderDialogType)
                {
                    case FolderDialogType.ChooseFolder:
                    case FolderDialogType.CreateNewFolder:
                        folderBrowserDialog.ShowNewFolderButton = true;
                        break;
                    default:
                        //DO NOTHING
                        break;
                }
                // Directory.Exists is false for a null, empty or missing path. In that case
                // SelectedPath keeps the dialog's default instead of a path that cannot be shown.
                if (Directory.Exists(_folderDialogContext.InitialDirectory))
                { 
                    folderBrowserDialog.SelectedPath = _folderDialogContext.InitialDirectory; 
                }

                // The lambda assigns the captured local result, which is returned after the call.
                TryInvokeActiveDispatcher(() =>
                {
                    // Each Windows Forms result maps to the enum value of the same name, and None
                    // or any unlisted value becomes None.
                    switch (folderBrowserDialog.ShowDialog())
                    {
                        case System.Windows.Forms.DialogResult.OK:
                            result = DialogResult.OK;
                            break;
                        case System.Windows.Forms.DialogResult.Cancel:
                            result = DialogResult.Cancel;
                            break;
                        case System.Windows.Forms.DialogResult.Abort:
                            result = DialogResult.Abort;
                            break;
                        case System.Windows.Forms.DialogResult.Retry:
                            result = DialogResult.Retry;
                            break;
                        case System.Windows.Forms.DialogResult.Ignore:
                            result = DialogResult.Ignore;
                            break;
                        case System.Windows.Forms.DialogResult.Yes:
                            result = DialogResult.Yes;
                            break;
                        case System.Windows.Forms.DialogResult.No:
                            result = DialogResult.No;
                            break;
                        case System.Windows.Forms.DialogResult.None:
                        default:
                            result = DialogResult.None;
                            break;
                    }
                });

                // Copied back even after Cancel, so callers should check the returned result
                // before using SelectedPath.
                _folderDialogContext.SelectedPath = folderBrowserDialog.SelectedPath;
                // The context's Result mirrors the value this method returns.
                _folderDialogContext.Result = result;
            }

            return result;
        }

        /// <summary>
        /// The context is kept by reference, and ShowDialog writes its SelectedPath and Result back
        /// into it.
        /// </summary>
        public ZenvivanFolderDialog(FolderDialogContext folderDialogContext)
        {
            _folderDialogContext = folderDialogContext;
            return;
        }
    } // ZenvivanFolderDialog

} // EvsaNia.ViewModels
