/*
 * Tracks two environmental heater trigger dropdowns as the base class populates inputs. The test
 * may start only when both are present, both have a selection and at least one selects option
 * index 1. PopulateInput takes only dropdown inputs, routes them by uppercased Id into two fields
 * and returns each input unchanged. CheckStartPrecondition depends on those fields, so it can
 * succeed only after both matching inputs have been populated.
 */
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalviNex.Services.Features.DTSF
{
    public class HeaterControlTestService : OTISDTSFService
    {
        private string ModuleName;
        /// <summary>
        /// Null until a dropdown with the matching Id is populated; a later match replaces it.
        /// </summary>
        private EltaNia.Models.Feature.DTSF.DTSFDropdownInput HeaterEnvironmentalOneTrigger;
        private EltaNia.Models.Feature.DTSF.DTSFDropdownInput HeaterEnvironmentalTwoTrigger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeaterControlTestService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            ModuleName = Resources.HeaterControlTestService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CheckStartPrecondition()
        {
            const string methodName = "CheckStartPrecondition";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.EnteringMethod, ModuleName, methodName, null, null, null), LogLevel.Trace);

            // Both triggers need a selection, but only one of them has to be at index 1. For
            // example, indices 1 and 0 pass, while 0 and 0 fail. The base check is evaluated
            // first, and the null checks come before each SelectedOption and Index access.
            var checkPrecondition = base.CheckStartPrecondition()
                && HeaterEnvironmentalOneTrigger != null && HeaterEnvironmentalOneTrigger.SelectedOption != null
                && HeaterEnvironmentalTwoTrigger != null && HeaterEnvironmentalTwoTrigger.SelectedOption != null
                && (HeaterEnvironmentalOneTrigger.SelectedOption.Index == 1 || HeaterEnvironmentalTwoTrigger.SelectedOption.Index == 1);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.ExitingMethod, ModuleName, methodName, null,
                new ReturnValue { Type = nameof(Boolean), Value = checkPrecondition }, null), LogLevel.Trace);

            return checkPrecondition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            var methodName = "PopulateInput";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inputArguments = new List<Argument>
            {
                new Argument { Name = Resources.InputMetadata, Value = inputMetadata, Type = nameof(DTSFInputMetadata) },
                new Argument { Name = Resources.SectionMetadata, Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
            };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.EnteringMethod, 
                    ModuleName, methodName, inputArguments, null, null), LogLevel.Trace);
            }

            var dTSFInput = base.PopulateInput(inputMetadata, sectionMetadata);

            // Non-dropdown inputs skip the Id routing entirely, so the as-casts below never yield
            // null.
            if(dTSFInput is DTSFDropdownInput)
            {
                // The Id is uppercased before the comparison, so Ids that differ only in letter
                // case land in the same field. A case label can match only if its constant has no
                // lowercase letters, and ToUpper uses the current culture.
                switch (dTSFInput.Id.ToUpper())
                {
                    case Resources.HeaterEnvGeneratorOneTestCommand:
                        HeaterEnvironmentalOneTrigger = dTSFInput as DTSFDropdownInput;
                        break;
                    case Resources.HeaterEnvGeneratorTwoTestCommand:
                        HeaterEnvironmentalTwoTrigger = dTSFInput as DTSFDropdownInput;
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.ExitingMethod, ModuleName, methodName, null, 
                new ReturnValue { Type = nameof(DTSFInput), Value = dTSFInput }, null), LogLevel.Trace);

            return dTSFInput;
        }
    }
}
