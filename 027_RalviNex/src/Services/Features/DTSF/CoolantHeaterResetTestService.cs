/*
 * Captures the pulse-duration dropdown as the base class builds inputs, and lets the test start
 * only once that dropdown has a selection. The base PopulateInput builds each input, and the
 * override here keeps a reference to the dropdown whose Id matches the pulse-duration resource.
 * CheckStartPrecondition later reads that field, so it can pass only after the matching input has
 * been populated and an option has been selected in it.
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
    public class CoolantHeaterResetTestService : OTISDTSFService
    {
        private string ModuleName;
        /// <summary>
        /// Stays null until PopulateInput meets a dropdown with the matching Id; if several inputs
        /// match, the last one populated is the one kept.
        /// </summary>
        private EltaNia.Models.Feature.DTSF.DTSFDropdownInput CoolantHeaterResetPulseDuration;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CoolantHeaterResetTestService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            ModuleName = Resources.CoolantHeaterResetTestService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CheckStartPrecondition()
        {
            const string methodName = "CheckStartPrecondition";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.EnteringMethod, ModuleName, methodName, null, null, null), LogLevel.Trace);

            // The order of the checks matters: the base check runs first, and the null test on the
            // field guards the SelectedOption read. Any selected option passes, because its index
            // is not examined.
            var checkPrecondition = base.CheckStartPrecondition() && CoolantHeaterResetPulseDuration != null && CoolantHeaterResetPulseDuration.SelectedOption != null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.ExitingMethod, ModuleName, methodName, null,
                new ReturnValue { Type = nameof(Boolean), Value = checkPrecondition }, null), LogLevel.Trace);

            return checkPrecondition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            var methodName = "PopulateInput";

            // The argument list is built only when trace logging is enabled; the exit log below is
            // written without this guard.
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

            // The type test comes before the cast, so a non-dropdown input is returned unchanged
            // and is never compared by Id.
            if(dTSFInput is DTSFDropdownInput)
            {
                if ((dTSFInput as DTSFDropdownInput).Id == Resources.CoolantHeaterResetPulseDuration)
                    CoolantHeaterResetPulseDuration = dTSFInput as DTSFDropdownInput;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Resources.ExitingMethod, ModuleName, methodName, null, 
                new ReturnValue { Type = nameof(DTSFInput), Value = dTSFInput }, null), LogLevel.Trace);

            return dTSFInput;
        }
    }
}
