using EvsaNia.Services.Interfaces;
using Applications.Core;
using Applications.Core.Presentation;
using BaseServices.Services;
using TorlalorCommonComponents;
using TorveTro.Services.Feature;
using System.Collections.Generic;
using EvsaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Models;

namespace EvsaNia.Services.NonTorlalor.Norledor
{
    /// <summary>
    /// Supplies features of the connected system, resolved through the shared connection view
    /// model.
    /// </summary>
    public class NorledorService : IFeatueProvider
    {
        #region Fields 

        public INorledorFeatureService norledorFeatureService = null;
        private IConnectionViewModel _connectionViewModel = null;

        #endregion

        #region Method

        /// <summary>
        /// Returns an empty list, never null, when no connection view model was found or nothing is
        /// connected.
        /// </summary>
        public List<global::Common.Models.SupportedFeature> GetSupportedFeature()
        {
            List<global::Common.Models.SupportedFeature> supportedFeaturesTemp = new List<global::Common.Models.SupportedFeature>();
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                // Unlike the Galrotec service, System is not checked for null here, so a connected
                // item without a system throws.
                supportedFeaturesTemp = _connectionViewModel.ConnectedItem.System.SystemService.GetSupportedFeatures();
            }
            return supportedFeaturesTemp;
        }

        /// <summary>
        /// Stores the result in the public field as well as returning it; the cast yields null when
        /// the service is not an INorledorFeatureService.
        /// </summary>
        public IFeatureService GetFeatureService(string featureID)
        {
            norledorFeatureService = _connectionViewModel?.ConnectedItem?.System.SystemService.GetFeatureService(featureID) as INorledorFeatureService;
            return norledorFeatureService;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// If the locator has no connection view model, the field stays null and
        /// GetSupportedFeature returns an empty list.
        /// </summary>
        public NorledorService()
        {
            //ConnectionViewModel will be always available and will be only one in number. Call the get ConnectionViewModel here.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
            }
        }
        #endregion
    }
}
