/*
 * Shows a Windows Forms open or save file dialog described by a FileDialogContext and converts its
 * outcome to the application's DialogResult. ShowDialog picks the dialog class from the context's
 * FileDialogType and copies in the filter, existence checks, initial directory, file name and
 * title. It runs the dialog through TryInvokeActiveDispatcher, then writes the chosen FileName and
 * the mapped Result back into the same context. The Result property reads that context value. Only
 * modal use is supported.
 */
using Applications.Core;
using System;
using System.Windows.Forms;
using DialogResult = Applications.Core.DialogResult;

namespace EvsaNia.ViewModels
{
    public class ZenvivanFileDialog : ObservableObject, IDialog
    {
        /// <summary>
        /// May be null. In that case ShowDialog shows nothing and both ShowDialog and Result give
        /// None.
        /// </summary>
        FileDialogContext _fileDialogContext = null;

        /// <summary>Provide access to the dialog results so any viewmodel can determine the results of the Open or Save file dialog.</summary>
        public DialogResult Result
        {
            // Reads the context's Result, which ShowDialog writes after the dialog closes.
            get => _fileDialogContext != null ? _fileDialogContext.Result : DialogResult.None;
        } // Result

        /// <summary>[CONTEXT] Associated Presenter Type. Used by the custom IDialogService calls to build the proper Presenter Type.</summary>
        public Type PresenterType
        {
            // FileDialog is the common base of both OpenFileDialog and SaveFileDialog, which this
            // class can create.
            get => typeof(FileDialog);
        } // PresenterType

        /// <summary>
        /// Starts with an empty delegate, so the event is never null.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> ResultSet = delegate { };

        public void Close()
        {
        } // Close

        public void Show()
        {
            // Show always throws, so callers must use ShowDialog.
            throw new InvalidOperationException("FileDialog shall always be displayed as modal.");
        }

        /// <summary>Show the OpenFileDialog or SaveFileDialog</summary>
        public DialogResult ShowDialog()
        {
            // Stays None if no dialog is shown or if the dispatcher lambda does not run.
            var result = DialogResult.None;

            if (_fileDialogContext != null)
            {
                FileDialog fileDialog = null;
                // Any FileDialogType other than the two listed leaves fileDialog null. Nothing is
                // shown, the context is untouched and None is returned.
                switch (_fileDialogContext.FileDialogType)
                {
                    case FileDialogType.OpenFileDialog:
                        fileDialog = new OpenFileDialog();
                        break;
                    case FileDialogType.SaveFileDialog:
                        fileDialog = new SaveFileDialog();
                        break;
                    default:
                        //DO NOTHING
                        break;
                }

                if (fileDialog != null)
                {
                    // A null or empty filter falls back to one entry matching every file. For
                    // example, a Filter of "" becomes "All files (*.*)|*.*".
                    fileDialog.Filter = !String.IsNullOrEmpty(_fileDialogContext.Filter) ? _fileDialogContext.Filter : "All files (*.*)|*.*";
                    fileDialog.CheckFileExists = _fileDialogContext.CheckFileExists;
                    fileDialog.CheckPathExists = _fileDialogContext.CheckPathExists;
                    fileDialog.InitialDirectory = _fileDialogContext.InitialDirectory;
                    // Lets filter patterns such as *.tar.gz match the full multi-dot extension.
                    fileDialog.SupportMultiDottedExtensions = true;
                    // Preselects the name that is already in the context, which also gives a save
                    // dialog its suggested name.
                    fileDialog.FileName = _fileDialogContext.FileName;
                    // With no Message, the dialog keeps its default title.
                    if (!String.IsNullOrEmpty(_fileDialogContext.Message))
                    {
                        fileDialog.Title = _fileDialogContext.Message;
                    }

                    // The lambda assigns the captured local result, so the mapped value is visible
                    // here once the call returns.
                    TryInvokeActiveDispatcher(() =>
                    {
                        // Each Windows Forms result maps to the enum value of the same name. For
                        // example, Cancel becomes Cancel, and None or any unlisted value becomes
                        // None.
                        switch (fileDialog.ShowDialog())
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

                    // Copied back whatever the result is, so callers should act on FileName only
                    // after checking for OK.
                    _fileDialogContext.FileName = fileDialog.FileName;
                    _fileDialogContext.Result = result;
                }
            }

            return result;
        }

        /// <summary>
        /// The context is kept by reference. ShowDialog updates the same object the caller passed
        /// in.
        /// </summary>
        public ZenvivanFileDialog(FileDialogContext fileDialogContext)
        {
            _fileDialogContext = fileDialogContext;
            return;
        }
    } // ZenvivanFileDialog

} // EvsaNia.ViewModels
