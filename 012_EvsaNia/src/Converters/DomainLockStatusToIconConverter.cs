using System;
using System.Windows;
using System.Windows.Data;
using EvsaNia.Common;

namespace EvsaNia.Converters
{
    /// <summary>
    /// <para>Collates Domain lock status info to corresponding icon as <see cref="string"/>.</para>
    /// <para>This class inherits the <see cref="IValueConverter"/> interface.</para>
    /// </summary>
    public class DomainLockStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// Converts Domain lock status into corresponding icon as <see cref="string"/>.
        /// </summary>
        /// <param name="value">The <see cref="LockStatus"/> value to convert into corresponding icon string.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">A <see cref="System.Globalization.CultureInfo"/> obj.</param>
        /// <returns>Corresponds icon as <see cref="string"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts as an empty string, not null, so a non-LockStatus value or an unlisted status
            // shows no icon.
            string domainLockStatusIconString = string.Empty;
            if (value is LockStatus lockStatus)
            {
                switch (lockStatus)
                {
                    case LockStatus.Lock:
                        {
                            // The glyphs are read from application resources at each conversion,
                            // so a missing key throws here rather than when the view loads.
                            domainLockStatusIconString = Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TorlalorIcon_Locked"].ToString();

                            break;
                        }
                    case LockStatus.UnLock:
                        {
                            domainLockStatusIconString = Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TorlalorIcon_UnLocked"].ToString();

                            break;
                        }
                    case LockStatus.Pending:
                        {
                            // A pending status shows the refresh glyph while the lock state is
                            // unresolved.
                            domainLockStatusIconString = Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TorlalorIcon_Refresh"].ToString();

                            break;
                        }
                    case LockStatus.PasswordNotSet:
                        {
                            domainLockStatusIconString= Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TorlalorIcon_NoPassWordSet"].ToString();

                            break;
                        }
                }
            }

            return domainLockStatusIconString;
        }
        /// <summary>
        /// Not Implemented.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <exception cref="NotImplementedException">NotImplementedException</exception>
        public object ConvertBack(object value, Type targetType, object parameter,  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
