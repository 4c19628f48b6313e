/*
 * Shows the EULA text in a dialog and handles the user's answer. RichTextBoxHelper is an attached
 * property that copies a bound FlowDocument into a RichTextBox. EULAViewModel loads an embedded
 * RTF resource into that document and works in one of two modes. The parameterless constructor is
 * the acceptance mode: Accept saves a preference and closes the dialog with a true result, and
 * Cancel closes it and ends the application. The bool constructor is the read-only mode, with only
 * an OK button that closes the window. Every command expects the hosting Window as its command
 * parameter.
 */
using EvsaNia.Common;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// RTF FlowDocument Extension property
    /// </summary>
    public static class RichTextBoxHelper
    {
        /// <summary>
        /// Dependency property for FlowDocument
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.RegisterAttached("Document", typeof(FlowDocument), typeof(RichTextBoxHelper),
            new PropertyMetadata(null, new PropertyChangedCallback(OnDocumentChanged)));

        /// <summary>
        /// Gets the FlowDocument dependency property.
        /// </summary>
        /// <param name="obj">Flow document dependency object</param>
        /// <returns>Flow document</returns>
        public static FlowDocument GetDocument(DependencyObject obj)
        {
            // The registered default is null, so an element that never had the property set
            // returns null.
            return (FlowDocument)obj.GetValue(DocumentProperty);
        }

        /// <summary>
        /// Sets the FlowDocument dependency property.
        /// </summary>
        /// <param name="obj">Dependency object</param>
        /// <param name="value">string object</param>
        public static void SetDocument(DependencyObject obj, FlowDocument value)
        {
            obj.SetValue(DocumentProperty, value);
        }
        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a RichTextBox target takes the value; on any other element the attached
            // property is stored but has no visible effect.
            var richTextBox = d as RichTextBox;
            if (richTextBox != null)
            {
                richTextBox.Document = e.NewValue as FlowDocument;
            }
        }
    }

    /// <summary>
    /// View model for EULA dialog
    /// </summary>
    public class EULAViewModel : ViewModel
    {
        #region Variable declarations

        private FlowDocument document;
        private bool readAndAgreeChecked;
        private bool richTextBoxExpand;
        public Visibility acceptCancelBtnVisibility;
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so in acceptance mode the Accept/Cancel
        /// buttons and the check box start visible. Only the OK button needs this Collapsed
        /// default, and only the bool constructor makes it visible.
        /// </summary>
        public Visibility okBtnVisibility = Visibility.Collapsed;
        public Visibility checkBoxVisibility;
        private string _className = "EULAViewModel";
        #endregion Variable declarations

        /// <summary>
        /// RTF document shown in the dialog
        /// </summary>
        public FlowDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                SetPropertyValue(ref document, value);
            }
        }

        /// <summary>
        /// Bind with  "I have read and agreed to the application terms of service" Check Box
        /// </summary>
        public bool ReadAndAgreeChecked
        {
            get { return readAndAgreeChecked; }
            set
            {
                if (readAndAgreeChecked != value)
                {
                    readAndAgreeChecked = value;
                    SetPropertyValue(ref readAndAgreeChecked, value);
                }
            }
        }

        /// <summary>
        /// Enable RTF scrollbar on load.
        /// </summary>
        public bool RichTextBoxExpand
        {
            get { return richTextBoxExpand; }
            set
            {
                if (richTextBoxExpand != value)
                {
                    richTextBoxExpand = value;
                    SetPropertyValue(ref richTextBoxExpand, value);
                }
            }
        }

        /// <summary>
        /// Accept and cancel visibility
        /// </summary>
        public Visibility AcceptCancelBtnVisibility
        {
            get { return acceptCancelBtnVisibility; }
            set
            {
                acceptCancelBtnVisibility = value;
                SetPropertyValue(ref acceptCancelBtnVisibility, value);
            }
        }

        /// <summary>
        /// Ok button visibility
        /// </summary>
        public Visibility OkBtnVisibility
        {
            get { return okBtnVisibility; }
            set
            {
                // This checks the value before it is assigned, so RichTextBoxExpand becomes true
                // only when OK was already Visible. In the read-only constructor OK goes from
                // Collapsed to Visible, so that call does not set it.
                if (OkBtnVisibility == Visibility.Visible)
                {
                    RichTextBoxExpand = true;
                }
                okBtnVisibility = value;
                SetPropertyValue(ref okBtnVisibility, value);
            }
        }

        /// <summary>
        /// Accept check box visibility
        /// </summary>
        public Visibility CheckBoxVisibility
        {
            get { return checkBoxVisibility; }
            set
            {
                checkBoxVisibility = value;
                SetPropertyValue(ref checkBoxVisibility, value);
            }
        }

        /// <summary>
        /// Gets or sets accept command
        /// </summary>
        public ICommand AcceptCommand { get; set; }

        /// <summary>
        /// Gets or sets ok command
        /// </summary>
        public ICommand OkCommand { get; set; }

        /// <summary>
        /// Gets or sets cancel command
        /// </summary>
        public ICommand CancelCommand { get; set; }

        public bool Accepted { get; private set; }
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public EULAViewModel()
        {
            string functionName = "EULAViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", this._className, functionName), LogLevel.Verbose);
            // The document loads before any command exists. If loading fails, Document stays null
            // and the dialog still opens with an empty viewer.
            LoadDescriptionFile();
            // OkCommand is left null in this mode, matching the collapsed OK button.
            AcceptCommand = new RelayCommand(ExecuteAcceptCommand, CanExecute_AcceptCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecute_CancelCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Constructor
        ///<param name="flag">bool type parameter</param>
        /// </summary>       
        public EULAViewModel(bool flag)
        {
            string functionName = "EULAViewModel";
            // The argument list is built only when verbose logging is on, so disabled logging
            // costs no allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argumentList = new List<Argument>
            {
                new Argument{ Name = "flag", Value = flag, Type="bool"},
            };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, argumentList), LogLevel.Verbose);
            }
            LoadDescriptionFile();
            // Read-only mode hides the acceptance controls and shows OK, so the user can view the
            // terms without being asked to agree.
            AcceptCancelBtnVisibility = Visibility.Collapsed;
            CheckBoxVisibility = Visibility.Collapsed;
            OkBtnVisibility = Visibility.Visible;
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecute_OkCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName), LogLevel.Verbose);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets description file.
        /// </summary>
        private void LoadDescriptionFile()
        {
            string functionName = "LoadDescriptionFile";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", this._className, functionName), LogLevel.Verbose);
            try
            {
                // If no resource has this exact name, the stream is null and the load below
                // throws. The exception is caught and logged, and Document is left unchanged.
                Stream InputStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvsaNia.Assets.EvsaNia EULA Final.rtf");

                FlowDocument myFlowDocument = new FlowDocument();
                // The range spans the whole empty document, so loading into it fills the document
                // with the parsed RTF content.
                TextRange myTextRange = new TextRange(myFlowDocument.ContentStart, myFlowDocument.ContentEnd);
                myTextRange.Load(InputStream, DataFormats.Rtf);
                // Assigning through the property rather than the field raises change notification,
                // so the bound RichTextBox receives the new document.
                Document = myFlowDocument;

            }
            catch (Exception error)
            {
                // Only the stack trace is logged, at Critical level, and the constructor continues
                // without rethrowing.
                string log = error.StackTrace;
                GlobalData.Instance.GetMessageLogger().Log(LogLevel.Critical, log);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName), LogLevel.Verbose);
        }

        #region Command Methods

        /// <summary>
        /// Executes when User clicks on Accept button.
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private void ExecuteAcceptCommand(object parameter)
        {
            string functionName = "ExecuteAcceptCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argumentList = new List<Argument>
                {

                new Argument{ Name = "parameter", Value =parameter, Type="object"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", this._className, functionName, argumentList), LogLevel.Verbose);
            }
            // The check box is checked again here because the command can be executed directly,
            // not only through a button whose CanExecute has already been evaluated.
            if (ReadAndAgreeChecked == true)
            {
                // The stored value is the string "True" from bool.ToString(), not a boolean.
                GlobalData.UserPreferences.AddOrUpdatePreference("EULAcceptance", true.ToString());
                Window win = parameter as Window;
                // Setting DialogResult on a window opened with ShowDialog closes it and returns
                // true to the caller. If the parameter is not a Window, the preference is still
                // saved but the dialog stays open.
                if (win != null) { win.DialogResult = true; }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        ///  Accept command check 
        /// </summary>
        /// <param name="parameter">object type parameter</param>

        private bool CanExecute_AcceptCommand(object parameter)
        {
            // Accept is enabled only while the agreement check box is ticked, which keeps the
            // Accept button greyed out until then.
            return (ReadAndAgreeChecked == true);
        }

        /// <summary>
        /// Executes when user clicks OK button.
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private void ExecuteOkCommand(object parameter)
        {
            Window win = parameter as Window;
            // OK only closes the window; it records nothing and sets no dialog result.
            if (win != null) { win.Close(); }
        }

        /// <summary>
        ///  Ok command check 
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private bool CanExecute_OkCommand(object parameter)
        {
            // OK is always enabled because read-only mode has no agreement condition.
            return true;
        }

        /// <summary>
        /// Execute when User clicks on Cancel button.
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private void ExecuteCancelCommand(object parameter)
        {
            Window win = parameter as Window;
            if (win != null) { win.Close(); }
            // Shutdown runs even when no window was passed, so declining the EULA always ends the
            // application.
            App.Current.Shutdown();
        }

        /// <summary>
        ///  Cancel command check 
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private bool CanExecute_CancelCommand(object parameter)
        {
            // Cancel is always enabled so the user can leave without agreeing.
            return true;
        }
        #endregion Command methods
        #endregion Methods
    }
}
