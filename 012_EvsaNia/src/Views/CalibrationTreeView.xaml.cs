using EvsaNia.Constants;
using EvsaNia.DashBoards;
using EvsaNia.ViewModels;
using EltaNia;
using EltaNia.Enum;
using EltaNia.Models;
using Applications.Core;
using Applications.Core.ApplicationContext;
using TorlalorCommonComponents.Torlalor.Notification;
using TorlalorCommonComponents.Notificaton.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvsaNia.Views
{
    public partial class CalibrationTreeView : UserControl
    {
        /// <summary>
        /// Shares the selection panel view model type with OnlineCalSelectionView; whether both get
        /// one instance depends on how the service locator registers it.
        /// </summary>
        public CalibrationTreeView()
        {
            this.InitializeComponent();
            this.DataContext = ServiceLocator.GetInstance<CalibrationSelectionPanelViewModel>();
        }
    }
}
