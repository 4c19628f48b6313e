using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Applications.Core;
using Applications.Core.DataModel;
using Common;
using EvsaNia.Common;
using EvsaNia.ViewModels;
using EvsaNia.Views;
using VelriVex;

namespace EvsaNia
{
    /// <summary>
    /// The application: its resources, the language switch and the start-up that
    /// ApplicationStartup.Main runs through app.Run().
    /// </summary>
    public partial class App : Application
    {
        private const int WM_COPYDATA = 74;
        private MainWindowViewModel _mainWindowViewModel;

        public static App Instance => (App)Current;

        /// <summary>
        /// Raised after the language is switched, so the screens re-read their texts.
        /// </summary>
        public event EventHandler LanguageChangedEvent;

        public void SwitchLanguage(string languageId)
        {
            GlobalData.SelectedLanguage = languageId;
            LanguageChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The EULA and splash windows close before the main window opens; the main window's
            // close handler shuts the application down.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            ApplicationContext.ServiceLocator.Register<IDialogService>(new ZenvivanDialogService());

            var splash = new SplashScreenViewModel();
            splash.LoadSteps(new ObservableCollection<ProgressStepViewModel>
            {
                new ProgressStepViewModel { StepNumber = "1", Data = new ProgressStep(Convert.ToString(Resources["SPLASH_INITIALIZING"])) { IsProgressIndeterminate = true } },
                new ProgressStepViewModel { StepNumber = "2", Data = new ProgressStep(Convert.ToString(Resources["SPLASH_LOGON"])) { IsProgressIndeterminate = true, IsLastStep = true } }
            });
            var splashWindow = new Window { Content = splash, WindowStyle = WindowStyle.None, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen, ShowInTaskbar = false };
            splashWindow.Show();
            splash.MoveNext();
            await Task.Run(() => StartupServices.Initialize(GlobalData.BaseDiretoryPath, GlobalData.MetadataDiretoryPath, ReleaseEnvironment.Production));
            splash.MoveNext();
            bool loggedOn = await StartupServices.Logon();
            MsgLogger.Instance.WriteLine("Logon " + (loggedOn ? "succeeded" : "failed"), LogLevel.Info);
            splashWindow.Close();

            if (!StartupServices.IsEulaAccepted() && new EULAView { DataContext = new EULAViewModel() }.ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            _mainWindowViewModel = new MainWindowViewModel();
            ApplicationContext.ServiceLocator.Register<MainWindowViewModel>(_mainWindowViewModel);
            mainWindow.DataContext = _mainWindowViewModel;
            // A second launch hands its file over in a WM_COPYDATA message (ApplicationStartup.Main).
            mainWindow.SourceInitialized += (sender, args) => HwndSource.FromHwnd(new WindowInteropHelper(mainWindow).Handle).AddHook(WndProc);
            mainWindow.Show();
            // With no saved "SelectedAdapter" among the installed adapters (ConnectionViewModel.LoadVCIList), the user picks one.
            if (ApplicationContext.ServiceLocator.GetInstance<AdapterViewModel>(string.Empty).PreferredVCI == null)
            {
                _mainWindowViewModel.SetPreferredAdapter();
            }
            if (e.Args.Length > 0)
            {
                _mainWindowViewModel.ImportExternalFile(e.Args[0]);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                var data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                _mainWindowViewModel.ImportExternalFile(Marshal.PtrToStringUni(data.lpData));
                handled = true;
            }

            return IntPtr.Zero;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (GlobalData.UserPreferences != null)
            {
                DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);
            }

            DiagnosticAPIs.Instance.Teardown();
            base.OnExit(e);
        }
    }
}
