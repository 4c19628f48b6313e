/*
 * Code-behind for a user control that loads its XAML and binds to a
 * CalibrationSelectionPanelViewModel resolved from the service locator; OnlineCalSelectionView
 * requests the same view model type.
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
    public partial class CalibrationTreeView : UserControl
    {
        public CalibrationTreeView()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, so it overrides any DataContext the markup assigned.
            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<CalibrationSelectionPanelViewModel>();
        }
    }
}
