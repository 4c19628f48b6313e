/*
 * Chooses a data-link channel when a BP74E system is opened and then reports the features that
 * metadata lists for that channel. The constructor creates the feature factory and a data service
 * that shares the communications service and its metadata service. OpenService reads an optional
 * "DL_Channel" argument from the controller into a field before handing the connection to the base
 * service. GetSupportedFeatures later looks up the system metadata for the controller's system
 * type, finds the channel entry matching that field, and turns each of its feature IDs into a
 * SupportedFeature with a translated banner name.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Factory;
using BraviMex.Models;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BraviMex.Services.Diagnostic;

namespace BraviMex.Services
{
    /// <summary>
    /// Defines a system service.
    /// </summary>
    public class BP74ESystemService : SystemService, IBP74ESystemService
    {
        #region Private fields

        private string _className;
        /// <summary>
        /// Set in OpenService and read in GetSupportedFeatures, so the channel given at open time
        /// decides which metadata channel's features are reported.
        /// </summary>
        private BP74EEnumsAndConstants.DLChannel _dlChannel;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the BP74ESystemService class.
        /// </summary>
        /// <param name="commService">A communications service.</param>
        public BP74ESystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            _className = nameof(BP74ESystemService);
            _featureFactory = new BP74EFeatureServiceFactory(workingDir);
            // The data service reads through the same communications service and metadata service
            // that this system service uses.
            _dataService = new BP74EDataService(_commService, _commService.MetadataService, unitGroup);
        }

        #endregion

        #region BP74ESystemService

        /// <summary>
        /// Opens a BP74E system.
        /// </summary>
        /// <param name="controller">A controller object.</param>
        /// <param name="subSystemCommServices">A dictionary of available sub-system communications services.</param>
        /// <returns>System connection result and status.</returns>
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string methodName = "OpenService";
            // The argument list and log message are built only when debug logging is on, so normal
            // opens skip that work.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "controller", Value = controller, Type = "Controller" },
                    new Argument() { Name = "subSystemCommServices", Value = subSystemCommServices, Type = "Dictionary" }
                };

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, ReflectionInfo.GetCurrentLocation(), _className, methodName, args, null), LogLevel.Debug);
            }

            // Without a DL_Channel argument, _dlChannel keeps its earlier value, which on
            // first open is the enum default.
            if (controller.AdditionalArgs != null && controller.AdditionalArgs.ContainsKey("DL_Channel"))
            {
                string dlChannel = controller.AdditionalArgs["DL_Channel"];
                // Equals here is ordinal and case-sensitive, so "DL3" selects DL3, while "dl3",
                // "DL4" or any other text falls through to DL6.
                if (dlChannel.Equals("DL3"))
                {
                    _dlChannel = BP74EEnumsAndConstants.DLChannel.DL3;
                }
                else if (dlChannel.Equals("DL5"))
                {
                    _dlChannel = BP74EEnumsAndConstants.DLChannel.DL5;
                }
                else
                {
                    _dlChannel = BP74EEnumsAndConstants.DLChannel.DL6;
                }
            }

            // The channel field is updated before the base open runs.
            return base.OpenService(controller, subSystemCommServices);
        }

        /// <summary>
        /// Gets supported features.
        /// </summary>
        /// <returns>A list of supported features.</returns>
        public override List<SupportedFeature> GetSupportedFeatures()
        {
            List<SupportedFeature> supportedFeatures = new List<SupportedFeature>();

            // Read the system metadata
            var systemGroupMetadata = _commService.MetadataService.SystemMetadata.GetSystemMetadata<BP74ESystemProperties>(_controller.SystemType.ToString());
            // If the system metadata, its channel list or a matching channel is missing, the list
            // stays empty.
            if (systemGroupMetadata != null && systemGroupMetadata.Channels != null)
            {
                // Matching uses the enum member's name, so DL5 matches only a channel whose Id is
                // exactly "DL5".
                BP74EChannelProperties channel = systemGroupMetadata.Channels.Find(x => x.Id == _dlChannel.ToString());
                if (channel != null && channel.SupportedFeatures != null)
                {
                    foreach (string feature in channel.SupportedFeatures)
                    {
                        SupportedFeature supportedFeature = new SupportedFeature
                        {
                            Id = feature,
                            Name = _commService.MetadataService.TranslationMetadata.Get(("BANNER_" + feature).ToUpper(), TargetMetadataType.EngineeringDescription)
                        };
                        supportedFeatures.Add(supportedFeature);
                    }
                }
            }
            return supportedFeatures;
        }
        #endregion
    }
}
