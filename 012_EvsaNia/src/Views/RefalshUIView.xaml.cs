using EvsaNia.Constants;
using EvsaNia.DashBoards;
using EvsaNia.ViewModels;
using EltaNia;
using EltaNia.Commands;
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
    public partial class RefalshUIView : UserControl
    {
        /// <summary>
        /// Data context is assigned after InitializeComponent, replacing any inherited context with
        /// the located reflash view model.
        /// </summary>
        public RefalshUIView()
        {
            this.InitializeComponent();
            this.DataContext = ServiceLocator.GetInstance<ReflashViewModel>();
        }
    }
}
