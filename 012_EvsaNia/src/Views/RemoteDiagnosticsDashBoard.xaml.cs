/*
 * Hosts a WebView2 page and adjusts it through script: alert and prompt become no-ops for every
 * document, and a navigation bar is removed after each load.
 */
using Microsoft.Web.WebView2.Core;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class RemoteDiagnosticsDashBoard : UserControl
    {
        private bool _popupScriptAdded;

        public RemoteDiagnosticsDashBoard()
        {
            InitializeComponent();
        }

        private void WebBroserControl_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // The flag registers the script only once, because a registered script then runs on
            // every new document.
            if (_popupScriptAdded) return;
            _popupScriptAdded = true;
            WebBroserControl.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.alert = function() { }; window.prompt = function() { };");
        }
        private void WebBroserControl_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Removes each element that carries all four navbar classes, after every completed
            // navigation.
            WebBroserControl.CoreWebView2.ExecuteScriptAsync("document.querySelectorAll('.navbar.navbar-expand-lg.navbar-dark.nav-bg').forEach(function(element) { element.remove(); });");
        }
    }
}
