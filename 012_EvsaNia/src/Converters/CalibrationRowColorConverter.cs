/*
 * Picks a background colour string for a calibration table row. It takes the row behind the
 * DataRowView and asks the calibration selection panel view model for that row's record. The
 * record's flags then choose one of three hex colours, and anything else gets "White".
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    // Converter Class from DataRow to Calibration Row Background color.
    public class CalibrationRowColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataRowView dataRowView = value as DataRowView;
            if (dataRowView != null)
            {
                DataRow dataRow = dataRowView.Row;
                // The view model is fetched from the service locator on every call. The `as` cast
                // turns a missing or differently typed record into null, which matches no type
                // pattern and falls to default.
                switch (Applications.Core.ApplicationContext.ServiceLocator.GetInstance<ViewModels.CalibrationSelectionPanelViewModel>().GetExtraInfo(dataRow) as EltaNia.Services.CalibrationSelectionTableRecord)
                {
                    case EltaNia.Services.CalibrationSelectionTableRecord selCalTypeOm:
                        {
                            // Availability is tested before replacement, so a record with both
                            // flags set gets the available colour.
                            if (selCalTypeOm.IsCalibrationAvailable)
                            {
                                return "#FFFFFF";
                            }
                            else if (selCalTypeOm.IsCalibrationReplaced)
                            {
                                return "#FFBF00";

                            }
                            else
                            {
                                return "#3CBD7A";
                            }
                        }
                    default:
                        {
                            return "White";
                        }
                }
            }
            return "White";

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
