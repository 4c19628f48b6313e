/*
 * Supplies a remote diagnostics page with the title of the currently connected system and a
 * bindable web address. The connection view model is looked up once from the service locator at
 * construction. When it is not registered, SelectedSystem stays empty for the life of the object.
 */
using Applications.Core;
using EvsaNia.Common;
using Common;
using Common.Models;
using Dorvodor.Registration.Api;

namespace EvsaNia.ViewModels
{
    public class RemoteDiagnosticsDashBoardViewModel : ViewModel
    {
        #region Data Members

        private string webAddress = string.Empty;
        private IConnectionViewModel _connectionViewModel;

        #endregion Data Members

        #region Properties

        public string SelectedSystem
        {
            get
            {
                string title = string.Empty;
                // Read fresh on every get and not notified on change. An empty title means either
                // no service or no connected item.
                if(_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    title = _connectionViewModel.ConnectedItem.System.Title;
                }
                return title;
            }
        }

        public string WebAddress
        {
            get { return webAddress; }
            set
            {
                SetPropertyValue(ref webAddress, value, true, nameof(WebAddress));
            }
        }

        #endregion Properties

        #region Constructors

        public RemoteDiagnosticsDashBoardViewModel()
        {
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
            }
        }

        #endregion Constructors
    }
}
