/*
 * Provides an information dialog with a single OK choice and exposes bindable message, icon, icon
 * colour, icon visibility and OK-button text. The constructor resolves the OK text from
 * application resources, and the OK command stores DialogResult.OK as the result.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents an Zenvivan-specific information dialog view model.
    /// </summary>
    public class InformationDialogViewModel : ZenvivanDialogContextViewModel
    {     
        private string _message;
        private string _icon;
        private string _iconForeGround;
        private bool _isIconVisible;
        private string _oKMessage;
        private string _className = typeof(InformationDialogViewModel).Name;
        /// <summary>
        /// Gets the command to invoke OK.
        /// </summary>
        public ICommand OkCommand { get; private set; }

       public ICommand CloseDialog { get; set; }

        public string Message
        {
           get { return _message; }
            set { SetPropertyValue<string>(ref this._message, value, true, "Message"); }
        }
        public string Icon
        {
            get { return _icon; }
            set { SetPropertyValue<string>(ref this._icon, value, true, "Icon"); }
        }
        public string IconForeGround
        {
            get { return _iconForeGround; }
            set { SetPropertyValue<string>(ref this._iconForeGround, value, true, "IconForeGround"); }
        }
        public bool IsIconVisible
        {
            get { return _isIconVisible; }
            set { SetPropertyValue<bool>(ref this._isIconVisible, value, true, "IsIconVisible"); }
        }
        public string OKMessage
        {
            get { return _oKMessage; }
            set { SetPropertyValue<string>(ref this._oKMessage, value, true, "OKMessage"); }
        }
        /// <summary>
        /// Initializes an instance of the <see cref="InformationDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="defaultResult">The default result.</param>
        public InformationDialogViewModel(string message = "", MessageType messageType =MessageType.None, DialogResult defaultResult =
            DialogResult.None) : base(message,messageType, ResultSelectionOptions.OK, defaultResult)
        {
            // Replaces the ViewModelType set by the base constructor, so the Debug entry and exit
            // logs name this class.
            this.ViewModelType = this.GetType().FullName;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, this.ViewModelType),
                LogLevel.Debug);
            this.OkCommand = new RelayCommand(this.Execute_OKCommand);
            // This fallback text is kept if the resource lookup below fails. It is written to the
            // field directly, so no change notification is raised during construction.
            this._oKMessage = "OK";
            try
            {
                // If the key is missing, the dictionary indexer yields null and ToString throws a
                // NullReferenceException; the catch logs it and the fallback stays. The same
                // happens when Application.Current is null.
                this._oKMessage = Application.Current.Resources["OKMessage"].ToString();

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", "InformationDialogViewModel", this.ViewModelType, null, null, ex),
                                 LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, this.ViewModelType),
                LogLevel.Debug);
        }



        private void Execute_OKCommand(object commandParameter)
        {
            // Sets Result only; this class does not close any window itself.
            this.Result = DialogResult.OK;
        }
    }
}
