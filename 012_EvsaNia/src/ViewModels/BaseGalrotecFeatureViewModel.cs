/*
 * Base view model for one feature tab. Assigning SupportedFeature asks the current galrotecService
 * for that feature's service and reads its initial state into GalrotecFeature. A non-null
 * GalrotecFeature then calls the virtual PopulateRowSection, which derived tabs override to build
 * their rows. The constructor creates a private GalrotecService, and outside code may replace it
 * later. The read uses whichever service is assigned at the moment SupportedFeature is set.
 */
using Applications.Core;
using EvsaNia.Services.NonTorlalor.Galrotec;
using FendeDex.Models;
using FendeDex.Services.Feature;
using Common;
using Common.Models;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    public class BaseGalrotecFeatureViewModel : ViewModel
    {
        #region Fileds
        /// <summary>
        /// Backing field for SupportedFeature, the feature whose ID selects the service that
        /// GetSelectedFeatureData reads from.
        /// </summary>
        private SupportedFeature supportedFeature;
        /// <summary>
        /// Holds the data last read for the feature, or null when SupportedFeature is null.
        /// </summary>
        private GalrotecFeature galrotecFeature;

        private string _className = "BaseGalrotecFeatureViewModel";

        #endregion Fileds
        public BaseGalrotecFeatureViewModel()
        {
            // Each instance starts with its own service, so SupportedFeature can be set before a
            // shared service is assigned.
            galrotecService = new GalrotecService();
        }
        #region Property
        public SupportedFeature SupportedFeature
        {
            get
            {
                return supportedFeature;
            }
            set
            {
                SetPropertyValue<SupportedFeature>(ref supportedFeature, value);

                // Every assignment re-reads the initial state through the service. A null feature
                // clears GalrotecFeature.
                GalrotecFeature = GetSelectedFeatureData(supportedFeature);
            }
        }


        /// <summary>
        /// Data population for particular selcted feature
        /// </summary>
        public GalrotecFeature GalrotecFeature
        {
            get
            {
                return galrotecFeature;
            }
            set
            {
                SetPropertyValue<GalrotecFeature>(ref galrotecFeature, value);
                // Row population runs only for non-null feature data. Subclasses can assume
                // GalrotecFeature is set inside PopulateRowSection.
                if (galrotecFeature != null)
                {
                    PopulateRowSection();
                }
            }
        }
        #endregion Property

        #region Method
        /// <summary>
        /// Public and settable, so a container can swap in a shared service after construction.
        /// </summary>
        public GalrotecService galrotecService { get; set; }

        public GalrotecFeature GetSelectedFeatureData(SupportedFeature supportedFeature)
        {
            string methodName = "GetSelectedFeatureData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument
                    {
                        Name = "supportedFeature",
                        Value = supportedFeature,
                        Type = "SupportedFeature",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, argumentList, null), LogLevel.Trace);
            }
            GalrotecFeature galrotecFeature = null;

            if (supportedFeature != null)
            {
                // The service found for the ID is cast to IGalrotecFeatureService, so a service
                // that does not implement it throws InvalidCastException here.
                galrotecFeature = ((IGalrotecFeatureService)galrotecService.GetFeatureService(supportedFeature.Id)).ReadInitialState();
            }

            ReturnValue returnValue = new ReturnValue
            {
                Type = typeof(GalrotecFeature).Name,
                Value = galrotecFeature
            };

            // Unlike the entry trace, this line is not guarded by CanLogMsg, so the exit message
            // is built on every call.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, returnValue), LogLevel.Trace);
            return galrotecFeature;
        }

        /// <summary>
        /// Hook for derived tabs to build their rows from GalrotecFeature. It does nothing by
        /// default.
        /// </summary>
        public virtual void PopulateRowSection()
        { }
        #endregion Method

    }
}
