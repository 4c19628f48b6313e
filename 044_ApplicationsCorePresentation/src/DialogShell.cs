/*
 * Provides the dialog window that stands behind IDialogView, plus value converters for brushes and
 * title bar height. DialogShell implements the interface explicitly, so callers that hold only
 * IDialogView reach the Window's own DataContext, Activate, Close, Hide, Show and ShowDialog. The
 * brush converters take a SolidColorBrush and a numeric converter parameter, and return a new
 * brush or pass other values through.
 */
namespace Applications.Core.Presentation;
using System;
using System.Windows;

public partial class DialogShell : System.Windows.Window, Applications.Core.IDialogView {
    public DialogShell() {
        InitializeComponent();
    }

    #region Implements
    #region IDialogService
    System.Object Applications.Core.IDialogView.DataContext {
        get {
            return DataContext;
        }
        set {
            DataContext = value;
        }
    }

    Boolean Applications.Core.IDialogView.Activate() {
        return base.Activate();
    }

    void Applications.Core.IDialogView.Close() {
        Close();
    }

    void Applications.Core.IDialogView.Hide() {
        Hide();
    }

    void Applications.Core.IDialogView.Show() {
        Show();
    }

    System.Nullable<Boolean> Applications.Core.IDialogView.ShowDialog() {
        return ShowDialog();
    }
    #endregion
    #endregion
}

public class SolidColorBrushTransparencyConverter : System.Windows.Data.IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (value is System.Windows.Media.SolidColorBrush) {
            var color = ((System.Windows.Media.SolidColorBrush)value).Color;

            // The parameter must be non-null and parse under invariant culture as a fraction from
            // 0 to 1, which becomes the alpha. For example, "0.5" gives 127. A value above 1 makes
            // the byte conversion throw.
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(decimal.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture) * 255), color.R, color.G, color.B));
        } else {
            return value;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException();
    }
}

public class SolidColorBrushIntensityConverter : System.Windows.Data.IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (value is System.Windows.Media.SolidColorBrush) {
            var brushColor = ((System.Windows.Media.SolidColorBrush)value).Color;

            // The parameter sets the brightness: 1 keeps the brush, below 1 darkens, above 1
            // lightens toward white, and the ends are clamped at 0 and 2.
            decimal parameterValue = decimal.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            if (parameterValue == 1.0m) {
                return value;
            } else if (parameterValue <= 0m) {
                return System.Windows.Media.Brushes.Black;
            } else if (parameterValue >= 2.0m) {
                return System.Windows.Media.Brushes.White;
            } else {
                const decimal JUMP = 1.0m;

                byte r1 = brushColor.R, g1 = brushColor.G, b1 = brushColor.B;

                if (parameterValue < JUMP) {
                    // Scales each channel down. With parameter 0.5, R=200 becomes 100. FromRgb
                    // makes the result opaque, so the source alpha is dropped.
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(r1 * parameterValue), (byte)(g1 * parameterValue), (byte)(b1 * parameterValue)));
                } else {
                    decimal v = parameterValue;

                    if (v > JUMP) {
                        // Leaves the fraction of the way toward white. A parameter of 1.5 gives v
                        // = 0.5.
                        v -= JUMP;
                    }

                    int r2 = 255 - r1, g2 = 255 - g1, b2 = 255 - b1;

                    // Adds that fraction of the gap to 255. With R=100 and v=0.5, the gap is 155,
                    // so 77 is added and R becomes 177.
                    r1 += (byte)(r2 * v);
                    g1 += (byte)(g2 * v);
                    b1 += (byte)(b2 * v);

                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r1, g1, b1));
                }
            }
        } else {
            return value;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        return null;
    }
}

internal class TitlebarHeightConverter : System.Windows.Data.IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        // A value that is not a double yields 23.
        double result = 23.0;

        if (value is double) {
            var height = (double)value;
            // Subtracts 7 from the height, for example 30 becomes 23. ConvertBack adds the 7 back.
            result = (height - (7.0 * 1));
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        double result = 23.0;

        if (value is double) {
            var height = (double)value;
            result = (height + (7.0 * 1));
        }

        return result;
    }
}
