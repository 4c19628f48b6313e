using EvsaNia.ViewModels;
using EltaNia;
using TorlalorCommonComponents.Notificaton.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Applications.Core;
using Applications.Core.ApplicationContext;
using TorlalorCommonComponents;
using TorlalorCommonComponents.Torlalor.Notification;
using TorlalorCommonComponents.Torlalor.Helpers;
using TorlalorCommonComponents.Torlalor.SecurityBinderLib.Vast;
using EvsaNia.Services;
using EvsaNia.Constants;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for DataplateDashboardView.xaml
    /// </summary>
    public partial class DataplateDashboardView : UserControl
    {
        /// <summary>
        /// Sets no data context here, so the data plate view binds to whatever context it inherits
        /// from its host.
        /// </summary>
        public DataplateDashboardView()
        {
            InitializeComponent();           
        }
    }
}
