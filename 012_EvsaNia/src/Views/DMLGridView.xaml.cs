/*
 * Code-behind for a grid view that takes its view model from the service locator and fills the
 * column headers of two data grids with text from application resources. Headers are set once at
 * construction and again on each language-changed event the app raises, so they follow the current
 * language.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using System.Windows.Controls;
using System;
using System.Windows;

namespace EvsaNia.Views
{
    public partial class DMLGridView : UserControl
    {
        public DMLGridView()
        {
            this.InitializeComponent();

            // The view model is resolved by type with an empty key, the same lookup the other DML
            // views use.
            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);

            UpdateColumnHeaders();

            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
        }

        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            UpdateColumnHeaders();
        }

        private void UpdateColumnHeaders()
        {
            // Columns are addressed by position, so rightGrid needs at least five columns in this
            // order.
            if (rightGrid?.Columns != null)
            {
                rightGrid.Columns[0].Header = Application.Current.Resources["PARAMETER_CAP"];
                rightGrid.Columns[1].Header = Application.Current.Resources["VALUE_CAP"];
                rightGrid.Columns[2].Header = Application.Current.Resources["LIVELO"];
                rightGrid.Columns[3].Header = Application.Current.Resources["LIVEHI"];
                rightGrid.Columns[4].Header = Application.Current.Resources["UNIT_CAP"];
            }

            if (rightImageDataGrid?.Columns != null)
            {
                rightImageDataGrid.Columns[0].Header = Application.Current.Resources["PARAMETER_CAP"];
                rightImageDataGrid.Columns[1].Header = Application.Current.Resources["VALUE_CAP"];
                rightImageDataGrid.Columns[2].Header = Application.Current.Resources["UNIT_CAP"];
            }
        }
    }
}
