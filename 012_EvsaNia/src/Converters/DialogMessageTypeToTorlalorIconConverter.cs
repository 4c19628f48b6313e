/*
 * Maps a dialog MessageType to the icon glyph string shown in the dialog, using a switch over the
 * enum. Enum values outside the six handled cases, and any input that is not a MessageType, leave
 * the result null.
 */
using Applications.Core;
using System;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// dialog memssage type to Torlalor Icon converter
    /// </summary>
    public class DialogMessageTypeToTorlalorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string dialogMessageTypeIcon = null;

            if (value is MessageType)
            {
                switch ((MessageType)value)
                {
                    // The two authorisation cases use literal characters. The remaining cases use
                    // private-use code points, whose appearance depends on the font used to render
                    // them.
                    case MessageType.InfoAuthorisation:
                        {                            
                            dialogMessageTypeIcon = "ℹ";

                            break;
                        }
                    case MessageType.ErrorAuthorisation:
                        {                            
                            dialogMessageTypeIcon = "⚠";

                            break;
                        }
                    // ErrorOK and Error share the same code point, so both kinds of dialog show
                    // the same icon.
                    case MessageType.ErrorOK:
                        {                            
                            dialogMessageTypeIcon = "\uE00D";

                            break;
                        }
                    case MessageType.ErrorDismiss:
                        {                            
                            dialogMessageTypeIcon = "\uE00B";

                            break;
                        }

                    case MessageType.SoftwareUpdate:
                        {                           
                            dialogMessageTypeIcon = "\uE934";

                            break;
                        }
                    case MessageType.Error:
                        {                           
                            dialogMessageTypeIcon = "\uE00D";

                            break;
                        }
                }
            }
            return dialogMessageTypeIcon;
        }
        /// <summary>
        /// Only one-way binding is supported; a binding that writes back gets
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
