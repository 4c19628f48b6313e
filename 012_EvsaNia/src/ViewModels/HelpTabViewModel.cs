/*
 * Provides the help area's tab container and its release-notes window. On the first change of tab
 * selection it builds two child tabs, contact us and tool diagnostic log, and reads the
 * release-notes HTML file into the HtmlContent backing field. The release-notes command opens a
 * single non-modal window whose DataContext is this view model, so its bindings read HtmlContent
 * and CloseWindowCommand from here. An application-wide language event re-reads the two tab
 * headers from the current resources.
 */
using EvsaNia.Common;
using EvsaNia.ViewModels;
using EvsaNia.Views;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
namespace EvsaNia.ViewModels
{
    public class HelpTabViewModel:TabControlViewModel<CollectionItemViewModel>
    {   private IConnectionViewModel? _connectionViewModel;
        /// <summary>
        /// Kept as fields so Instance_LanguageChangedEvent can relabel the headers later; both stay
        /// null until the first selection change builds the tabs.
        /// </summary>
        public TabMenuItemViewModel? _contactUsTab;
        public TabMenuItemViewModel? _toolDiagnoticLogTab;
        /// <summary>
        /// Holds the release-notes window while it is open; the Closed handler resets it to null so
        /// the next command creates a new window.
        /// </summary>
        private ReleaseNotesView htmlDisplayWindow;

        public ICommand ViewReleaseNotesCommand { get; }
        public ICommand CloseWindowCommand { get; }
        private string htmlContent; // Store your HTML content here
        private string htmlFilePath; // Store the path of the HTML file here
        /// <summary>
        /// Guards the one-time tab build and file read in OnIsSelectedChanged; it is set only after
        /// both steps finish without throwing.
        /// </summary>
        private bool _isInitialized = false;
        private string? _className = "HelpTabViewModel";

        public HelpTabViewModel()
        {
            // The subscription is made in the constructor, before any tab exists; the handler
            // checks both tab fields for null.
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            string commonDocumentLibPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Only the path is fixed here, under the machine-wide application data folder; the
            // file itself is read on the first selection change.
            htmlFilePath = System.IO.Path.Combine(commonDocumentLibPath, "Torlalor Inc", "TorlalorServiceDiagnostics","Content", "ReleaseNotes", "TorlalorServiceReleaseNotes.htm");

            ViewReleaseNotesCommand = new RelayCommand(ExecuteViewReleaseNotes);
            CloseWindowCommand = new RelayCommand(ExecuteCloseWindowCommand);
        }

        public string HtmlContent
        {
            get => htmlContent;
            set => SetPropertyValue(ref htmlContent, value);
        }
      
        /// <summary>
        /// Opens the release-notes window; the HTML text was already read during tab
        /// initialization, not by this command.
        /// </summary>
        private void ExecuteViewReleaseNotes(object parameter)
        {
            LoadHtmlFile();
        }
        public void LoadHtmlFile()
        {
            string MethodName = "LoadHtmlFile";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName));

            try
            {
                // A window that is still visible is reused, so clicking again does nothing; a
                // window that exists but is hidden is replaced by a new one.
                if (htmlDisplayWindow == null || !htmlDisplayWindow.IsVisible)
                {
                    htmlDisplayWindow = new ReleaseNotesView();
                    htmlDisplayWindow.DataContext = this;
                    // Owning the window by the main window keeps it in front of the main window
                    // and closes it with the main window.
                    htmlDisplayWindow.Owner = Application.Current.MainWindow;

                    // Subscribe to the Closed event to reset the window reference
                    htmlDisplayWindow.Closed += (sender, e) =>
                    {
                        // A closed WPF window cannot be shown again, so dropping the reference
                        // makes LoadHtmlFile build a fresh one next time.
                        htmlDisplayWindow = null;
                    };

                    // Show is non-modal and returns at once, so the exit log line follows
                    // immediately.
                    htmlDisplayWindow.Show();
                }
               
            }
            catch (Exception e)
            {
                // Only the stack trace is logged; the user sees no message.
                GlobalData.Instance.GetMessageLogger().Log(LogLevel.Error, e.StackTrace);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
        /// <summary>
        /// Writes the backing field directly, so bindings get the text when they next read
        /// HtmlContent, such as when the release-notes window binds on opening.
        /// </summary>
        private void LoadHtmlFromFile()
        {
            try
            {
                // Specify the encoding as "windows-1252"
                Encoding encoding = Encoding.GetEncoding("windows-1252");
                // Read the HTML content from the file
                htmlContent = File.ReadAllText(htmlFilePath, encoding);
                
            }
            catch (IOException ex)
            {
                GlobalData.Instance.GetMessageLogger().Log(LogLevel.Error, ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs on every selection change, selecting or deselecting, but does its work only the
        /// first time. If either step throws, _isInitialized stays false and both steps run again
        /// on the next change.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string MethodName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName, Args));
            }
            try
            {
                if (!_isInitialized)
                {
                    InitializHelpTabs();
                    LoadHtmlFromFile();
                    _isInitialized = true;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }

        private  void ExecuteCloseWindowCommand(object parameter)
        {
            string MethodName = "ExecuteCloseWindowCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName, Args));
            }

            // The view passes its window as the command parameter; a null or any non-window
            // parameter leaves everything open.
            var window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
          
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
        private void InitializHelpTabs()
        {
            // Clearing first means a repeated build leaves exactly two tabs instead of adding
            // duplicates.
            this.Items.Clear();
            // The ViewModelType strings set here must match the cases in HelpTemplateSelector, or
            // both tabs fall back to the contact-us template.
            _contactUsTab = new TabMenuItemViewModel
            {
                IsEnabled = true,
                Content = new ContactUsViewmodel { ViewModelType = "ContactUsViewmodel" },
                Header = new TabMenuHeaderViewModel { Text = Convert.ToString(Application.Current.Resources["CONTACT_US"]) }
            };
            _toolDiagnoticLogTab = new TabMenuItemViewModel
            {
                IsEnabled = true,
                Content = new ToolDiagnosticLogViewModel { ViewModelType = "ToolDiagnosticLogViewModel" },
                Header = new TabMenuHeaderViewModel { Text = Convert.ToString(Application.Current.Resources["TOOL_DIAGNOSTIC_LOG"]) }
            };
            this.Items.Add(_contactUsTab);
            this.Items.Add(_toolDiagnoticLogTab);
            // Contact us is the tab shown first after initialization.
            this.ActiveItem = _contactUsTab;
        }

        /// <summary>
        /// Re-reads each header from the current application resources under the same keys, so the
        /// labels follow whatever the resources hold after the change.
        /// </summary>
        private void Instance_LanguageChangedEvent(object? sender, EventArgs e)
        {
            string MethodName = "Instance_LanguageChangedEvent";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "sender", Value = sender, Type = "object" });
                Args.Add(new Argument { Name = "e", Value = e, Type = "EventArgs" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName, Args));
            }

            if (_contactUsTab!=null)
            {
                _contactUsTab.Header.Text = Convert.ToString(Application.Current.Resources["CONTACT_US"]);
            }
            if (_toolDiagnoticLogTab != null)
            {
                _toolDiagnoticLogTab.Header.Text = Convert.ToString(Application.Current.Resources["TOOL_DIAGNOSTIC_LOG"]);
            }
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
    }
}
