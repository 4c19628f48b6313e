using Applications.Core;
using BaseServices.Helpers;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine.Enums;
using DiagnosticFrameworkStateMachine.Interface;
using DiagnosticFrameworkStateMachine.Models;
using MetadataServices;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// This class holds all the helper methods required to identify the system type.
    /// </summary>
    public class VehicleSystemIdentifierValidator
    {
        /// <summary>
        /// Header used for every log entry written by this class.
        /// </summary>
        private readonly string _logMsgHeader = Constants.TS_ClassName_VehicleSystemIdentifierValidator;

        #region Instance
        /// <summary>
        /// Property to access the instance variable.
        /// </summary>
        public static VehicleSystemIdentifierValidator Instance { get; private set; } = new Lazy<VehicleSystemIdentifierValidator>(() => new VehicleSystemIdentifierValidator()).Value;

        #endregion
        #region Constructor
        /// <summary>
        /// Private constructor for the Singleton pattern.
        /// </summary>
        private VehicleSystemIdentifierValidator() { }
        #endregion

        #region API methods
        /// <summary>
        /// Identifies the system type of the given controller using the provided communication service.
        /// </summary>
        /// <param name="controller">The controller to identify.</param>
        /// <param name="commService">The communication service to use for identification.</param>
        /// <param name="detectedIdentifier">The detected identifier of the controller, if any.</param>
        /// <param name="overrideIfUnableToIdentify">Identifier will be overridden of the identifier value is null, empty or whitespace.</param>
        /// <returns>A <see cref="SystemIdentifierMatchResult"/> value indicating the result of the identification.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when an unexpected condition is encountered.</exception>
        public SystemIdentifierMatchResult IdentifySystem(Controller controller, ICommService commService, out List<string> detectedIdentifier, bool overrideIfUnableToIdentify)
        {
            string _logMsg = Constants.MI_IdentifySystem;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, new List<Argument>() { new Argument() { Name = "controller", Value = controller },
                    new Argument() { Name = "overrideIfUnableToIdentify", Value = overrideIfUnableToIdentify } }), LogLevel.Verbose);
            }

            // Mismatched is the default result and is returned when the identifier list is empty.
            SystemIdentifierMatchResult overallIdentifierResult = SystemIdentifierMatchResult.Mismatched;
            detectedIdentifier = new List<string>();

            // ToUpper uses the current culture. Condition must be non-null, or this throws
            // NullReferenceException.
            switch (controller.Identifications.Condition.ToUpper())
            {
                case "ANY":
                    foreach (Identifier identifier in controller.Identifications.Identifiers)
                    {
                        // The second argument to Read is false here and in every other read in
                        // this class.
                        ParameterValue parameterValue = commService.Read(identifier.Id, false);

                        overallIdentifierResult = CompareIdentifier(identifier, parameterValue, overrideIfUnableToIdentify);

                        // The first Matched identifier stops the loop before its value is
                        // recorded, so detectedIdentifier holds only the values of the identifiers
                        // that failed to match.
                        if (overallIdentifierResult == SystemIdentifierMatchResult.Matched) { break; }

                        //Detected Identifier values
                        if (parameterValue is not null && parameterValue.Value is not null)
                            detectedIdentifier.Add(GetParameterValue(parameterValue.Value, parameterValue.Type).ToString());
                    }
                    break;

                case "ALL":
                    foreach (Identifier identifier in controller.Identifications.Identifiers)
                    {
                        ParameterValue parameterValue = commService.Read(identifier.Id, false);
                        overallIdentifierResult = CompareIdentifier(identifier, parameterValue, overrideIfUnableToIdentify);

                        //Detected Identifier values
                        if (parameterValue is not null && parameterValue.Value is not null)
                            detectedIdentifier.Add(GetParameterValue(parameterValue.Value, parameterValue.Type).ToString());

                        // Every identifier must match: one that does not decides, a later match does not undo it.
                        if (overallIdentifierResult == SystemIdentifierMatchResult.Mismatched) { break; }
                    }
                    break;

                // This setting means to get the CAN Response
                // Some systems do not respond to the PIDs in the range because the CAN address is out of range
                case "RESPONDPIDS":
                    // Only whether a read succeeds matters here; the value is never compared. The
                    // first identifier that answers makes the whole result Matched.
                    foreach (Identifier parameter in controller.Identifications.Identifiers)
                    {
                        if (commService.CheckParameterReadSuccess(parameter.Id, false))
                        {
                            overallIdentifierResult = SystemIdentifierMatchResult.Matched;
                            break;
                        }
                    }
                    break;

                default:
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_UNKNOWN_IDENTIFICATION_CONDITION, _logMsgHeader, _logMsg), LogLevel.Error);
                    // The unrecognised condition text becomes the exception's parameter name, so
                    // it shows up in the exception message.
                    throw new ArgumentOutOfRangeException(controller.Identifications.Condition);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg, returnValue: new ReturnValue() { Value = overallIdentifierResult, Type = "SystemIdentifierMatchResult" }), LogLevel.Verbose);

            return overallIdentifierResult;
        }

        /// <summary>
        /// Groups the provided systems by their identifiers.
        /// </summary>
        /// <param name="systems">The systems to group.</param>
        /// <returns>A dictionary mapping each group ID to a list of systems in that group.</returns>
        public Dictionary<int, List<IVehicleSystem>> GroupSystemsByIdentifiers(IEnumerable<IVehicleSystem> systems)
        {
            string _logMsg = Constants.MI_GroupSystemsByIdentifiers;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg), LogLevel.Verbose);

            Dictionary<int, List<IVehicleSystem>> identicalSystems = new Dictionary<int, List<IVehicleSystem>>();
            int groupId = 0;

            foreach (IVehicleSystem system in systems)
            {
                // Each system joins the first group whose first member has the same identification
                // setup. Otherwise it starts a new group with the next integer key, beginning at
                // 0. Order follows the input order.
                bool result = false;
                //Compare RequestID, RespondID, and Identifiers used are same or not
                //if result is different for all group and is the item add that to another group
                foreach (int group in identicalSystems.Keys)
                {
                    // Only the first member of a group is compared, so group membership depends on
                    // IsSameIdentifier holding between that member and each newcomer.
                    if (IsSameIdentifier(identicalSystems[group][0], system))
                    {
                        identicalSystems[group].Add(system);
                        result = true;
                        break;
                    }
                }

                if (!result)
                {
                    identicalSystems.Add(groupId, new List<IVehicleSystem> { system });
                    groupId++;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg, returnValue: new ReturnValue() { Value = identicalSystems, Type = "Systems grouped based on their Identifier type" }), LogLevel.Verbose);
            return identicalSystems;
        }

        /// <summary>
        /// Gets the matching system for the given identical systems and detected identifiers.
        /// </summary>
        /// <param name="identicalSystems">The list of identical systems.</param>
        /// <param name="detectedIdentifiers">The list of detected identifiers.</param>
        /// <returns>The id of the system matching the detected identifiers, or an empty string if there is none.</returns>
        public string GetMatchingSystemForTheIdentifier(List<IVehicleSystem> identicalSystems, List<string> detectedIdentifiers)
        {
            string _logMsg = Constants.MI_GetMatchingSystemForTheIdentifier;

            //Overall Logging will be of High Memory Usage because we have to serialize 13000 systems everytime.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = nameof(identicalSystems), Value = identicalSystems }
                                                                        , new Argument() {Name = nameof(detectedIdentifiers), Value = detectedIdentifiers } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            //If we do not have the detected Identifiers then we will fall back to use this
            if (detectedIdentifiers is null || detectedIdentifiers.Count <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_NO_DETECTED_IDENTIFIERS, _logMsgHeader, _logMsg,
                    returnValue: new ReturnValue() { Value = detectedIdentifiers, Type = "detectedIdentifiers" }), LogLevel.Verbose);

                return string.Empty;
            }

            //If we have the the detected Identifiers
            foreach (string detectedIdentifier in detectedIdentifiers)
            {
                IVehicleSystem matchedSystem = GetMatchingSystem(identicalSystems, detectedIdentifier);

                if (matchedSystem is not null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_MATCHING_SYSTEM_FOUND, _logMsgHeader, _logMsg,
                        returnValue: new ReturnValue() { Value = matchedSystem, Type = "Identified system matching the connected system" }), LogLevel.Verbose);

                    return matchedSystem.Id;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg), LogLevel.Verbose);
            return string.Empty;
        }

        /// <summary>
        /// Gets the matching system for the specified identifier from the specified collection of systems.
        /// </summary>
        /// <param name="systems">The collection of systems to search.</param>
        /// <param name="identifier">The identifier to match.</param>
        /// <returns>The matching system, or null if no system matches the identifier.</returns>
        private IVehicleSystem GetMatchingSystem(List<IVehicleSystem> systems, string identifier)
        {
            string _logMsg = Constants.MI_GetMatchingSystem;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = nameof(systems), Value = systems }
                                                                        , new Argument() {Name = nameof(identifier), Value = identifier } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            foreach (IVehicleSystem system in systems)
            {
                if (MatchesIdentifier(system, identifier))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_SYSTEM_MATCHED, _logMsgHeader, _logMsg,
                        returnValue: new ReturnValue() { Value = system, Type = "matched system" }), LogLevel.Verbose);

                    return system;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_NO_MATCHING_SYSTEM, _logMsgHeader, _logMsg), LogLevel.Verbose);
            return null;
        }

        /// <summary>
        /// Determines whether a given VehicleSystem matches the specified identifier.
        /// </summary>
        /// <param name="system">The VehicleSystem to compare with the identifier.</param>
        /// <param name="identifier">The identifier to compare with the VehicleSystem.</param>
        /// <returns>True if the VehicleSystem matches the identifier, otherwise false.</returns>
        private bool MatchesIdentifier(IVehicleSystem system, string identifier)
        {
            string _logMsg = Constants.MI_MatchesIdentifier;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = nameof(system), Value = system }
                                                                        , new Argument() { Name = "identifier", Value = identifier } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            // Only the first configured identifier decides, because every case returns. A system
            // with no identifiers never matches.
            foreach (Identifier systemIdentifier in system.Controller.Identifications.Identifiers)
            {
                // GREATER_THAN and LESS_THAN style rules are not handled here and fall to the
                // default, which gives false.
                switch (systemIdentifier.Type.ToUpper())
                {
                    case "MATCH":
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_MATCH_RESULT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = identifier.Equals(systemIdentifier.Value), Type = nameof(Boolean) }), LogLevel.Verbose);

                        return identifier.Equals(systemIdentifier.Value);

                    case "NOT_EQUAL":
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_NOT_EQUAL_RESULT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = !identifier.Equals(systemIdentifier.Value), Type = nameof(Boolean) }), LogLevel.Verbose);

                        return !identifier.Equals(systemIdentifier.Value);

                    case "CONTAINS":
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_CONTAINS_RESULT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = identifier.Contains(systemIdentifier.Value), Type = nameof(Boolean) }), LogLevel.Verbose);

                        // The detected value must contain the configured value. An empty
                        // configured value matches every identifier.
                        return identifier.Contains(systemIdentifier.Value);

                    case "STARTS_WITH":
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_STARTS_WITH_RESULT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = identifier.StartsWith(systemIdentifier.Value), Type = nameof(Boolean) }), LogLevel.Verbose);

                        return identifier.StartsWith(systemIdentifier.Value);

                    case "ENDS_WITH":
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_ENDS_WITH_RESULT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = identifier.EndsWith(systemIdentifier.Value), Type = nameof(Boolean) }), LogLevel.Verbose);

                        return identifier.EndsWith(systemIdentifier.Value);

                    default:
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_UNSUPPORTED_TYPE, _logMsgHeader, _logMsg), LogLevel.Error);
                        return false;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = false, Type = nameof(Boolean) }), LogLevel.Error);

            return false;
        }

        /// <summary>
        /// Compares a given Identifier with a ParameterValue to determine the identification result.
        /// </summary>
        /// <param name="identifier">The Identifier to compare with the ParameterValue.</param>
        /// <param name="parameterValue">The ParameterValue to compare with the Identifier.</param>
        /// <returns>A SystemIdentifierMatchResult that indicates the identification result.</returns>
        public SystemIdentifierMatchResult CompareIdentifier(Identifier identifier, ParameterValue parameterValue, bool overrideIfUnableToIdentify = false)
        {
            string _logMsg = Constants.MI_CompareIdentifier;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = "parameterVal", Value = parameterValue }
                                                                        , new Argument() { Name = nameof(identifier), Value = identifier }
                                                                        , new Argument() { Name = "overrideIfUnableToIdentify", Value = overrideIfUnableToIdentify } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            SystemIdentifierMatchResult identifierResult = SystemIdentifierMatchResult.Mismatched;

            // A failed read, meaning a null value, is a plain mismatch. The override flag is not
            // considered on this path.
            if (identifier is null || parameterValue is null)
                return identifierResult;

            // The configured value is parsed with the type reported by the read, not a type stored
            // on the identifier, so both sides reach the comparison as the same kind of object:
            // double for numeric types, string for String and Clob.
            object identifierValue = ParseIdentifierValue(identifier.Value, parameterValue.Type);
            // The read value is cast to double for numeric types, so a boxed value of any other
            // numeric type throws InvalidCastException here rather than comparing as unequal.
            object parameterVal = GetParameterValue(parameterValue.Value, parameterValue.Type);

            switch (identifier.Type.ToUpper())
            {
                case "MATCH":
                    identifierResult = AreEqual(parameterVal, identifierValue, parameterValue.Type, identifier, overrideIfUnableToIdentify);
                    break;

                case "NOT_EQUAL":
                    identifierResult = AreEqual(parameterVal, identifierValue, parameterValue.Type, identifier, overrideIfUnableToIdentify);
                    if (identifierResult == SystemIdentifierMatchResult.Mismatched) // Code needed for e16 play ground esc(SPN 5401) testing
                    {
                        identifierResult = SystemIdentifierMatchResult.Matched;
                    }
                    // A read equal to the configured value is the one NOT_EQUAL rejects.
                    else if (identifierResult == SystemIdentifierMatchResult.Matched)
                    {
                        identifierResult = SystemIdentifierMatchResult.Mismatched;
                    }
                    break;

                case "GREATER_THAN":
                    identifierResult = isGreater(parameterVal, identifierValue, parameterValue.Type);
                    break;

                case "LESS_THAN":
                    identifierResult = isLess(parameterVal, identifierValue, parameterValue.Type);
                    break;

                case "GREATER_THAN_OR_EQUAL_TO":
                    identifierResult = isGreaterOrEqual(parameterVal, identifierValue, parameterValue.Type);
                    break;

                case "LESS_THAN_OR_EQUAL_TO":
                    identifierResult = isLessorEqual(parameterVal, identifierValue, parameterValue.Type);
                    break;

                case "CONTAINS":
                    // These string rules cast the read value to string. A numeric type reaches
                    // here as a double and throws InvalidCastException.
                    string subString = (string)parameterVal;
                    identifierResult = checkOverrideIdentifier(identifier, subString.Contains((string)identifierValue), overrideIfUnableToIdentify, subString as string);
                    break;

                case "STARTS_WITH":
                    string startString = (string)parameterVal;
                    identifierResult = checkOverrideIdentifier(identifier, startString.StartsWith((string)identifierValue), overrideIfUnableToIdentify, startString);
                    break;

                case "ENDS_WITH":
                    string endString = (string)parameterVal;
                    identifierResult = checkOverrideIdentifier(identifier, endString.EndsWith((string)identifierValue), overrideIfUnableToIdentify, endString);
                    break;

                default:
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_UNSUPPORTED_TYPE, _logMsgHeader, _logMsg), LogLevel.Error);
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg,
                returnValue: new ReturnValue() { Value = identifierResult, Type = "identifierResult" }), LogLevel.Verbose);

            return identifierResult;
        }

        /// <summary>
        /// Checks if the given identifier is overrideable and if the result should be overridden, and returns the appropriate SystemIdentifierMatchResult.
        /// </summary>
        /// <param name="identifier">The identifier to check for overrideability.</param>
        /// <param name="result">The result to check for overrideability.</param>
        /// <param name="overrideIfUnableToIdentify">A flag indicating whether to override the result if the identifier is unable to identify.</param>
        /// <param name="subString">The string being overridden.</param>
        private SystemIdentifierMatchResult checkOverrideIdentifier(Identifier identifier, bool result, bool overrideIfUnableToIdentify, string subString)
        {
            SystemIdentifierMatchResult returnResult = result ? SystemIdentifierMatchResult.Matched : SystemIdentifierMatchResult.Mismatched;
            // Only a read that gives exactly "" counts as unable to identify. Whitespace or null
            // does not, and a null string would already have thrown in the caller's Contains,
            // StartsWith or EndsWith.
            if (overrideIfUnableToIdentify && identifier.Overrideable.Equals(Constants.SYSTEM_IDENTIFIER_OVERRIDEABLE, StringComparison.InvariantCultureIgnoreCase) && subString is "")
            {
                returnResult = SystemIdentifierMatchResult.MatchOverrode;
            }

            return returnResult;
        }
        
        /// <summary>
        /// Determines if two identified systems are the same based on their identifiers.
        /// </summary>
        /// <param name="identifiedPrimarySystem">The identified primary vehicle system.</param>
        /// <param name="primarySystemToBeIdentified">The primary vehicle system to be identified.</param>
        /// <returns>True if the two systems are the same based on their identifiers, false otherwise.</returns>
        private bool IsSameIdentifier(IVehicleSystem identifiedPrimarySystem, IVehicleSystem primarySystemToBeIdentified)
        {
            string _logMsg = Constants.MI_IsSameIdentifier;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = nameof(identifiedPrimarySystem), Value = identifiedPrimarySystem },
                    new Argument() {Name = nameof(primarySystemToBeIdentified), Value = primarySystemToBeIdentified } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            if (identifiedPrimarySystem is null || primarySystemToBeIdentified is null)
            { MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_SYSTEM_IS_NULL, _logMsgHeader, _logMsg), LogLevel.Error); return false; }

            //Condition matters only if the total identifiers used among the identified and to be identified system are same 
            if (identifiedPrimarySystem.Controller?.RequestCANID != primarySystemToBeIdentified.Controller?.RequestCANID ||
                identifiedPrimarySystem.Controller?.ResponseCANID != primarySystemToBeIdentified.Controller?.ResponseCANID ||
                identifiedPrimarySystem.Controller.Identifications?.Condition != primarySystemToBeIdentified.Controller.Identifications?.Condition)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_CAN_ID_OR_CONDITION_MISMATCH, _logMsgHeader, _logMsg), LogLevel.Error);
                return false;
            }

            Identification identifiedIdentifications = identifiedPrimarySystem.Controller.Identifications;
            Identification yetToBeIdentifiedIdentifications = primarySystemToBeIdentified.Controller.Identifications;

            // Systems without identifications, or with none listed, count as equal here and in the loop below.
            if (identifiedIdentifications?.Identifiers?.Count != yetToBeIdentifiedIdentifications?.Identifiers?.Count)
            { MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_IDENTIFIER_COUNT_MISMATCH, _logMsgHeader, _logMsg), LogLevel.Error); return false; }

            // Identifiers are compared position by position, so the same identifiers in a
            // different order count as different. Configured values are not compared, so systems
            // that differ only by value share a group.
            for (int i = 0; i < (identifiedIdentifications?.Identifiers?.Count ?? 0); i++)
            {
                if (identifiedIdentifications.Identifiers[i].Id != yetToBeIdentifiedIdentifications.Identifiers[i].Id ||
                    identifiedIdentifications.Identifiers[i].Type != yetToBeIdentifiedIdentifications.Identifiers[i].Type ||
                    identifiedIdentifications.Identifiers[i].Overrideable != yetToBeIdentifiedIdentifications.Identifiers[i].Overrideable)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_IDENTIFIER_MISMATCH, _logMsgHeader, _logMsg), LogLevel.Error);
                    return false;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg,
                returnValue: new ReturnValue() { Value = true, Type = nameof(Boolean) }), LogLevel.Error);

            return true;
        }
        #endregion

        #region Comparison Methods
        /// <summary>
        /// Parses the identifier value according to the specified value data type.
        /// </summary>
        /// <param name="value">Identifier value.</param>
        /// <param name="type">The value data type.</param>
        /// <returns>The parsed identifier value.</returns>
        private object ParseIdentifierValue(string value, ValueDataType type)
        {
            // This method logs under the IsSameIdentifier method name.
            string _logMsg = Constants.MI_IsSameIdentifier;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = "identifierValue", Value = value }
                                                                        , new Argument() { Name = nameof(type), Value = type } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            // Null or empty configured values skip parsing and come back unchanged, so a numeric
            // identifier with no configured value is compared as a string or null against a
            // double.
            if (value is not null && value != "")
            {
                switch (type)
                {
                    case ValueDataType.String:
                    case ValueDataType.Clob:
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_PARSED_STRING_VALUE, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = value, Type = "identifierValue" }), LogLevel.Verbose);
                        return Convert.ToString(value);

                    case ValueDataType.Byte:
                    case ValueDataType.Int:
                    case ValueDataType.Int16:
                    case ValueDataType.Int32:                    
                    case ValueDataType.Int64:
                    case ValueDataType.Long:
                    case ValueDataType.Short:
                    case ValueDataType.SI_Double:
                    case ValueDataType.SI_Float:
                    case ValueDataType.SI_Integer:
                    case ValueDataType.Double:
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_PARSED_NUMERIC_VALUE, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = value, Type = "identifierValue" }), LogLevel.Verbose);
                        return Convert.ToDouble(value);

                    default:
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LOG_UNSUPPORTED_TYPE, _logMsgHeader, _logMsg), LogLevel.Error);
                        throw new ArgumentException(Constants.EX_UNABLE_TO_PARSE_VALUE_DATA_TYPE, Constants.EX_PARAM);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_EXIT, _logMsgHeader, _logMsg,
                            returnValue: new ReturnValue() { Value = value, Type = "identifierValue" }), LogLevel.Verbose);

            return value;
        }

        /// <summary>
        /// Gets the actual parameter value according to the specified value data type.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="type">The value data type.</param>
        /// <returns>The actual parameter value.</returns>
        private object GetParameterValue(object parameterValue, ValueDataType type)
        {
            switch (type)
            {
                case ValueDataType.Byte:
                case ValueDataType.Int:
                case ValueDataType.Int16:
                case ValueDataType.Int32:
                case ValueDataType.Int64:
                case ValueDataType.Long:
                case ValueDataType.Short:
                case ValueDataType.SI_Double:
                case ValueDataType.SI_Float:
                case ValueDataType.SI_Integer:
                case ValueDataType.Double:
                    // Double is parsed on both sides, as ParseIdentifierValue does for the configured value.
                    return (double)parameterValue;

                case ValueDataType.String:
                    return (string)parameterValue;

                case ValueDataType.Clob:
                    // Clob data arrives as a byte array and becomes one string with each byte
                    // formatted by BYTE_FORMAT and joined with no separator. The CONTAINS,
                    // STARTS_WITH and ENDS_WITH rules then work on that text, and an empty array
                    // gives "".
                    return string.Concat(((byte[])parameterValue).Select(e => e.ToString(Constants.BYTE_FORMAT)));

                default:
                    throw new ArgumentException(Constants.EX_UNABLE_TO_PARSE_VALUE_DATA_TYPE, Constants.EX_PARAM);
            }
        }

        /// <summary>
        /// Checks if the parameter value is equal to the identifier value and sets the identification result.
        /// </summary>
        /// <param name="value1">The parameter value.</param>
        /// <param name="value2">The identifier value.</param>
        /// <param name="valueType">The value data type.</param>
        /// <param name="identifier">The identifier being compared.</param>
        /// <param name="overrideIfUnableToIdentify">Identifier will be overridden of the identifier value is null, empty or whitespace.</param>
        private SystemIdentifierMatchResult AreEqual(object value1, object value2, ValueDataType valueType, Identifier identifier, bool overrideIfUnableToIdentify)
        {
            string _logMsg = Constants.MI_AreEqual;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argument = new List<Argument>() { new Argument() { Name = nameof(value1), Value = value1 },
                new Argument() { Name = nameof(value2), Value = value2 },
                new Argument() { Name = nameof(valueType), Value = valueType },
                new Argument() { Name = nameof(identifier), Value = identifier },
                new Argument() { Name = nameof(overrideIfUnableToIdentify), Value = overrideIfUnableToIdentify }  };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_METHOD_ENTRY, _logMsgHeader, _logMsg, argument), LogLevel.Verbose);
            }

            SystemIdentifierMatchResult identifierResult = SystemIdentifierMatchResult.Mismatched;

            switch (valueType)
            {
                case ValueDataType.String:
                    // String equality ignores case here, while MatchesIdentifier compares detected
                    // identifiers with case-sensitive Equals.
                    if (((string)value1).Equals((string)value2, StringComparison.OrdinalIgnoreCase))
                        identifierResult = SystemIdentifierMatchResult.Matched;
                    // An empty read on an identifier flagged as overrideable yields MatchOverrode.
                    // This takes priority over a Matched result, so an empty configured value that
                    // matched "" still reports MatchOverrode.
                    if (overrideIfUnableToIdentify && identifier.Overrideable.Equals(Constants.SYSTEM_IDENTIFIER_OVERRIDEABLE, StringComparison.InvariantCultureIgnoreCase) && (string)value1 == "")
                    {
                        identifierResult = SystemIdentifierMatchResult.MatchOverrode;
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_STRING_COMPARISON_RESULT, _logMsgHeader, _logMsg,
                        returnValue: new ReturnValue() { Value = identifierResult, Type = "identifierResult" }), LogLevel.Verbose);
                    return identifierResult;

                default:

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, Constants.LOG_NUMERIC_COMPARISON_RESULT, _logMsgHeader, _logMsg,
                        returnValue: new ReturnValue() { Value = value1.Equals(value2), Type = nameof(Boolean) }), LogLevel.Verbose);

                    // Both sides are boxed doubles at this point, so Equals compares the numbers
                    // exactly. For example, 2.0 equals 2.0, but 0.1 + 0.2 does not equal 0.3.
                    if (!value1.Equals(value2))
                    { return SystemIdentifierMatchResult.Mismatched; }
                    return SystemIdentifierMatchResult.Matched;
            }
        }

        /// <summary>
        /// Checks if the parameter value is greater than the identifier value and sets the identification result.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="identifierValue">The identifier value.</param>
        /// <param name="valueType">The value data type.</param>
        private SystemIdentifierMatchResult isGreater(object parameterValue, object identifierValue, ValueDataType valueType)
        {
            switch (valueType)
            {
                // String types never satisfy an ordering rule; only numeric values are ordered.
                case ValueDataType.String:
                    return SystemIdentifierMatchResult.Mismatched;
                default:
                    // The unboxed double is compared with the parsed double. A string value, from
                    // an empty configured value, makes CompareTo throw ArgumentException.
                    if (((IComparable)parameterValue).CompareTo(identifierValue) <= 0)
                    {
                        return SystemIdentifierMatchResult.Mismatched;
                    }
                    return SystemIdentifierMatchResult.Matched;
            }
        }

        /// <summary>
        /// Checks if the parameter value is less than the identifier value and sets the identification result.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="identifierValue">The identifier value.</param>
        /// <param name="valueType">The value data type.</param>
        private SystemIdentifierMatchResult isLess(object parameterValue, object identifierValue, ValueDataType valueType)
        {
            switch (valueType)
            {
                case ValueDataType.String:
                    return SystemIdentifierMatchResult.Mismatched;
                default:
                    if (((IComparable)parameterValue).CompareTo(identifierValue) >= 0)
                    {
                        return SystemIdentifierMatchResult.Mismatched;
                    }
                    return SystemIdentifierMatchResult.Matched;
            }
        }

        /// <summary>
        /// Checks if the parameter value is greater than or equal to the identifier value and sets the identification result.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="identifierValue">The identifier value.</param>
        /// <param name="valueType">The value data type.</param>
        private SystemIdentifierMatchResult isGreaterOrEqual(object parameterValue, object identifierValue, ValueDataType valueType)
        {
            switch (valueType)
            {
                case ValueDataType.String:
                    return SystemIdentifierMatchResult.Mismatched;
                default:
                    if (((IComparable)parameterValue).CompareTo(identifierValue) < 0)
                    {
                        return SystemIdentifierMatchResult.Mismatched;
                    }
                    return SystemIdentifierMatchResult.Matched;
            }
        }

        /// <summary>
        /// Checks if the parameter value is less than or equal to the identifier value and sets the identification result.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="identifierValue">The identifier value.</param>
        /// <param name="valueType">The value data type.</param>
        private SystemIdentifierMatchResult isLessorEqual(object parameterValue, object identifierValue, ValueDataType valueType)
        {
            switch (valueType)
            {
                case ValueDataType.String:
                    return SystemIdentifierMatchResult.Mismatched;
                default:
                    if (((IComparable)parameterValue).CompareTo(identifierValue) > 0)
                    {
                        return SystemIdentifierMatchResult.Mismatched;
                    }
                    return SystemIdentifierMatchResult.Matched;
            }
        }
        #endregion
    }
}
