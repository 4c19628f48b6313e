/*
 * Provides password handling, routine execution and feature-support checks for the data service.
 * It works by reading parameters and running device routines through the comm service. Password
 * operations go through Execute. Execute turns a caller's name-to-value dictionary into routine
 * argument values using the comm service's routine properties, sends them through
 * CommService.Execute, and can follow a successful call with SaveChange. The supported-domain list
 * filled by ReadSupportedPassword is shared state: ReadEnabledPassword keeps only domains found in
 * it. SetUserPassword and ResetPassword judge success by re-reading that enabled list after their
 * routine has run. A successful validation or password set unlocks the domain with the supplied
 * password.
 */
using EltaNia.Services;
using EltaNia.Services.Comms;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine.Exceptions;
using MetadataServices;
using MetadataServices.Models;
using RalviNex.Services.Comms;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalviNex.Services
{
	/// <summary>
	/// This class provides the interfaces to perform data service operations such as reading, writing, routine executing and single shot
	/// </summary>
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService
	{
		#region Public_Method-Services

		/// <summary>
		/// Method to check the digital signature is supported
		/// </summary>
		/// <param name="timeoutMilliSeconds">The timeout milli seconds.</param>
		/// <returns>support or not</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDigitalSignatureSupported(
        short timeoutMilliSeconds = 500)
        {
            string methodName = nameof(IsDigitalSignatureSupported);
            // Entry arguments are built only when debug logging is enabled, which avoids the list
            // allocation otherwise; the exit line below is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = typeof(System.Int16).ToString()},
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }
            // Throws NullReferenceException when the comm service is not an TELMERIOCommService,
            // because the as-cast yields null.
            bool result = (CommService as RalviNex.Services.Comms.TELMERIOCommService).IsDigitalSignatureSupported(timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = result, Type = typeof(System.Boolean).ToString() }), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Method to check the TIS feature supported or not
        /// </summary>
        /// <param name="ftis">TIS object to check support</param>
        /// <returns>support or not</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsTISSupportedAndEnabled(FTIS ftis)
        {
            // NoInlining on the method keeps GetCurrentMethod reporting this method's own name
            // rather than that of a caller it could have been inlined into.
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "ftis", Value =ftis , Type = typeof(FTIS).ToString()}
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }

            // An ID outside _supportedTISIDs ends the check before any read. This early exit
            // writes an ERROR-level line and skips the debug exit line. The same test applies
            // again to every parent reached by the recursive call further down.
            if (!_supportedTISIDs.Contains(ftis.ID))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.WARN_EXCEPTION_IN_FUNCTION, LogClassName, methodName, returnValue: new ReturnValue() { Value = false, Type = typeof(bool).ToString() }), LogLevel.ERROR);
                return false;
            }

            IParameter enableParameter = null;
            bool tisSupport = false;
            // An enable parameter containing "ModbusCommService" holds two names separated by '|':
            // the first is read on a legacy device and the second otherwise. For example, "A|B"
            // reads A when IsLegacyTELMERIO is true and B when it is false. If the comm service is
            // not an IOTISCommService, nothing is read.
            if (ftis.EnableParameter.Contains("ModbusCommService"))
            {
                var parameters = ftis.EnableParameter.Split('|');
                IOTISCommService telmerioCommService = CommService as IOTISCommService;
                if (telmerioCommService != null)
                {
                    if (telmerioCommService.IsLegacyTELMERIO)
                        enableParameter = Read(parameters[0], ReadWriteFlags.CanUseCache);
                    else
                        enableParameter = Read(parameters[1], ReadWriteFlags.CanUseCache);
                }
            }
            else
            {
                enableParameter = Read(ftis.EnableParameter, ReadWriteFlags.CanUseCache);
            }
            // Defaults to enabled. A missing parameter, a null read or a status other than IOK all
            // leave 1.0, so only a successfully read zero disables the feature.
            double enabled = 1.0;
            if (enableParameter != null && enableParameter.ReadStatus.Status == Status.IOK)
            {
                // The dirty value of the read parameter is converted to double; any non-zero
                // value, such as 2.0, counts as enabled.
                enabled = GetDirtyValue((Parameter)enableParameter).ValueAs<double>();
            }

            // Once this node is enabled, support depends on the parent chain. A parent with a
            // blank enable parameter is judged by the base IsTISSupported, a parent with one is
            // checked recursively here, and a node without a parent is supported.
            if (enabled == 0.0)
            {
                tisSupport = false;
            }
            else if (ftis.Parent != null && string.IsNullOrWhiteSpace(ftis.Parent.EnableParameter))
            {
                tisSupport = base.IsTISSupported(ftis.Parent);
            }
            else if (ftis.Parent != null)
            {
                tisSupport = IsTISSupportedAndEnabled(ftis.Parent);
            }
            else
            {
                tisSupport = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = tisSupport, Type = typeof(bool).ToString() }), LogLevel.DEBUG);
            return tisSupport;
        }



        /// <summary>
        /// Read Supported Password
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ReadSupportedPassword()
        {
            string methodName = nameof(ReadSupportedPassword);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName), LogLevel.DEBUG);

            // The list is replaced before reading. If the read yields no group, no parameter or no
            // raw value, the supported list ends up empty instead of keeping earlier entries.
            _supportedPasswordTypesList = new List<SecurityDomain>();
            IParameter param = null;
            var faults = new List<string>();
            // Reads j8ZZEJSJy with CanUseConnection, unlike the CanUseCache reads used for TIS
            // enable parameters; the faults collected by Read are not inspected.
            IParameterGroup paramGroup = Read(new List<string>() { j8ZZEJSJy }, ref faults, ReadWriteFlags.CanUseConnection);
            if (paramGroup != null && paramGroup.Count > 0)
            {
                param = paramGroup[0];
            }

            ParameterValue passWordParamValue = null;
            if (param != null)
            {
                passWordParamValue = (param as Parameter).RawValue;
            }

            if (passWordParamValue != null)
            {
                // Each element of the raw value is one domain number, added in element order;
                // duplicates are added again.
                foreach (ParameterValue value in passWordParamValue.Elements)
                {
                    int result = -1;
                    // When parsing fails, TryParse sets result to 0 and overwrites the -1, so an
                    // element such as "x" is added as (SecurityDomain)0. The enum cast does not
                    // check that the number is a defined member.
                    int.TryParse(value.Value.ToString(), out result);
                    SecurityDomain domain = (SecurityDomain)result;
                    _supportedPasswordTypesList.Add(domain);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName), LogLevel.DEBUG);
        }


        /// <summary>
        /// Enabled password list
        /// </summary>
        /// <returns>Enabled password list</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<SecurityDomain> ReadEnabledPassword()
        {
            string methodName=nameof(ReadEnabledPassword);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName), LogLevel.DEBUG);

            // Replaced on each call, so the returned list reflects only this read. An exception
            // leaves it empty or partly filled, and the method still returns it.
            _enabledPasswordTypesList = new List<SecurityDomain>();
            try
            {
                var faults = new List<string>();
                IParameter param = null;
                IParameterGroup paramGroup = Read(new List<string>() { PUIEJgveK }, ref faults, ReadWriteFlags.CanUseConnection);

                // paramGroup is not null-checked here. A null result throws, and the outer catch
                // logs it, so the method returns an empty list.
                if (paramGroup.Count > 0)
                {
                    param = paramGroup[0];
                }

                ParameterValue passWordParamValue = null;
                if (param != null)
                {
                    passWordParamValue = (param as Parameter).RawValue;
                }

                if (passWordParamValue != null)
                {
                    foreach (ParameterValue value in passWordParamValue.Elements)
                    {
                        try
                        {
                            int result = -1;
                            // As in ReadSupportedPassword, an unparseable element becomes 0 before
                            // the cast.
                            int.TryParse(value.Value.ToString(), out result);
                            SecurityDomain domain = (SecurityDomain)result;
                            // Only domains already in _supportedPasswordTypesList are kept, so
                            // ReadSupportedPassword must have filled that list first. If the field
                            // is null, Contains throws for each element, and the inner catch logs
                            // each one, leaving the result empty.
                            if (_supportedPasswordTypesList.Contains(domain))
                            {
                                _enabledPasswordTypesList.Add(domain);
                            }
                        }
                        catch (Exception ex)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex), LogLevel.ERROR); 
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex1), LogLevel.ERROR); 
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = _enabledPasswordTypesList, Type = typeof(List<SecurityDomain>).ToString() }), LogLevel.DEBUG);
            return _enabledPasswordTypesList;
        }

        /// <summary>
        /// Waits a fixed 5000 ms, then runs routine RTN_034D_40 through Execute and reports success
        /// when the return code is 0. SaveChangesNeeded is left false in that call, so it does not
        /// trigger another SaveChange.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveChange(short timeoutMilliSeconds = 1000)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = typeof(short).ToString()},
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, System.Reflection.MethodInfo.GetCurrentMethod().Name, entryArguments), LogLevel.DEBUG);
            }
            System.Threading.Thread.Sleep(5000);
            bool result = Execute("RTN_034D_40").ReturnCode == 0;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, System.Reflection.MethodInfo.GetCurrentMethod().Name, returnValue: new ReturnValue() { Type = typeof(bool).ToString(), Value = result }), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Builds the routine's argument values from args and sends them through
        /// CommService.Execute. When SaveChangesNeeded is set, it then commits with SaveChange.
        /// With no routine properties or null args, the routine is sent with an empty argument
        /// dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            string methodName = nameof(Execute);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "id", Value = id, Type = typeof(string).ToString()},
                                      new Argument(){Name = "args", Value = args, Type = typeof(Dictionary<string,object>).ToString()},
                                      new Argument(){Name = "saveChangesNeeded", Value = SaveChangesNeeded, Type = typeof(bool).ToString()}
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }
            Dictionary<string, ParameterValue> routineArgumentsObject = new Dictionary<string, ParameterValue>();
            RoutineProperties routineProperties = (CommService as IOTISCommService)?.GetRoutineProperties(id);   // a demo comm service has no routine table
            if (routineProperties != null && args != null)
            {
                // Only VOLATILE input arguments are filled from args; arguments with any other
                // persistence are not added to routineArgumentsObject.
                foreach (RoutineArg routineArgument in routineProperties.InputArgs.FindAll(x => x.Properties.Persistence == (short)PersistenceType.VOLATILE))
                {
                    // For TEXT, BUFFER, CODED and BITMASK arguments, BuildInputArgParameterValue
                    // builds the value from every value in args, in the dictionary's enumeration
                    // order, starting at index 0. The loop then stops, so no later input argument
                    // is added.
                    if (ValueDataType.TEXT == routineArgument.Properties.DataType
                        || ValueDataType.BUFFER == routineArgument.Properties.DataType
                        || ValueDataType.CODED == routineArgument.Properties.DataType
                        || ValueDataType.BITMASK == routineArgument.Properties.DataType)
                    {
                        int index = 0;
                        ParameterValue currentArgumentValue = BuildInputArgParameterValue(routineArgument, ref index, args.Values.ToList<object>());
                        routineArgumentsObject.Add(routineArgument.Name, currentArgumentValue);
                        break;
                    }
                    else
                    {
                        // Looks the argument up by name in the same list, so with unique names
                        // this finds the current argument. Its value is taken from args by that
                        // name, and a missing key throws KeyNotFoundException out of Execute.
                        RoutineArg properties = routineProperties.InputArgs.Find((RoutineArg x) => x.Name == routineArgument.Name);
                        if (properties != null)
                        {
                            ParameterValue currentArgumentValue = new ParameterValue
                            {
                                Id = properties.Id,
                                Type = properties.Properties.DataType,
                                Value = args[properties.Name]
                            };
                            routineArgumentsObject.Add(routineArgument.Name, currentArgumentValue);
                        }
                    }
                }
            }
            // Runs even when routineProperties is null, in which case the argument dictionary is
            // empty.
            RoutineResponse routineResponse = CommService.Execute(id, routineArgumentsObject);
            // SaveChange runs only after a non-null response with return code 0 and only when
            // SaveChangesNeeded is set. If SaveChange fails, the routine's response is dropped and
            // replaced with IsSuccesful false and ReturnCode -1; a routine returning 0 followed by
            // a failed save gives the caller -1.
            if (((routineResponse?.ReturnCode == 0 ) && (SaveChangesNeeded))&& (!SaveChange()))
            {
                routineResponse = new RoutineResponse() { IsSuccesful = false ,ReturnCode= -1 };
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Type = typeof(RoutineResponse).ToString(), Value = routineResponse }), LogLevel.DEBUG);
            return routineResponse;
        }

        /// <summary>
        /// Validate Password
        /// </summary>
        /// <param name="domain">Password type</param>
        /// <param name="password">Supplied password</param>
        /// <returns>Validate result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePassword(int domain, string password)
        {
            string methodName = nameof(ValidatePassword);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                // The password is replaced by "***" in the entry log.
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "domain", Value = domain, Type = typeof(int).ToString()},
                                      new Argument(){Name = "passWord", Value = "***", Type = typeof(string).ToString()}
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }

            bool valid = false;
            try
            {
                // Execute matches the keys routineArg1 and passWord by name against the routine's
                // input arguments. For a text-like argument it instead passes all values in
                // enumeration order, domain first.
                Dictionary<string, object> dic=new Dictionary<string, object>();
                dic.Add("routineArg1", domain);
                dic.Add("passWord", password);
                RoutineResponse response = Execute(qVrQtVbSU,dic);
                // Only return code 0 unlocks the domain with the supplied password. A null
                // response throws here, and the catch turns that into false.
                if (response.ReturnCode == 0)
                {
                    UnLockSecurityDomain((SecurityDomain)domain, password);
                    valid = true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex), LogLevel.ERROR);
                valid = false;
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = valid, Type = typeof(bool).ToString() }), LogLevel.DEBUG);
            return valid;
        }


        /// <summary>
        /// Reset Password 
        /// </summary>
        /// <param name="PasswordTypeEnum">Password Type Enum</param>
        /// <returns>Reset result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ResetPassword(int PasswordTypeEnum)
        {
            string methodName = nameof(ResetPassword);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "PasswordTypeEnum", Value = PasswordTypeEnum, Type = typeof(int).ToString()}
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }

            bool result = false;
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("routineArg1", PasswordTypeEnum);
                // SaveChangesNeeded is true, so success also requires SaveChange, which waits 5000
                // ms before its commit routine.
                RoutineResponse response = Execute(P5gXXX81v,dic,true);
                // Success is confirmed against the device: the enabled list is re-read, and the
                // domain must no longer appear in it before the base class removes it. Because
                // ReadEnabledPassword drops unsupported domains, an unsupported domain also passes
                // this check.
                if (response.ReturnCode == 0 && !ReadEnabledPassword().Contains((SecurityDomain)PasswordTypeEnum))
                {
                    base.RemoveDisabledPassword((SecurityDomain)PasswordTypeEnum);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex),LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = result, Type=typeof(bool).ToString() }), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Set password for security domain
        /// </summary>
        /// <param name="PasswordType">Password type</param>
        /// <param name="password">Supplied password</param>
        /// <returns>Set password result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool SetUserPassword(int PasswordType, String password)
        {
            string methodName = nameof(SetUserPassword);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entryArguments = new List<Argument>()
                                  {
                                      new Argument(){Name = "PasswordType", Value = PasswordType, Type = typeof(int).ToString()},
                                      new Argument(){Name = "passWord", Value = "***", Type = typeof(string).ToString()}
                                  };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_ENTRY_IDENTIFIER, LogClassName, methodName, entryArguments), LogLevel.DEBUG);
            }
            bool result = false;
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                int domain = PasswordType;
                dic.Add("routineArg1", domain);
                dic.Add("passWord", password);

                // As in ResetPassword, a return code of 0 here also means SaveChange succeeded
                // after its 5000 ms wait.
                RoutineResponse response = Execute(yCY01bWmP, dic, true);
                // This is the reverse of ResetPassword's check: the domain must appear in the
                // freshly read enabled list, which holds only supported domains, before it is
                // unlocked with the new password.
                if (response.ReturnCode == 0 && ReadEnabledPassword().Contains((SecurityDomain)PasswordType))
                {
                    // A failure while unlocking is logged here and leaves result false, even
                    // though the routine and the save have already succeeded.
                    try
                    {
                        UnLockSecurityDomain((SecurityDomain)PasswordType, password);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex), LogLevel.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessageIDs.ERROR_UNKNOWN_EXCEPTION, LogClassName, methodName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessageIDs.METHOD_EXIT_IDENTIFIER, LogClassName, methodName, returnValue: new ReturnValue() { Value = result, Type = typeof(bool).ToString() }), LogLevel.DEBUG);
            return result;
        }
        #endregion Public_Method-Services
    }
}
