/*
 * Maps feature ids to feature service instances for this unit. Get reuses an instance cached per
 * id. Otherwise it builds the service for the id from the data and metadata services passed in
 * and, for most ids, stores it for later calls. Unknown ids are logged and rejected with an
 * ArgumentException. Each successful call logs its result, and its arguments too when Debug
 * logging is on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AccessoryInvertorServices.Services.Feature;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;

namespace FeatureFactories
{
    internal class FeatureServiceFactory
        : BaseFeatureFactory
    {
      /// <summary>
      /// Class tag placed in Get's log messages.
      /// </summary>
      private string _className;
      /// <summary>
      /// Cache of created services keyed by feature id, kept for the life of the factory, so a
      /// cached service keeps the data and metadata services it was first built with.
      /// </summary>
      private readonly Dictionary<string, IFeatureService> _featureServices;

      [MethodImpl(MethodImplOptions.NoInlining)]
    public FeatureServiceFactory(string workingDir)
      : base(workingDir)
    {
      this._className = "Accessory";
      this._featureServices = new Dictionary<string, IFeatureService>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
      public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
      {
        string msg = "Enter";
        // The argument list is built only when Debug messages would be written.
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
        {
          List<Argument> parameters = new List<Argument>();
          parameters.Add(new Argument()
          {
            Name = "featureId",
            Value = (object) featureId,
            Type = "String"
          });
          parameters.Add(new Argument()
          {
            Name = "IDataService",
            Value = (object) dataService,
            Type = "IDataService"
          });
          parameters.Add(new Argument()
          {
            Name = "IMetadataService",
            Value = (object) metadataService,
            Type = "IMetadataService"
          });
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Get", this._className, msg, parameters, (ReturnValue) null, (Exception) null), LogLevel.Debug);
        }
        IFeatureService featureService;
        // A cache hit ignores the dataService and metadataService passed in this call.
        if (this._featureServices.ContainsKey(featureId))
        {
          featureService = this._featureServices[featureId];
        }
        else
        {
          switch (featureId)
          {
            case "FC_Dataplate":
              featureService = (IFeatureService) new DataplateService(dataService, metadataService);
              this._featureServices.Add(featureId, featureService);
              break;
            case "FC_DTC":
              featureService = (IFeatureService) new AccessoryInvertorDTCService(dataService, metadataService);
              this._featureServices.Add(featureId, featureService);
              break;
            case "FC_FnP":
              featureService = (IFeatureService) new FnPService(dataService, metadataService);
              this._featureServices.Add(featureId, featureService);
              break;
            case "FC_CalibrationUpdateService":
              // The calibration service gets the factory's working directory and null for its web
              // service wrapper, decrypter and security metadata service.
              featureService = (IFeatureService) new AcceleraSpeedEcuCalibrationService(this._workingDirectory, dataService, metadataService, (WebServiceWrapper) null, (ICalFileDecrypter) null, (IAppSecurityMetadataService) null);
              this._featureServices.Add(featureId, featureService);
              break;
            case "FC_DML":
              featureService = (IFeatureService) new DMLService(dataService, metadataService);
              this._featureServices.Add(featureId, featureService);
              break;
            // The DTSF and install-code ids share one container type that takes the id. They are
            // not cached, so each call builds a new instance.
            case "FC_DTSF":
            case "FC_InstallCodes":
              featureService = (IFeatureService) new DTSFContainerService(featureId, dataService, metadataService);
              break;
            default:
              // The error is logged with no arguments or exception, so the failing id appears only
              // in the thrown message.
              MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Get", this._className, msg, (List<Argument>) null, (ReturnValue) null, (Exception) null), LogLevel.Error);
              throw new ArgumentException("No Feature Service with featureId " + featureId);
          }
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Get", this._className, msg, (List<Argument>) null, new ReturnValue()
        {
          Value = (object) featureService,
          Type = "IFeatureService"
        }, (Exception) null), LogLevel.Debug);
        return featureService;
        }
    }
}
