using System;
using System.Collections.Generic;
using Common;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Services;
using MetadataServices.Metadata;
using EltaNia.Services.DTSF;
using Common.Models;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// Feature service that gates the start on test-data access and resolves element enumeration
    /// text and unit mnemonics from a parameter's element metadata.
    /// </summary>
    public class OTISDTSFService : DTSFService
    {
        private readonly string _id;

        public OTISDTSFService(
            String featureId,
            IDataService dataService,
            IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            // The full runtime type name tags every log entry, so a derived class logs under its
            // own name.
            _id = GetType().FullName;
        }

        /// <summary>
        /// Check start precondition.
        /// </summary>
        /// <returns>
        /// True in case of checking is done.
        /// </returns>
        protected override bool CheckStartPrecondition()
        {
            var methodID = "check precondition";
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Resources.LOG_ENTERTYPE, _id, methodID), LogLevel.DEBUG);

            // Starts as allowed and is cleared only when access to test data is refused.
            Boolean checked_access = true;

            var telmerioDataService = this._dataService as TELMERIODataService;
            if (!telmerioDataService.AccessTo(SecurityDomain.TestData))
            {
                checked_access = false;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Resources.LOG_LEAVINGTYPE, _id, methodID,
                null, new ReturnValue { Type = Resources.BOOL_TYPE, Value = checked_access }), LogLevel.DEBUG);

            return checked_access;
        }

        /// <summary>
        /// Builds the string based on the element id and enumeration index.
        /// Primary use is for DTSFStart where the element id is in the format:
        /// <conversion source id>.<<conversion name>Conversion>..<<target enumID>>.SYSTEM
        /// The system ID is used to identify what the real element id we are looking for
        /// is in the metadata.
        /// </summary>
        /// <param name="id">
        /// Composed element ID in the format: <conversion source id>.<<conversion name>Conversion>..<<target enumID>>.SYSTEM
        /// </param>
        /// <param name="enumIndex">
        /// Enumeration index value used to select the enumeration itself
        /// </param>
        /// <returns>
        /// The newly formed string
        /// </returns>
        protected String GetElementEnumerationValue(IParameter parameter, String id, int enumIndex)
        {
            var methodID = "GetElementStringFromMetadata";

            // The argument list is built only when debug logging is on, so the list is not
            // allocated when that level is off.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>
                {
                    new Argument {Name = Resources.ARGS_PARAMETER, Value = parameter, Type = Resources.PARAMETER_TYPE}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.DEBUG, Resources.LOG_ENTERTYPE, _id, methodID, argsList),
                    LogLevel.DEBUG);
            }

            //Create Docstring
            String returnDocstring = string.Empty;
            //If no parameter, there is nothing in the metadata to check
            if (parameter.Properties.Elements != null)
            {
                //Check metadata to see this string exists; get singlestring
                var metaData = parameter.Properties.Elements.Find(bitPattern => bitPattern.Id == id);

                // When no element has this id, or the element list is null, the result stays an
                // empty string and the default error text is not used.
                if (metaData != null)
                {
                    //Check if there are enumerations
                    var enumeration = metaData.Enumerations?.Find(enumElem => enumElem.Key == enumIndex);
                    // This is also null when the element has no enumeration list, so both a
                    // missing list and an unknown index give the default error text.
                    if (enumeration != null)
                    {
                        //Look up translation
                        returnDocstring = this._metadataService.TranslationMetadata.Get(enumeration.Mnemonic, TargetMetadataType.REPORT);
                    }
                    else
                    {
                        //Look up DefError
                        returnDocstring = this._metadataService.TranslationMetadata.Get("DefStringError", TargetMetadataType.REPORT);
                    }
                }
            }

            // Unlike the entry message, the leaving message is built on every call, whether or not
            // debug logging is on.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG, Resources.LOG_LEAVINGTYPE, _id, methodID,
                    null, new ReturnValue { Type = Resources.STRING_TYPE, Value = returnDocstring }), LogLevel.DEBUG);

            return returnDocstring;
        }

        /// <summary>
        /// Builds the string of the unit mnemonics based on the element id.
        /// Primary use is for Requests where the element id is in the format:
        /// <conversion source id>.<<conversion name>Conversion>..<<target enumID>>.SYSTEM
        /// The system ID is used to identify what the real element id we are looking for
        /// is in the metadata.
        /// </summary>
        /// <param name="id">
        /// Composed element ID in the format: <conversion source id>.<<conversion name>Conversion>..<<target enumID>>.SYSTEM
        /// </param>
        /// <returns>
        /// The newly formed string
        /// </returns>
        protected String GetElementUnitMnemonic(IParameter parameter, String id)
        {
            var methodID = "GetElementUnitMnemonic";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>
                {
                    new Argument {Name = Resources.ARGS_PARAMETER, Value = parameter, Type = Resources.PARAMETER_TYPE},
                    new Argument {Name = Resources.ARGS_ELEMENTID, Value = id, Type = Resources.STRING_TYPE}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.DEBUG, Resources.LOG_ENTERTYPE, _id, methodID, argsList),
                    LogLevel.DEBUG);
            }

            // Stays empty when the element list is null or no element has this id.
            var returnUnitMnemonic = String.Empty;
            if (parameter.Properties.Elements != null)
            {
                //Check metadata to see this string exists; get UnitMnemonic
                var metaData = parameter.Properties.Elements.Find(bitPattern => bitPattern.Id == id);
                if (metaData != null)
                {
                    // A null mnemonic becomes an empty string, so callers get the same value for
                    // an element without a mnemonic as for a missing element.
                    returnUnitMnemonic = metaData.UnitMnemonic ?? string.Empty;
                }
            }

            // Logged on every path, including the empty result.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG, Resources.LOG_LEAVINGTYPE, _id, methodID,
                    null, new ReturnValue { Type = Resources.STRING_TYPE, Value = returnUnitMnemonic }), LogLevel.DEBUG);

            return returnUnitMnemonic;
        }
    }
}
