/*
 * Runs the thermal management test as a DTSF service built around four temperature inputs. As the
 * base class registers inputs, AddToRegisteredInputs keeps a reference to each of the four ids it
 * knows and gives it a validation pattern. CheckStartPrecondition then allows a start only if the
 * base precondition holds and all four inputs were captured and hold whole numbers. At least one
 * of those numbers must also lie in 0..100. Every one of the four inputs must therefore be
 * registered before the test can start.
 */
using EltaNia.Models.Feature.DTSF;
using Applications.Core;
using System;
using System.Collections.Generic;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// This Service class controls the Thermal Management Test procedure.
    /// </summary>
    public class ThermalManagementTestService : OTISDTSFService
    {
        /// <summary>
        /// Each of these four stays null until an input with the matching id is registered, which
        /// blocks the start precondition.
        /// </summary>
        private DTSFInput _TransMustCool;
        private DTSFInput _TransOverTemp;
        private DTSFInput _Engine1OverTemp;
        private DTSFInput _CoolTemp;

        /// <summary>
        /// Set from the runtime type, so a subclass logs under its own name.
        /// </summary>
        private readonly string ClassName;

        public ThermalManagementTestService(string featureId, BaseServices.Services.IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            ClassName = this.GetType().Name;
        }

        #region Service Overrides

        protected override bool CheckStartPrecondition()
        {
            const string methodName = nameof(CheckStartPrecondition);
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, string.Empty, ClassName, methodName));

            bool returnVal = false;
            // Any input that was never registered leaves returnVal false.
            if (base.CheckStartPrecondition() && _Engine1OverTemp != null && _CoolTemp != null && _TransMustCool != null && _TransOverTemp != null)
            {
                // Text that is empty or not an integer, for example "abc", fails the start check.
                if (int.TryParse(_TransMustCool.Text, out var TransMustCool) && int.TryParse(_TransOverTemp.Text, out var TransOverTemp) && int.TryParse(_Engine1OverTemp.Text, out var Engine1OverTemp) && int.TryParse(_CoolTemp.Text, out var CoolTemp))
                {
                    // Validating temperature values, at least one value must lie between 0 and 100
                    if ((Engine1OverTemp > -1 && Engine1OverTemp < 101) || (CoolTemp > -1 && CoolTemp < 101) || (TransMustCool > -1 && TransMustCool < 101) || (TransOverTemp > -1 && TransOverTemp < 101))
                    {
                        // For example, values -5, -10, 50 and -20 pass because 50 lies in 0..100,
                        // while -1, -2, -3 and -4 fail.
                        returnVal = true;
                    }
                }
            }

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, string.Empty, ClassName, methodName, returnValue: new Common.Models.ReturnValue { Type = typeof(bool).Name, Value = returnVal }));
            return returnVal;
        }

        protected override bool AddToRegisteredInputs(string id, DTSFInput input)
        {
            const string methodName = nameof(AddToRegisteredInputs);
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Common.Models.Argument> args = new List<Common.Models.Argument> { new Common.Models.Argument { Name = nameof(id), Value = id, Type = typeof(string).Name }, new Common.Models.Argument { Name = nameof(input), Value = input, Type = typeof(DTSFInput).Name } };
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, string.Empty, ClassName, methodName, args));
            }
            // An input is only captured when the base class accepts the registration.
            var retVal = base.AddToRegisteredInputs(id, input);
            if (retVal)
            {
                // Inputs with no ArgumentName are registered by the base but not captured here.
                if (input != null && !String.IsNullOrEmpty(input.ArgumentName))
                {
                    // Ids are compared in upper case, so "cool_temp" matches; an id outside these
                    // four cases is ignored.
                    switch (input.Id.ToUpper())
                    {
                        case "ENGINE1_OVER_TEMP":
                            _Engine1OverTemp = input;
                            // The pattern accepts 100 or an optional minus and one or two digits,
                            // that is -99..100: "-5" and "100" pass, while "101" and "-100" fail.
                            _Engine1OverTemp.ValidationRegex = @"^((100|[-]?\d{1,2}))$";
                            break;

                        case "COOL_TEMP":
                            _CoolTemp = input;
                            _CoolTemp.ValidationRegex = @"^((100|[-]?\d{1,2}))$";
                            break;

                        case "TRANS_MUST_COOL":
                            _TransMustCool = input;
                            _TransMustCool.ValidationRegex = @"^((100|[-]?\d{1,2}))$";
                            break;

                        case "TRANS_OVER_TEMP":
                            _TransOverTemp = input;
                            _TransOverTemp.ValidationRegex = @"^((100|[-]?\d{1,2}))$";
                            break;
                    }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, string.Empty, ClassName, methodName, returnValue: new Common.Models.ReturnValue { Type = typeof(bool).Name, Value = retVal }));
            return retVal;
        }

        #endregion Service Overrides
    }
}
