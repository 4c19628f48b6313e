/*
 * Provides two attached string properties that drive a WebView2 control from bindings: HtmlContent
 * renders the string as the page, and BindableSource sets the address the control navigates to.
 * Setting either property on any other kind of element does nothing.
 */
using System;
using System.Windows;

namespace EvsaNia.Behaviors
{
    public static class WebBrowserBehavior
    {
        public static readonly DependencyProperty HtmlContentProperty =
            DependencyProperty.RegisterAttached(
                "HtmlContent",
                typeof(string),
                typeof(WebBrowserBehavior),
                new PropertyMetadata(OnHtmlContentChanged)
            );

        public static string GetHtmlContent(DependencyObject obj)
        {
            return (string)obj.GetValue(HtmlContentProperty);
        }

        public static void SetHtmlContent(DependencyObject obj, string value)
        {
            obj.SetValue(HtmlContentProperty, value);
        }

        private static async void OnHtmlContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Microsoft.Web.WebView2.Wpf.WebView2 webBrowser)
            {
                // A null value navigates to an empty string. The core is awaited first because
                // NavigateToString needs an initialised CoreWebView2.
                var htmlContent = (string)e.NewValue ?? string.Empty;

                await webBrowser.EnsureCoreWebView2Async();

                webBrowser.NavigateToString(htmlContent);
            }
        }

        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserBehavior), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is Microsoft.Web.WebView2.Wpf.WebView2 webBrowser)
            {
                string uri = e.NewValue as string;
                // A null or empty string assigns null to Source; a relative string such as
                // "page.html" makes the Uri constructor throw UriFormatException.
                webBrowser.Source = !String.IsNullOrEmpty(uri) ? new Uri(uri, UriKind.Absolute) : null;
            }
        }
    }
}
