/*
 * Code-behind for a user control that loads its XAML and takes a ReflashViewModel from the
 * application's service locator as its DataContext.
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
    public partial class RefalshUIView : UserControl
    {
        public RefalshUIView()
        {
            this.InitializeComponent();
            // Assigned after InitializeComponent, so markup-level DataContext is overridden.
            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<ReflashViewModel>();
        }
    }
}
