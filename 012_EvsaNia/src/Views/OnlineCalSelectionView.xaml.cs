/*
 * Code-behind for a user control that loads its XAML and then binds to a
 * CalibrationSelectionPanelViewModel resolved from the service locator, the type
 * CalibrationTreeView also requests.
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
    public partial class OnlineCalSelectionView : UserControl
    {
        public OnlineCalSelectionView()
        {
            this.InitializeComponent();
            // Set after InitializeComponent, so it overrides any DataContext the markup assigned.
            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<CalibrationSelectionPanelViewModel>();
        }
    }
}
