/*
 * Builds battery dashboard cards. Each entry of a mapping from numeric id to subsystem key becomes
 * one card, labelled with the translated module name, and is then filled with broadcast parameter
 * values for every field listed in the feature's metadata. Metadata and data come from the
 * services passed to the base class. Entry and return are logged at debug level, and any failure
 * is logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EltaNia.Models.Feature.BatteryDashboard;
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using BaseServices.Services;

namespace EltaNia.Services
{
    public class BatteryDashboardService : FeatureService, IBatteryDashboardService
    {
        private readonly string _classname;

        public BatteryDashboardService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _classname = GetType().Name;
            // The feature type set here selects which metadata ReadBatteryDashboard looks up.
            _featureType = EltaNia.FeatureType.BatteryDashboard;
        }

        public BatteryDashboardItems ReadBatteryDashboard(Dictionary<int, string> mappingIdToSubsystemId)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> parameters = new List<Argument>
                {
                    new Argument { Name = "ViewsCount", Value = mappingIdToSubsystemId?.Count, Type = "int" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, MessageCode.Entry, _classname, methodname, parameters), LogLevel.Debug);
            }

            try
            {
                var result = new BatteryDashboardItems
                {
                    Cards = new List<BatteryDashboardCard>()
                };

                var f = _metadataService.SystemMetadata.GetFeatureMetadata<BatteryDashboardMetadata>(_featureType);
                // Missing metadata raises error code 6 before the mapping is checked, so even a
                // null mapping fails when no metadata exists.
                if (f == null)
                {
                    throw new DiagnosticException { ErrorCode = 6 };
                }

                // A null mapping yields an empty card list instead of an error.
                if (mappingIdToSubsystemId == null)
                {
                    return result;
                }

                foreach (var item in mappingIdToSubsystemId)
                {
                    // The mapping value is a translation key, and its translated text becomes the
                    // card's module name.
                    var moduleName = _metadataService.TranslationMetadata.Get(item.Value);
                    result.Cards.Add(new BatteryDashboardCard()
                    {
                        ID = (uint)item.Key,
                        ModuleName = moduleName,
                        Values = new Dictionary<string, IParameter>(),
                    });
                }

                foreach (var field in f.Fields)
                {
                    // The broadcast values are keyed by card id. For example, with cards 1 and 2
                    // and a broadcast of {1: a, 9: b}, card 1 gets a, card 2 gets nothing and key
                    // 9 is dropped.
                    var mp = _dataService.ReadBroadcast(field.ParameterId);
                    if (mp != null)
                    {
                        foreach (var parameter in mp)
                        {
                            var card = result.Cards.FirstOrDefault(e => e.ID == parameter.Key);
                            if (card != null)
                            {
                                // Indexer assignment lets a later field with the same Id overwrite
                                // an earlier one instead of throwing.
                                card.Values[field.Id] = parameter.Value;
                            }
                        }
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, MessageCode.RetVal, _classname, methodname, returnValue: new ReturnValue { Type = "EltaNia.Models.Feature.BatteryDashboard.BatteryDashboardItems", Value = result }), LogLevel.Debug);
                return result;
            }
            catch (Exception e)
            {
                DiagnosticException exp = new DiagnosticException { ErrorCode = 0, ErrorDesc = e.Message };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageCode.Exception, _classname, methodname, exception: exp), LogLevel.Error);
                // A bare throw rethrows the original exception with its stack trace. The
                // DiagnosticException built above is only used for the log entry.
                throw;
            }
        }
    }
}
