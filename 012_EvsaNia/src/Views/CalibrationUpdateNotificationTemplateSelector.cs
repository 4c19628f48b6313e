using EvsaNia.ViewModels;
using Applications.Core;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Chooses the notification layout by the runtime type of the notification view model.
    /// </summary>
    public class CalibrationUpdateNotificationTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the update warning data template.
        /// </summary>
        /// <value>
        /// The update warning data template.
        /// </value>
        public DataTemplate UpdateWarningDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the calibration navigation notification data template.
        /// </summary>
        /// <value>
        /// The calibration navigation notification data template.
        /// </value>
        public DataTemplate CalibrationNavigationNotificationDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the update error data template.
        /// </summary>
        /// <value>
        /// The update error data template.
        /// </value>
        public DataTemplate UpdateErrorDataTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate = null;

            // Checks run in this order and the first match wins, so a type deriving from two
            // listed types gets the earlier template.
            if (item is CalibrationUpdateNotificationViewModel)
            {
                selectedTemplate = CalibrationNavigationNotificationDataTemplate;
            }
            else if (item is DataplateErrorNotificationViewModel)
            {
                selectedTemplate = UpdateErrorDataTemplate;
            }
            else if (item is AlertNotificationViewModel)
            {
                selectedTemplate = UpdateWarningDataTemplate;
            }

            // Stays null for any other item, leaving it without a template.
            return selectedTemplate;
        }
    }
}
