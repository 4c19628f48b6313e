/*
 * Code-behind for a user control whose constructor only calls InitializeComponent; whatever
 * DataContext it uses is not assigned in this code.
 */
using EvsaNia.ViewModels;
using EltaNia;
using System.Windows;
using System.Windows.Controls;
using Applications.Core;
using static Applications.Core.ApplicationContext;
using TorlalorCommonComponents;
using EvsaNia.Services;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for DataplateDashboardView.xaml
    /// </summary>
    public partial class DataplateDashboardView : UserControl
    {
        public DataplateDashboardView()
        {
            InitializeComponent();           
        }
    }
}
