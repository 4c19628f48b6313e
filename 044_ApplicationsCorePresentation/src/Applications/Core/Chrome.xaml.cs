/*
 * Supplies the event handlers for a window template's caption buttons, title bar and outer border,
 * and acts on the hosting window through the template. Each button handler walks from the clicked
 * template element up to the owning Window with ForWindowFromTemplate and then runs a
 * SystemCommands call on it. A separate pair of handlers subscribes to the window's StateChanged
 * event. On every state change they recompute the margin of the template part "DialogBorder" from
 * the monitor's working area and the display scale, so a maximized window stays inside the visible
 * area.
 */
namespace Applications.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

public partial class ApplicationWindow : System.Windows.ResourceDictionary {
    private void WindowStatusButton_Minimize(System.Object d, System.Windows.RoutedEventArgs e) {
        // Does nothing when the sender's templated parent is not a Window.
        d.ForWindowFromTemplate((value) => SystemCommands.MinimizeWindow(value));
    }
    
    /// <summary>
    /// Here the sender is the Window itself, not a template element. If the window starts
    /// maximized, the Normal-and-back round trip raises StateChanged, so the margin is set at once,
    /// and later state changes keep reapplying it.
    /// </summary>
    private void WindowStatusButton_Controls(System.Object d, System.Windows.RoutedEventArgs e) {
        if (d is System.Windows.Window window) {
            window.StateChanged += WindowStatusButton_Controls;

            var originalState = window.WindowState;
            window.WindowState = WindowState.Normal;
            window.WindowState = originalState;
        }
    }

    private void WindowStatusButton_Controls(System.Object d, System.EventArgs e) {
        if (d is System.Windows.Window window) {
            WindowStatusButton_Controls(window);
        }
    }

    /// <summary>
    /// The template must contain an element named "DialogBorder" that is a Border, or the cast
    /// fails.
    /// </summary>
    private void WindowStatusButton_Controls(System.Windows.Window d) {
        var helper = new WindowInteropHelper(d);
        var handle = helper.Handle;
        var border = (Border)d.Template.FindName("DialogBorder", d);
        double scale = GetScale(d);

        if (d.WindowState == WindowState.Maximized) {
            var screen = Screen.FromHandle(handle);
            // Insets the border by how far the working area sits inside the full screen bounds,
            // plus 5 on each side. Example: a 40-pixel taskbar at the bottom of a 1080-high screen
            // gives a bottom margin of 1080 - 1040 + 5 = 45.
            border.Margin = new Thickness(screen.WorkingArea.Left - screen.Bounds.Left + 5, screen.WorkingArea.Top - screen.Bounds.Top + 5, screen.Bounds.Right - screen.WorkingArea.Right + 5, screen.Bounds.Bottom - screen.WorkingArea.Bottom + 5);

            if (scale == 1.0) {
                border.Margin = new Thickness(screen.WorkingArea.Left - screen.Bounds.Left + 5, screen.WorkingArea.Top - screen.Bounds.Top + 5, screen.Bounds.Right - screen.WorkingArea.Right + 5, screen.Bounds.Bottom - screen.WorkingArea.Bottom + 5);
            } else if (scale == 1.25) {
                // At 125% the bottom inset is 13 smaller. With the same taskbar it is 40 - 8 = 32.
                border.Margin = new Thickness(screen.WorkingArea.Left - screen.Bounds.Left + 5, screen.WorkingArea.Top - screen.Bounds.Top + 5, screen.Bounds.Right - screen.WorkingArea.Right + 5, screen.Bounds.Bottom - screen.WorkingArea.Bottom - 8);
            } else if (scale == 1.5) {
                border.Margin = new Thickness(screen.WorkingArea.Left - screen.Bounds.Left + 5, screen.WorkingArea.Top - screen.Bounds.Top + 5, screen.Bounds.Right - screen.WorkingArea.Right + 5, screen.Bounds.Bottom - screen.WorkingArea.Bottom - 13);
            } else if (scale == 1.75) {
                border.Margin = new Thickness(screen.WorkingArea.Left - screen.Bounds.Left + 5, screen.WorkingArea.Top - screen.Bounds.Top + 5, screen.Bounds.Right - screen.WorkingArea.Right + 5, screen.Bounds.Bottom - screen.WorkingArea.Bottom - 25);
            } else {
                // Any scale other than the four listed gets the same fixed margin as a window that
                // is not maximized.
                border.Margin = new Thickness(7, 7, 7, 5);
            }
        } else {
            border.Margin = new Thickness(7, 7, 7, 5);
        }
    }

    /// <summary>
    /// Reads the horizontal device scale of the window's presentation source, for example 1.25 at
    /// 120 DPI. Returns 1.0 before the window has a source.
    /// </summary>
    private double GetScale(Visual d) {
        double scaleFactor = 1.0f;
        var source = PresentationSource.FromVisual(d);

        if (source != null) {
            scaleFactor = source.CompositionTarget.TransformToDevice.M11;
        }

        return scaleFactor;
    }

    private void WindowStatusButton_WindowMenu(System.Object d, System.Windows.Input.MouseButtonEventArgs e) {
        Point point;
        var element = (FrameworkElement)d;
        // Anchors the system menu at the horizontal centre of the clicked element's bottom edge,
        // in screen coordinates.
        point = element.PointToScreen(new Point(element.ActualWidth / 2, element.ActualHeight));

        d.ForWindowFromTemplate((value) => SystemCommands.ShowSystemMenu(value, point));
    }

    private void TitleBarButton_OnMouseDown(System.Object d, System.Windows.Input.MouseButtonEventArgs e) {
        // A single click is ignored; only a click count of two or more reaches the window.
        if (e.ClickCount > 1) {
            d.ForWindowFromTemplate((value) => SystemCommands.CloseWindow(value));
        }
    }

    private void WindowStatusButton_Maximize(System.Object d, System.Windows.RoutedEventArgs e) {
        // Toggles between maximized and restored.
        d.ForWindowFromTemplate((value) => { if (value.WindowState == WindowState.Maximized) { SystemCommands.RestoreWindow(value); } else { SystemCommands.MaximizeWindow(value); } });
    }

    private void CloseButton_Click(System.Object d, System.Windows.RoutedEventArgs e) {
        d.ForWindowFromTemplate((value) => SystemCommands.CloseWindow(value));
    }
}

internal static class UIExtensions {
    /// <summary>
    /// The cast throws if the sender is not a FrameworkElement.
    /// </summary>
    public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action) {
        if (((FrameworkElement)templateFrameworkElement).TemplatedParent is Window window) {
            action(window);
        }
    }
}
