/*
 * Sets the tiled view's data context to the DMLGridViewModel the service locator returns for an
 * empty key.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class DMLTiledView : UserControl
    {
        public DMLTiledView()
        {
            this.InitializeComponent();

            this.DataContext = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);
        }
    }
}
