/*
 * Maps a NotificationAlertType to an icon glyph string for notifications, following the same
 * pattern as the message type converter. Information, InfoAuthorisation and ErrorDismiss yield
 * glyphs. Error, ErrorCancel and SoftwareUpdate break with the result null, as does the default
 * case for any other value.
 */
using Applications.Core;
using System;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// notification memssage type to Torlalor Icon converter
    /// </summary>
    public class NotificationAlertTypeToTorlalorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string messageTypeIcon = null;

            // A null or non-NotificationAlertType value skips the switch, so the method returns
            // null.
            if (value is NotificationAlertType)
            {
                switch ((NotificationAlertType)value)
                {
                    case NotificationAlertType.Error:
                        break;
                    case NotificationAlertType.ErrorCancel:
                        break;
                    case NotificationAlertType.SoftwareUpdate:
                        break;
                    case NotificationAlertType.Information:
                        {
                            messageTypeIcon = "ℹ";
                          
                            break;
                        }
                    // InfoAuthorisation here gets the same code point that the message type
                    // converter gives ErrorAuthorisation, while Information takes the literal
                    // character.
                    case NotificationAlertType.InfoAuthorisation:
                        {
                            messageTypeIcon = "\uE931";

                            break;
                        }

                    case NotificationAlertType.ErrorDismiss:
                        {
                            messageTypeIcon = "\uE00B";
                           
                            break;
                        }

                    default:
                        {
                            messageTypeIcon = null;

                            break;
                        }
                }
            }
            return messageTypeIcon;
        }

        
        /// <summary>
        /// Conversion back is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
