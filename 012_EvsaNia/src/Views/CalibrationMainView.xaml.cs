/*
 * Code-behind for a user control whose constructor only loads the XAML and sets no DataContext in
 * code, despite its imports.
 */
using EvsaNia.ViewModels;
using EltaNia;
using System.Windows;
using System.Windows.Controls;
using static Applications.Core.ApplicationContext;
using EvsaNia;
using Applications.Core;
namespace EvsaNia.Views
{
    public partial class CalibrationMainView : UserControl
    {
        public CalibrationMainView()
        {
            InitializeComponent();
        }
    }
}
