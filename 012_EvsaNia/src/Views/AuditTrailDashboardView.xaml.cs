/*
 * Code-behind for a user control that only loads its XAML markup and assigns no DataContext in
 * code.
 */
using Applications.Core.ViewModels;
using EvsaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class AuditTrailDashboardView : UserControl
    {
        public AuditTrailDashboardView()
        {
            InitializeComponent();
        }
    }
}
