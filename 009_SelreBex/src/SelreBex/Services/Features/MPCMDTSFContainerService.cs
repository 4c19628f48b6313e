/*
 * Creates the DTSF service that handles a given id, and narrows a feature's supported DTSF list to
 * those usable with the current data service. GetService picks a concrete service class by
 * matching the id against each class's SERVICENAME constant. It builds a new instance on each
 * call, passing on the container's own data and metadata services. FilterDTSFs returns a new list
 * and leaves metadata.SupportedDTSFs itself untouched.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using DtsfBasic;
using DtsfExtended;
using MetadataServices.Metadata;
using SelreBex.Services.Features;
using System.Collections.Generic;

namespace SelreBex.Services.Features
{
    /// <inheritdoc />
    public class MPCMDTSFContainerService : DTSFContainerService
    {
        /// <summary>
        /// Holds the runtime type name used as the class name in every trace line this container
        /// writes.
        /// </summary>
        private string _className;
        /// <summary>
        /// Constructor for MPCMDTSFContainerService
        /// </summary>
        /// <param name="featureId">Id of the service</param>
        /// <param name="dataService">The data service</param>
        /// <param name="metadataService">The metadata service</param>
        public MPCMDTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = GetType().Name;
        }

        /// <inheritdoc />
        public override IDTSFService GetService(string id)
        {
            const string methodName = nameof(GetService);
            // Argument details are built only when trace is enabled; the result line in each
            // branch is written regardless.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "id", Value = id, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
            }

            IDTSFService result = null;
            // The case labels are the SERVICENAME constants, so each must be a distinct
            // compile-time string; two equal values would not compile.
            switch (id)
            {
                case DtsfGrid.DtsfGridFeature.SERVICENAME:
                    // Each created service gets the id as passed along with the container's
                    // _dataService and _metadataService, so it reads through the same data source
                    // that FilterDTSFs tests.
                    result = new DtsfGrid.DtsfGridFeature(id, _dataService, _metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "RetrieveControllerParamatersSettingError", _className, methodName, null, new ReturnValue { Value = result }, null), LogLevel.Trace);
                    return result;
                case DtsfGridService.SERVICENAME:
                    result = new DtsfGridService(id, _dataService, _metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "SetControllerInformationService", _className, methodName, null, new ReturnValue { Value = result }, null), LogLevel.Trace);
                    return result;
                case ExtendedDtsfService.SERVICENAME:
                    result = new ExtendedDtsfService(id, _dataService, _metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "SetFDBAIParametersService", _className, methodName, null, new ReturnValue { Value = result }, null), LogLevel.Trace);
                    return result;
                case BasicDtsfService.SERVICENAME:
                    result = new BasicDtsfService(id, _dataService, _metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "WriteSetParameters", _className, methodName, null, new ReturnValue { Value = result }, null), LogLevel.Trace);
                    return result;
                // Ids that match no constant, including null, get a plain DTSFService, so this
                // method never returns null.
                default:
                    result = new DTSFService(id, _dataService, _metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "DTSFService", _className, methodName, null, new ReturnValue { Value = result }, null), LogLevel.Trace);
                    break;
            }
            // Reached only from the default branch; every matched case returns inside the switch.
            return result;
        }

        /// <inheritdoc />
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            const string methodName = nameof(FilterDTSFs);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "metadata", Value = metadata } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
            }
            // Built fresh, so kept entries stay in the order they have in metadata.SupportedDTSFs,
            // and an empty source gives an empty list.
            List<SupportedDTSF> enabledDTSF = new List<SupportedDTSF>();

            // Filter DTSF not included to all application
            foreach (SupportedDTSF dtsf in metadata.SupportedDTSFs)
            {
                // Steps that carry FTIS data are kept only when the data service is an
                // CYLADORDataService. Steps without FTIS are always kept, whatever the data source.
                if (dtsf.FTIS != null)
                {
                    // An is check accepts any object whose runtime type is CYLADORDataService or
                    // derives from it.
                    if (_dataService is CYLADORDataService)
                    {
                        enabledDTSF.Add(dtsf);
                    }
                }
                else
                {
                    enabledDTSF.Add(dtsf);
                }

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, new ReturnValue { Value = enabledDTSF }, null), LogLevel.Trace);
            return enabledDTSF;
        }
    }
}
