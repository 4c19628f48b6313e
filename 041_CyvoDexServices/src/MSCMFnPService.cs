/*
 * Customizes the features-and-parameters screen for this product. It hides parameters that do not
 * apply to the selected platform, picks tooltips for coolant and VIN entries, and builds each
 * screen element with its adjustability, validation pattern and visibility. After a parameter
 * changes, it refreshes the parameters that parameter lists as impacted. The platform filter needs
 * a platform-type element among the available elements and compares translated UI texts rather
 * than IDs. Every override writes trace entries under the module name set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EltaNia.Models;
using EltaNia.Models.Feature;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Interfaces.DataSources;
using Common.Models;
using Common.Security;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using SimServices.Controls.FnP;
using EltaNia.Models.Metadata;
using EltaNia.Services;

namespace CyvoDex.Services
{
    /// <summary>
    /// Each override below replaces a step of FnPService; only GetTooltip falls back to the base
    /// implementation.
    /// </summary>
    public class MSCMFnPService : FnPService
    {

        private readonly string ModuleName;
        /// <summary>
        /// VIN-only validation pattern: a run of letters, digits or underscores at the end of the
        /// value. Other strings and numbers use the base class patterns chosen in CreateFnPElement.
        /// </summary>
        protected readonly string ValidationRegxForVIN = @"\w+$";

        public MSCMFnPService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // The module name is the declaring type name, a dot and a fixed key; it is used in all
            // trace messages here.
            ModuleName = ((MethodBase.GetCurrentMethod()).DeclaringType != null ? (MethodBase.GetCurrentMethod()).DeclaringType.Name : "reflectedType") +
                                    (GenericConstants.Dot + CyvoDexConstants.Key_1045);
        }

        /// <summary>
        /// This method performs product specific filters
        /// </summary>
        protected override IParameterGroup ApplyProductSpecificFilters(IParameterGroup availableElements)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodEntry, ModuleName, methodName), LogLevel.Trace);

            IParameterGroup parameters = new ParameterGroup();
            // The platform mode is the DisplayValue of the element whose DisplayName equals the
            // translated platform-type label. If there is no such element, mode is null.
            string mode = availableElements.FirstOrDefault((e) => e.DisplayName == _metadataService.TranslationMetadata.Get(MSCMAppConstants.PlatformType, TargetMetadataType.UI))?.DisplayValue;

            string[] parametersToFilter = null;

            //Based on the platform selected filter out unnecessary parameters
            if (mode == _metadataService.TranslationMetadata.Get(MSCMAppConstants.AutonomousPlatform, TargetMetadataType.UI))
            {
                parametersToFilter = new string[] { CyvoDexConstants.DEMAddress, CyvoDexConstants.FnPAddress, CyvoDexConstants.FnPAddress2, CyvoDexConstants.CheckEngineIndicatorStatus };
            }
            else if (mode == _metadataService.TranslationMetadata.Get(MSCMAppConstants.NonAutonomousPlatform, TargetMetadataType.UI))
            {
                parametersToFilter = new string[] { MSCMAppConstants.AutonomousMode, MSCMAppConstants.SemiAutonomousMode, MSCMAppConstants.CoordinatedMode, CyvoDexConstants.CoolantTempParam };
            }

            foreach (var item in availableElements)
            {
                // A null filter list, which results when mode matches neither text, keeps every
                // element. Otherwise elements are dropped by exact ID match, and the rest keep
                // their order.
                if ((parametersToFilter == null) || (!(Array.Exists(parametersToFilter, e => e == item.ID))))
                {
                    parameters.Add(item);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodExit, ModuleName, methodName, returnValue: new ReturnValue { Value = parameters, Type = CyvoDexConstants.Key_1046 }), LogLevel.Trace);

            return parameters;
        }

        /// <summary>
        /// Coolant always gets its own tooltip and VIN gets one only when there is an evaluation
        /// result. Everything else, including VIN with a null result, uses the base tooltip.
        /// </summary>
        protected override string GetTooltip(IFnPElement element, RuleEvaluationResult result)
        {
            if (element.Parameter.ID.Equals(CyvoDexConstants.CoolantTempParam))
            {
                return GetCoolantTooltip();
            }
            else if (element.Parameter.ID.Equals(CyvoDexConstants.VINParam) && result != null)
            {
                // A regex blocking rule on VIN is reported as an incorrect length; any other
                // blocking rule type is reported as an invalid VIN.
                if (result.BlockingRuleType == BlockingRuleType.Regex)
                {
                    return GetVINIncorrectLengthTooltip();
                }
                else
                {
                    return GetVINTooltip();
                }
            }
            else
            {
                return base.GetTooltip(element, result);
            }
        }

        private string GetCoolantTooltip()
        {
            return _metadataService.TranslationMetadata.Get(EltaNia.Models.EltaNiaConstants.FnPTooltipCoolantGauge, TargetMetadataType.UI);
        }

        private string GetVINIncorrectLengthTooltip()
        {
            return _metadataService.TranslationMetadata.Get(EltaNia.Models.EltaNiaConstants.FnPTooltipIncorrectLengthVIN, TargetMetadataType.UI);
        }

        private string GetVINTooltip()
        {
            return _metadataService.TranslationMetadata.Get(EltaNia.Models.EltaNiaConstants.FnPTooltipInvalidVIN, TargetMetadataType.UI);
        }

        /// <summary>
        /// [CreateFnPElement]
        /// </summary>
        /// <param name="elementMetadata"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected override FnPElement CreateFnPElement(FnPElementMetadata elementMetadata, IParameter parameter)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var methodParams = new List<Argument>{ new Argument {
                                                            Name = CyvoDexConstants.FnPElementMetadataArg,
                                                            Value = elementMetadata,
                                                            Type = CyvoDexConstants.Key_1047
                                                            },
                                                            new Argument {
                                                              Name = MSCMInterfaceServicesConstants.ParameterArg,
                                                              Value = parameter,
                                                              Type = CommonConstants.TypeResponse
                    }};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodEntry, ModuleName, methodName, methodParams), LogLevel.Trace);
            }

            // Element fields are set from the metadata and the current parameter reading.
            var returnValue = new FnPElement
            {
                Parameter = parameter,
                IsFeature = elementMetadata.Feature,
                DisplayECMValue = elementMetadata.DisplayValue,
                ECMValue = BuildECMValue(elementMetadata, parameter),

                Adjustable = parameter.ReadStatus.Status != Status.NotSupported && elementMetadata.Adjustable && _dataService.CommType != CommType.Sim && _dataService.CommType != CommType.Invalid,

                ValueValidationRegex = parameter.DataType == ValueDataType.StringType? (parameter.ID == CyvoDexConstants.VINParam ? ValidationRegxForVIN : ValidationRegxForStringDataType) :  ValidationRegxForNumericDataType,

                IsVisible = parameter != null && (parameter.ReadStatus.Status == Status.Passed || parameter.ReadStatus.Status == Status.NotSupported),
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodExit, ModuleName, methodName, returnValue: new ReturnValue { Type = CyvoDexConstants.Key_1048, Value = returnValue }), LogLevel.Trace);

            return returnValue;
        }

        protected override void RefreshImpactedParameters(FnPElement element)
        {
            string strMethodName = (MethodBase.GetCurrentMethod()).Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument> { new Argument { Name = CyvoDexConstants.Key_1049, Value = element, Type = CyvoDexConstants.Key_1048 } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodEntry, ModuleName, strMethodName, args), LogLevel.Trace);
            }

            // The properties list the IDs of parameters whose values depend on this element.
            ParameterProperties properties = element.Parameter.Properties;

            if (properties != null && properties.impactedParameters != null)
            {

                foreach (string impactedElement in properties.impactedParameters)
                {
                    // Each impacted item is refreshed from its metadata first, so the element
                    // fetched next holds the new reading.
                    RefreshFnPItem(GetFnPElementMetadata(impactedElement));

                    FnPElement fnpe = FeaturesAndParameters.Get(impactedElement) as FnPElement;

                    if (fnpe != null)
                    {
                        // The refreshed display value is copied to ECMValue. If the element is
                        // missing, is not an FnPElement, or has no display value, ECMValue keeps
                        // its old value.
                        if (fnpe.Parameter?.DisplayValue != null)
                        {
                            fnpe.ECMValue = fnpe.Parameter.DisplayValue;
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodExit, ModuleName, strMethodName, returnValue: null), LogLevel.Trace);
        }
    }
}
