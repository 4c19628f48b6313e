using EvsaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Picks the connection details layout from the configurator's ViewModelType string rather than
    /// its runtime type.
    /// </summary>
    public class ConnectionDetailsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the norledor system connection details template.
        /// </summary>
        /// <value>
        /// The norledor system connection details data template.
        /// </value>
        public DataTemplate NorledorSystemConnectionDetailsDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection details data template.
        /// </summary>
        /// <value>
        /// The connection details data template.
        /// </value>
        public DataTemplate ConnectionDetailsDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BP74E connection details data template.
        /// </summary>
        /// <value>
        /// The BP74E connection details data template.
        /// </value>
        public DataTemplate BP74EConnectionDetailsDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Filters the items templates
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var viewModel = item as ControllerConnectionConfigurator;
            if (viewModel != null)
            {
                // Cases must match ViewModelType exactly, including case; a renamed configurator
                // falls through to null.
                switch (viewModel.ViewModelType)
                {
                    case "ControllerConnectionConfigurator":
                        return ConnectionDetailsDataTemplate;
                    case "NorledorControllerConnectionConfigurator":
                        return NorledorSystemConnectionDetailsDataTemplate;
                    case "BP74EControllerConnectionConfigurator":
                        return BP74EConnectionDetailsDataTemplate;
                    default:
                        break;
                }
            }

            // Null here means no template is applied, so an unknown or non-configurator item shows
            // nothing.
            return null;
        }
    }
}
