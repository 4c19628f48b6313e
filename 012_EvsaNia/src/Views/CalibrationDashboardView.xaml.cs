/*
 * Code-behind for a user control that loads its XAML and then takes a
 * CalibrationDashboardViewModel from the application's service locator as its DataContext.
 */
using EvsaNia.ViewModels;
using EltaNia;
using EltaNia.Models;
using Applications.Core;
using static Applications.Core.ApplicationContext;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvsaNia.Views
{
    public partial class CalibrationDashboardView : UserControl
    {
        public CalibrationDashboardView()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent, so it overrides any DataContext the markup
            // assigned.
            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<CalibrationDashboardViewModel>();
        }
    }
}
