/*
 * Links a supported feature to the data shown by a derived tab. Setting SupportedFeature looks up
 * the feature service by ID and reads its initial state into SelectedFeature. When that result is
 * non-null, the SelectedFeature setter calls the virtual PopulateRowSection so the derived class
 * can build its panels. A failed read is logged, yields null, and leaves the panels untouched.
 */
using EvsaNia.Common;
using EvsaNia.Services.NonTorlalor.Norledor;
using Applications.Core;
using Common.Models;
using TorveTro.Models;
using TorveTro.Services.Feature;
using System;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represent the Base VM for Norledor Features
    /// </summary>
    public class BaseNorledorFeatureViewModel : ViewModel
    {

        private SupportedFeature supportedFeature;
        public SupportedFeature SupportedFeature
        {
            get => supportedFeature;
            set
            {
                SetPropertyValue(ref supportedFeature, value);
                // Runs after the new value is stored, so a null SupportedFeature also sets
                // SelectedFeature to null.
                SelectedFeature = GetSelectedFeatureData(supportedFeature);
            }
        }

        private NorledorFeature selectedFeature;
        public NorledorFeature SelectedFeature
        {
            get => selectedFeature;
            set
            {
                SetPropertyValue(ref selectedFeature, value);
                // A null feature skips PopulateRowSection, so derived overrides may assume
                // SelectedFeature is set.
                if (selectedFeature != null)
                {
                    PopulateRowSection();
                }
            }
        }

        public BaseNorledorFeatureViewModel()
        {
            // Created in the base constructor, so the service exists before any derived
            // constructor runs and before SupportedFeature can be assigned.
            norledorService = new NorledorService();
        }

        public NorledorService norledorService { get; set; }

        /// <summary>
        /// Get Selected Feature Data
        /// </summary>
        public NorledorFeature GetSelectedFeatureData(SupportedFeature supportedFeature)
        {
            NorledorFeature norledorFeature = null;
            try
            {
                if (supportedFeature != null)
                {
                    // The service returned for the ID is cast to INorledorFeatureService. If it is
                    // a different type, the cast throws and the catch below handles it.
                    norledorFeature = ((INorledorFeatureService)norledorService.GetFeatureService(supportedFeature.Id)).ReadInitialState();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, and the method then returns null.
                GlobalData.Instance.GetMessageLogger().Log(Applications.Core.LogLevel.ERROR, ex.StackTrace);
            }
            return norledorFeature;
        }

        /// <summary>
        /// No-op by default. Derived tabs override it to turn SelectedFeature's sections into
        /// panels.
        /// </summary>
        public virtual void PopulateRowSection()
        {
           
        }
    }
}
