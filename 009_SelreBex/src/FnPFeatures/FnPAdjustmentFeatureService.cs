/*
 * Specializes two base services for one unit type. The adjustment feature service reads the build
 * version once, when it is constructed. On a restricted build it marks a fixed set of parameters
 * as not adjustable while their elements are created. Its WriteAdjustments writes every pending
 * adjustment to device RAM, maps the failed IDs to translated names and chooses a status from the
 * failure count. Unless every write failed, it then saves configuration, re-reads the adjusted
 * values and shows a key-cycle prompt before updating the elements. The system service supplies
 * its own feature factory and data service, and requests the extended diagnostic session after
 * opening and whenever the link reports Communicating.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using Common;
using Common.Exceptions;
using Common.Models;
using EltaNia.Services;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.FNP;
using MetadataServices.Models;
using MetadataServices.Services;
using MetadataServices.Metadata;
using CommServices.Services.Comms;
using BaseServices.Services.DialogService;
using EltaNia.Models;
using EltaNia.Models.Metadata;
using CommServices.Models;
using System.Diagnostics;
using Applications.Core;
using DiagnosticFrameworkStateMachine.Models;
using System.Threading;
using SelreBex.Factory;

namespace FnPFeatures
{
    class FnPAdjustmentFeatureService : FnPService
    {
        private string className;

        /// <summary>
        /// Parameter IDs that are forced non-adjustable on a restricted build; CreateFnPElement
        /// matches them by exact string equality against parameter.ID.
        /// </summary>
        private readonly List<string> lockedParameterIds;

        /// <summary>
        /// Build version strings that make this instance restricted; they are compared whole
        /// against the display value read in CheckBuildVersion.
        /// </summary>
        private readonly List<string> restrictedBuildVersions;

        /// <summary>
        /// Set only by CheckBuildVersion and cleared only by Shutdown, so it decides whether the
        /// locked list applies for the life of the instance.
        /// </summary>
        private bool isRestrictedBuild;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FnPAdjustmentFeatureService(IDataService dataService, IMetadataService metadataService)
           : base(dataService, metadataService)
        {
            this.lockedParameterIds = new List<string>
            {
                "TRNM_P",
                "TRNS_INST_PRESET",
                "TRV_TS_PCL_PRESET",
                "TRPEPS_SPD1_PRESET",
                "TRPEPS_NGR1_PRESET"
            };
            this.restrictedBuildVersions = new List<string>
            {
                "00A"
            };
            this.className = "CYLADORAdjustableFnPService";
            // Runs after the base constructor has stored the data service, so the build version is
            // read once per instance and never re-checked.
            this.CheckBuildVersion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckBuildVersion()
        {
            // The value is read from CalRAM and matched by exact equality, so any display value
            // not in the list leaves the flag false.
            if (this.restrictedBuildVersions.Contains(this._dataService.Read("PCM_BUILD_VERSION", ReadWriteFlags.CalRAM, true).DisplayValue))
            {
                this.isRestrictedBuild = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override FnPElement CreateFnPElement(FnPElementMetadata elementMetadata, IParameter parameter)
        {
            string msg = "CreateFnPElement";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = "elementMetadata",
                    Value = elementMetadata,
                    Type = "FnPElementMetadata"
                });
                list.Add(new Argument
                {
                    Name = "parameter",
                    Value = parameter,
                    Type = "IParameter"
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, list, null, null), LogLevel.Debug);
            }
            FnPElement fnPElement = base.CreateFnPElement(elementMetadata, parameter);
            // The base element is built first and then only narrowed: this check can turn
            // Adjustable off but never turns it on.
            if (this.isRestrictedBuild && this.lockedParameterIds.Contains(parameter.ID))
            {
                fnPElement.Adjustable = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, null, new ReturnValue
            {
                Value = fnPElement,
                Type = "FnPElement",
            }, null), LogLevel.Debug);
            return fnPElement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<FnPWriteAdjustmentResult> WriteAdjustments(bool resetFailedItems)
        {
            string msg = "WriteAdjustments";
            FnPWriteAdjustmentResult output;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "resetFailedItems",
                        Value = resetFailedItems,
                        Type = "bool"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, arguments, null, null), LogLevel.Debug);
            }
            output = new FnPWriteAdjustmentResult();
            try
            {
                // Write returns the IDs that failed to write; the status chosen below depends on
                // how many there are compared with the number of adjustments.
                IList<string> failedParameterIds = base._dataService.Write(base.Adjustments, ReadWriteFlags.DeviceRAM);
                if (failedParameterIds != null && failedParameterIds.Count > 0)
                {
                    foreach (string parameterId in failedParameterIds)
                    {
                        ParameterProperties parameterProperties = base._metadataService.SystemMetadata.GetParameterProperties<ParameterProperties>(parameterId);
                        if (parameterProperties != null)
                        {
                            string key = base._metadataService.TranslationMetadata.Get(parameterProperties.NameMnemonic, TargetMetadataType.TablesCategories);
                            // A null pending value becomes an empty string so that the enum branch
                            // can call ToString on it.
                            object value = ((base.Adjustments[parameterId] != null) ? base.Adjustments[parameterId] : string.Empty);
                            // Two parameters can translate to the same name; the first one keeps
                            // the entry and later ones are not added.
                            if (!output.FailedParameters.ContainsKey(key))
                            {
                                if (parameterProperties.DataType == ValueDataType.ENUM)
                                {
                                    // Enum failures store the text that GetEnumValue derives from
                                    // the raw value, not the raw value itself.
                                    string enumValue = this.GetEnumValue(value.ToString(), parameterProperties);
                                    output.FailedParameters.Add(key, enumValue);
                                }
                                else
                                {
                                    output.FailedParameters.Add(key, value);
                                }
                            }
                        }
                    }
                }
                // Example: with 5 adjustments, 0 failures gives Success, 5 failures gives Failure
                // and 2 failures gives PartialSuccess.
                if (failedParameterIds != null && failedParameterIds.Count == 0)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Information, "", this.className, msg, null, null, null), LogLevel.Information);
                    output.Status = WriteAdjustmentStatus.Success;
                }
                else if (failedParameterIds != null && failedParameterIds.Count == base.Adjustments.Count)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Information, "", this.className, msg, null, null, null), LogLevel.Information);
                    output.Status = WriteAdjustmentStatus.Failure;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Information, "", this.className, msg, null, null, null), LogLevel.Information);
                    output.Status = WriteAdjustmentStatus.PartialSuccess;
                }
                // Both Success and PartialSuccess go on to save, re-read and the key cycle; only a
                // total failure skips them.
                if (output.Status != WriteAdjustmentStatus.Failure)
                {
                    // Configuration is saved only when the data service also implements
                    // IAcceleraUDSDataService; other data services skip this step.
                    if (this._dataService is IAcceleraUDSDataService udsDataService)
                    {
                        await udsDataService.SaveConfigurationData();
                    }
                    List<string> readFailures = null;
                    List<string> parameterIDs = base.Adjustments.Where((KeyValuePair<string, object> pair) => pair.Key != null).Select((KeyValuePair<string, object> pair) => pair.Key).ToList();
                    // Re-reads every adjusted ID from CalRAM so that the cached values reflect
                    // what the unit now holds; readFailures is filled by the call but not examined
                    // here.
                    base._dataService.Read(parameterIDs, ref readFailures, ReadWriteFlags.CalRAM, true, default(CancellationToken));
                    try
                    {
                        // The prompt uses the data service's comm service and the key-cycle time
                        // DIDs that the data service reports.
                        await KeyCycleService.Instance.ShowKeyCycle((base._dataService as DataService).CommService, 30u, base._dataService.GetKeyCycleTimeParameterDIDs());
                    }
                    catch (Exception keyCycleEx)
                    {
                        // A key-cycle error only raises IsKeyCycleOperationFailed; the write
                        // status already chosen is kept.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "", this.className, msg, null, null, keyCycleEx), LogLevel.Warning);
                        output.IsKeyCycleOperationFailed = true;
                    }
                }
                // Runs for every status reached without an exception, so elements are updated with
                // the failed IDs and the caller's resetFailedItems choice.
                base.UpdateFnPElementsPostWrite(failedParameterIds.ToList(), resetFailedItems);
            }
            catch (DiagnosticException ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "", this.className, msg, null, null, ex), LogLevel.Warning);
                // Only this error code sets a status here; any other DiagnosticException leaves
                // Status as it was when the exception was thrown, or as the new result's initial
                // value.
                if (ex.ErrorCode == 17)
                {
                    output.Status = WriteAdjustmentStatus.FaultInUnit;
                }
            }
            catch (Exception generalEx)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "", this.className, msg, null, null, generalEx), LogLevel.Warning);
                // Any other exception, including one raised after a status was chosen, replaces
                // that status with Failure.
                output.Status = WriteAdjustmentStatus.Failure;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, null, new ReturnValue
            {
                Type = "TaskOutput",
                Value = output
            }, null), LogLevel.Debug);
            return output;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Shutdown()
        {
            base.Shutdown();
            // Clears the lock flag; because only the constructor sets it, this instance applies no
            // locks after shutdown.
            this.isRestrictedBuild = false;
        }
    }
}

namespace SelreBex.Services
{
    /// <summary>
    /// System service whose constructor supplies its own feature factory and data service, and
    /// which keeps the unit in the extended diagnostic session after connecting.
    /// </summary>
    public class CYLADORSystemService : SystemService
    {
        private string className;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CYLADORSystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            this.className = "CYLADORSystemService";
            // The factory and data service are built here, so the base class gets CYLADOR-specific
            // instances.
            this._featureFactory = new CYLADORFeatureServiceFactory(workingDir);
            // The data service is built on the comm service and its metadata service passed to the
            // base constructor; the casts in the methods below rely on this type.
            this._dataService = new CYLADORDataService(this._commService, this._commService.MetadataService, unitGroup);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string msg = "OpenService";
            ISystemConnectionResult output;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> list = new List<Argument>
                {
                    new Argument
                    {
                        Name = "controller",
                        Value = controller,
                        Type = "Controller"
                    },
                    new Argument
                    {
                        Name = "subSystemCommServices",
                        Value = subSystemCommServices,
                        Type = "Dictionary<string, ICommService>"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, list, null, null), LogLevel.Debug);
            }
            // The base open runs first, and the session request follows it on the same data
            // service.
            output = base.OpenService(controller, subSystemCommServices);
            (this._dataService as CYLADORDataService).GotoExtendedDiagnosticSession(2000);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, null, new ReturnValue
            {
                Value = output,
                Type = "ISystemConnectionResult",
            }, null), LogLevel.Debug);
            return output;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            string msg = "OnCommsServiceConnectionStatusChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = "e",
                    Value = e,
                    Type = "ECUConnectionStatus"
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, list, null, null), LogLevel.Debug);
            }
            // Only the Communicating status triggers the session request; every other status is
            // just logged.
            if (e == ECUConnectionStatus.Communicating)
            {
                (this._dataService as CYLADORDataService).GotoExtendedDiagnosticSession(2000);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "", this.className, msg, null, null, null), LogLevel.Debug);
        }
    }
}
