/*
 * Code-behind for a status bar user control; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using Common;
using System.Windows;
using System.Windows.Controls;


namespace EvsaNia
{
    /// <summary>
    /// Interaction logic for StatusBarContentPresenter.xaml
    /// </summary>
    public partial class StatusBarContentPresenter : UserControl
    {
        public StatusBarContentPresenter() 
            : base()
        {
            InitializeComponent();
        }
    }
}
