/*
 * Supplies feature services and the supported-feature list by reaching from the single connection
 * view model through its connected item to that item's system service. The connection view model
 * is taken from the service locator at construction. Both methods first require the connection
 * view model, its connected item and that item's system to be non-null, and otherwise return null
 * or an empty list.
 */
using EvsaNia.Services.Interfaces;
using Applications.Core;
using Applications.Core.Presentation;
using BaseServices.Services;
using FendeDex.Services.Feature;
using TorlalorCommonComponents;

using System.Collections.Generic;
using EvsaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Models;

namespace EvsaNia.Services.NonTorlalor.Galrotec
{
    public class GalrotecService : IFeatueProvider
    {
        #region Fields 

        /// <summary>
        /// Overwritten by each GetFeatureService call that passes the guard, with the cast result
        /// or null. A call that fails the guard returns null but leaves the previous value here.
        /// </summary>
        public IGalrotecFeatureService galrotecFeatureService = null;
        private IConnectionViewModel _connectionViewModel = null;

        #endregion

        #region Method

        /// <summary>
        /// Returns null whenever the connection, connected item or system is missing, or when the
        /// service is not an IGalrotecFeatureService.
        /// </summary>
        public IFeatureService GetFeatureService(string featureID)
        {
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System != null)
            {
                galrotecFeatureService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService(featureID) as IGalrotecFeatureService;
                return galrotecFeatureService;
            }
            return null;

        }

        public List<SupportedFeature> GetSupportedFeature()
        {
            // Starts as an empty list, so a missing connection yields an empty list rather than
            // null.
            List<global::Common.Models.SupportedFeature> supportedFeaturesTemp = new List<global::Common.Models.SupportedFeature>();
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System != null)
            {
                supportedFeaturesTemp = _connectionViewModel.ConnectedItem.System.SystemService.GetSupportedFeatures();
            }
            return supportedFeaturesTemp;
        }
        #endregion

        #region Constructor
        public GalrotecService()
        {
            //ConnectionViewModel will be always available and will be only one in number. Call the get ConnectionViewModel here.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                // Set only when the locator has an instance; otherwise the field stays null for
                // this object's life and both methods return their defaults.
                _connectionViewModel = connectionViewModel;
            }
        }
        #endregion
    }
}
