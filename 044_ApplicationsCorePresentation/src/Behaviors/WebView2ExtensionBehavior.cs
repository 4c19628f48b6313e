/*
 * Shows an HTML string in the attached WebView2: each change of HTMLContent initializes the
 * browser core and navigates to the string, and OnAttached does the same for a value set before
 * attaching, when the change callback had no control to act on.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using WebView2 = Microsoft.Web.WebView2.Wpf.WebView2;

namespace Applications.Core.Presentation.Behaviors;

public class WebView2ExtensionBehavior : Behavior<WebView2>
{
    public static readonly DependencyProperty HTMLContentPropertyName =
        DependencyProperty.RegisterAttached(
            "HTMLContent",
            typeof(string),
            typeof(WebView2ExtensionBehavior),
            new PropertyMetadata(new PropertyChangedCallback(OnHTMLContentChanged)));

    public string HTMLContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => GetValue(HTMLContentPropertyName) as string;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetValue(HTMLContentPropertyName, value);
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    static async void OnHTMLContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Acts only when the sender is this behavior, it is attached, and the new value is a
        // string, so clearing to null leaves the page as is.
        if (d is WebView2ExtensionBehavior attachedProperty &&
            attachedProperty.AssociatedObject is { } webView &&
            e.NewValue is string html)
        {
            // NavigateToString needs an initialized CoreWebView2, so initialization is awaited
            // first.
            await webView.EnsureCoreWebView2Async();
            webView.NavigateToString(html);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override async void OnAttached()
    {
        base.OnAttached();

        if (!string.IsNullOrEmpty(HTMLContent))
        {
            await AssociatedObject.EnsureCoreWebView2Async();
            AssociatedObject.NavigateToString(HTMLContent);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDetaching()
    {
        base.OnDetaching();
    }
}
