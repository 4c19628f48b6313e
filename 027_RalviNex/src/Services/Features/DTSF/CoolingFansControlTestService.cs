/*
 * Tracks two dropdown inputs, one per cooling fan, as the base class populates them. The test may
 * start only when both inputs exist, both have a selection and at least one is set to option index
 * 1. PopulateInput returns each built input to the caller after routing it by Id into one of two
 * fields. CheckStartPrecondition reads both fields, so it fails until both inputs have been
 * populated.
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
    public class CoolingFansControlTestService : OTISDTSFService
    {
        /// <summary>
        /// Assigned through an as-cast, so an input with the fan-one Id that is not a dropdown
        /// leaves this null and the precondition false.
        /// </summary>
        private EltaNia.Models.Feature.DTSF.DTSFDropdownInput CoolingFanOne;
        private EltaNia.Models.Feature.DTSF.DTSFDropdownInput CoolingFanTwo;
        private string ModuleName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CoolingFansControlTestService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            ModuleName = Resources.CoolingFansControlTestService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CheckStartPrecondition()
        {
            const string methodName = "CheckStartPrecondition";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.EnteringMethod, ModuleName, methodName, null, null, null), LogLevel.Trace);

            // Example: fan one at index 0 and fan two at index 1 passes, while both at index 0
            // fails, as does any missing input or unselected option. The null checks come before
            // each Index read, so the chain cannot throw there.
            var checkPrecondition = base.CheckStartPrecondition() 
                && CoolingFanOne != null && CoolingFanOne.SelectedOption != null
                && CoolingFanTwo != null && CoolingFanTwo.SelectedOption != null
                && (CoolingFanOne.SelectedOption.Index == 1 || CoolingFanTwo.SelectedOption.Index == 1);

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
            
            // Case labels must be constants, so both resource members are compile-time strings.
            // The match is exact and case-sensitive, and an input with any other Id falls through,
            // since there is no default case.
            switch (dTSFInput.Id)
            {
                case Resources.CoolingFanOneTestCommand:
                    // A later input with the same Id overwrites the one stored earlier.
                    CoolingFanOne = dTSFInput as DTSFDropdownInput;
                    break;
                case Resources.CoolingFanTwoTestCommand:
                    CoolingFanTwo = dTSFInput as DTSFDropdownInput;
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.ExitingMethod, ModuleName, methodName, null, 
                new ReturnValue { Type = nameof(DTSFInput), Value = dTSFInput }, null), LogLevel.Trace);

            return dTSFInput;
        }
    }
}
