/*
 * Maps a MessageType to an icon glyph for message display, returning null when no icon applies.
 * Only InfoAuthorisation, ErrorAuthorisation and ErrorDismiss produce a glyph. Error, ErrorOK and
 * SoftwareUpdate break out explicitly with the result still null, and the default case does the
 * same for any other enum value.
 */
using Applications.Core;
using System;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// message memssage type to Torlalor Icon converter
    /// </summary>
    public class MessageTypeToTorlalorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string messageTypeIcon = null;

            // Null or a non-MessageType value skips the switch and returns null.
            if (value is MessageType)
            {
                switch ((MessageType)value)
                {
                    case MessageType.Error:
                        break;
                    case MessageType.ErrorOK:
                        break;
                    case MessageType.SoftwareUpdate:
                        break;
                    case MessageType.InfoAuthorisation:
                        {
                            messageTypeIcon = "ℹ";
                          
                            break;
                        }
                    case MessageType.ErrorAuthorisation:
                        {
                            // The dialog converter shows a literal warning sign for
                            // ErrorAuthorisation, but this one uses a private-use code point
                            // instead.
                            messageTypeIcon = "\uE931";

                            break;
                        }

                    case MessageType.ErrorDismiss:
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
        /// Throws NotImplementedException, so the converter serves one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
