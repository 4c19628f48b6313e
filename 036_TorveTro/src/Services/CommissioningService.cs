/*
 * Forwards a commissioning feature's parameter values to the data service as one write, with
 * VERBOSE logging on entry and exit. The list of ids that the write returns is dropped, and any
 * exception is logged rather than thrown.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Interfaces;
using Common.Models;
using TorveTro.Factory;
using TorveTro.Services.Feature;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TorveTro.Services
{
    public class CommissioningService : NorledorFeatureService, ICommissioningServices
    {
        readonly string ClassName = nameof(CommissioningService);

        public CommissioningService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            // The feature id is also kept as the feature type for this service.
            _featureType = featureId;
        }

        public void WriteCommissioningData(Dictionary<string, object> values)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(values), Value = values, Type = EtType.Dictionary }
                };

                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                    args, logLevel: LogLevel.VERBOSE);
            }

            try
            {
                // An empty dictionary skips the write, so no controller call is made.
                if (values.Count > 0)
                {
                    (_dataService as NorledorDataService).Write(values, ReadWriteFlags.Default);
                }
            }
            catch (Exception ex)
            {
                // An exception from the write is logged at ERROR and swallowed, and the method
                // then returns normally after its exit log.
                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name, exception: ex, logLevel: LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                logLevel: LogLevel.VERBOSE);
        }
    }
}
