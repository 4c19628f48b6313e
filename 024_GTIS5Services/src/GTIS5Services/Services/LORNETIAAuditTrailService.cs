/*
 * Reads the audit trail from the data service and turns it into a list of display items. Read
 * looks up the AUDITTRAIL feature metadata, reads the parameter named by its ReadService and
 * returns the first result. getAuditTrailItems walks that parameter's records and fills an
 * AuditTrailItem from each record's leaves, chosen by the last two characters of the leaf id and
 * translated through the translation metadata. It then sorts the items by key-on time and numbers
 * them. Errors in either method are logged and rethrown as a DiagnosticException with the
 * GENERICEXCEPTION code.
 */
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using EltaNia.Services;
using EltaNia.Models;

namespace GTIS5Services.Services
{
    /// <summary>
    /// Handles Read requests from the ClassPackage
    /// </summary>
    public class LORNETIAAuditTrailService : AuditTrailService
    {
        /// <summary>The feature id this service is asked for by.</summary>
        public const string MODULEID = EltaNia.Models.Constants.Features.AuditTrail;

        private string _className;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataService"> Handles the Read Write Operations </param>
        /// <param name="metadataService"> Holds the Metadata for the AuditTrail Service </param>
        public LORNETIAAuditTrailService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = "LORNETIAAuditTrailService";
            // Feature type that Read passes to GetFeatureMetadata to find the audit trail
            // metadata.
            _featureType = "AUDITTRAIL";
        }

        /// <inheritdoc/>
        public override IParameter Read()
        {
            string methodName = "Read";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, null, null), LogLevel.DEBUG);
            }

            try

            {
                // The metadata's ReadService is the single parameter id requested from the data
                // service; if the metadata is null, this line throws and the catch below reports
                // it.
                AuditTrailMetadata _metadata = _metadataService.SystemMetadata.GetFeatureMetadata<AuditTrailMetadata>(_featureType);
                List<string> errors = null;
                IParameterGroup results = _dataService.Read(new List<string>() { _metadata.ReadService }, ref errors, ReadWriteFlags.None);
                if (results != null && results.Count > 0)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                        new ReturnValue() { Type = "IParameter", Value = results[0] }), LogLevel.DEBUG);
                    // Only the first parameter of the group is returned; any further ones are
                    // ignored.
                    return results[0];
                }
                else
                {
                    // This RESULTWASNULLOREMPTY exception is thrown inside the try, so the catch
                    // below replaces it and callers receive GENERICEXCEPTION with its message as
                    // ErrorDesc.
                    var ex = new DiagnosticException() { ErrorCode = (int)DiagnosticExceptionErrorCodes.RESULTWASNULLOREMPTY };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred - DiagnosticException", _className, methodName, null, null, ex), LogLevel.ERROR);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                var ex = new DiagnosticException();
                ex.ErrorCode = (int)DiagnosticExceptionErrorCodes.GENERICEXCEPTION;
                ex.ErrorDesc = e.Message;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred - DiagnosticException", _className, methodName, null, null, e), LogLevel.ERROR);
                throw ex;
            }
        }

        /// <inheritdoc/>
        public override List<AuditTrailItem> getAuditTrailItems()
        {
            string methodName = "getAuditTrailItems";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, null, null), LogLevel.DEBUG);
            }
            try
            {
                // Read throws rather than returning null on an empty result, so such failures
                // surface through the catch at the end of this method.
                IParameter parameterData = Read();
                List<AuditTrailItem> auditTrailItems = new List<AuditTrailItem>();
                if (parameterData != null)
                {
                    // Each element is one record and yields exactly one item; an element that is
                    // not ARRAYOFCOMPOSITES is added with no fields set.
                    foreach (ParameterValue element in parameterData.RawValueAs<ParameterValue>().Elements)
                    {
                        //Prepare Leafs
                        AuditTrailItem _item = new AuditTrailItem(null, null, null, null, null);
                        string toolNumber = null;
                        
                        if (element.Type == ValueDataType.ARRAYOFCOMPOSITES)
                        {
                            foreach (ParameterValue _leaf in element.Elements)
                            {
                                if (_leaf != null)
                                {
                                    // Leaves are told apart by the last two characters of their
                                    // id; for example, "REC_3" selects UserID. An id shorter than
                                    // two characters throws and fails the whole call, and suffixes
                                    // with no case here are ignored.
                                    string lastTwo = _leaf.Id.Substring(_leaf.Id.Length - 2);
                                    switch (lastTwo) {
                                        case "_1":
                                            toolNumber = _leaf.Value.ToString();
                                            var key = "ENUM_TOOL_ID_" + _leaf.Value.ToString();
                                            _item.ToolName = _metadataService.TranslationMetadata.Get(key);
                                            // A tool id whose translation equals the translation
                                            // of UNDEFINED sets both the tool name and the user
                                            // type to UNKNOWN; any other tool id marks a SOFTWARE
                                            // user.
                                            if (_item.ToolName.Equals(_metadataService.TranslationMetadata.Get("UNDEFINED")))
                                            {
                                                _item.UserType = _metadataService.TranslationMetadata.Get("UNKNOWN");
                                                _item.ToolName = _metadataService.TranslationMetadata.Get("UNKNOWN");
                                            }
                                            else {
                                                _item.UserType = _metadataService.TranslationMetadata.Get("SOFTWARE");
                                            }
                                            break;
                                        // The "_2" leaf takes its suffix from the tool number of
                                        // "_1", so it depends on "_1" arriving earlier in the same
                                        // record; otherwise the "0000" suffix is used.
                                        case "_2":
                                            _item.ToolID = GetToolID(_leaf.Value.ToString(), toolNumber);
                                            break;
                                        case "_3":
                                            _item.UserID = _leaf.Value.ToString();
                                            break;
                                        case "_4":
                                            _item.ToolFamily = _leaf.Value.ToString();
                                            var familyKey = "TOOL_FAMILY_" + _leaf.Value.ToString();
                                            _item.ToolFamily = _metadataService.TranslationMetadata.Get(familyKey);
                                            // A translated family name that contains an underscore
                                            // is replaced by the UNKNOWN translation.
                                            if (_item.ToolFamily.Contains("_"))
                                            {
                                                _item.ToolFamily = _metadataService.TranslationMetadata.Get("UNKNOWN");
                                            }
                                            break;
                                        case "_6":
                                            // The display value is formatted from seconds, while
                                            // the raw string is kept because the sort below orders
                                            // on it.
                                            _item.ECMTime = Conversions.GetTimeDisplayValue(_leaf.Value.ToString(), "s", "HHHHHH:MM:SS");
                                            _item.ECMKeyOnTimeRawValue = _leaf.Value.ToString();
                                            break;
                                        case "_7":
                                            _item.ECMRealTime = Conversions.GetRTCDisplayValue((_leaf.Value.ToString()), "second", "DD-MMM-YYYY,HH:MM:SS");
                                            // These three results of the RTC formatter are looked
                                            // up in the translation metadata; any other result is
                                            // shown as formatted.
                                            if (_item.ECMRealTime.Equals("NOTSET") || _item.ECMRealTime.Equals("NOTAVAILABLE") || _item.ECMRealTime.Equals("NOTAPPLICABLE"))
                                            {
                                                _item.ECMRealTime =  _metadataService.TranslationMetadata.Get(_item.ECMRealTime);
                                            }
                                            
                                            _item.RealTimeClockRawValue = _leaf.Value.ToString();
                                            break;
                                        case "_0":
                                            // The "_0" leaf holds a list of audit codes, and each
                                            // one becomes a code with its translated description.
                                            foreach (ParameterValue _rule in _leaf.Elements) {
                                                AuditTrailCode code = new AuditTrailCode(null, null);
                                                code.Code = _rule.Value.ToString();
                                                var codeKey = "AUDIT_CODE_" + _rule.Value.ToString();
                                                code.Description = new Applications.Core.DataModel.Message(_metadataService.TranslationMetadata.Get(codeKey), MessageType.Info);
                                                // A description that contains an underscore makes
                                                // the entry fall back to code "0" with the
                                                // AUDIT_CODE_0 description, so one code is still
                                                // added per rule element.
                                                if (code.Description.Text.Contains("_"))
                                                {
                                                    codeKey = "AUDIT_CODE_0";
                                                    code.Code = "0";
                                                    code.Description = new Applications.Core.DataModel.Message(_metadataService.TranslationMetadata.Get(codeKey), MessageType.Info);
                                                }
                                                _item.AuditTrailCodes.Add(code);
                                            }
                                            break;
                                            
                                    }
                                }
                            }
                        }

                        auditTrailItems.Add(_item);
                    }
                }

                //Sort the List in decending order of ECMKeyOnTimeRawValue
                if(auditTrailItems.Count > 0)
                {
                    // Raw key-on times that do not parse as a number, including null when no "_6"
                    // leaf was present, sort as double.MinValue and so come last; equal values
                    // keep their record order because OrderByDescending is stable.
                    auditTrailItems = auditTrailItems.OrderByDescending(item => double.TryParse(item.ECMKeyOnTimeRawValue, out double keyOnTime) ? keyOnTime : double.MinValue).ToList();
                    // Record numbers are assigned after sorting, so record 1 is the entry with the
                    // greatest key-on time (compared as a number).
                    for (int i = 0; i < auditTrailItems.Count; i++)
                    {
                        auditTrailItems[i].RecordNumber = ((i + 1).ToString());
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                    new ReturnValue() { Type = "List<AuditTrailItem>", Value = auditTrailItems }), LogLevel.DEBUG);
                return auditTrailItems;
            }
            catch (Exception e)
            {
                // Every failure, including a DiagnosticException from Read, is wrapped again as
                // GENERICEXCEPTION with the caught message.
                var ex = new DiagnosticException() { ErrorCode = (int)DiagnosticExceptionErrorCodes.GENERICEXCEPTION, ErrorDesc = e.Message};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred - DiagnosticException", _className, methodName, null, null, ex), LogLevel.ERROR);
                throw ex;
            }
        }

        #region Private Methods
        /// <summary>
        /// Return ToolID calculated from version number
        /// </summary>
        private string GetToolID(string numericToolVersion, string toolID)
        {
            string methodName = "GetToolID";
            
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>()
                {
                 new Argument(){Name="numericToolVersion",Value=numericToolVersion,Type="string"},
                 new Argument(){Name="toolID",Value=toolID,Type="string"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, arguments, null), LogLevel.DEBUG);
            }
            // The tool ID is the version as 8-digit uppercase hex followed by a four-character
            // suffix chosen by the tool number. For example, "255" with tool number "3" gives
            // "000000FF" + "E510" = "000000FFE510". A version that does not parse as UInt32, such
            // as "-1" or "", is returned unchanged with no suffix.
            string calculatedToolID = numericToolVersion;
            if (UInt32.TryParse(numericToolVersion,out var convertedVersion))
            {
                calculatedToolID = convertedVersion.ToString("X").PadLeft(8,'0');
                // The second parameter is compared as the tool number string taken from the "_1"
                // leaf; null or any unlisted value falls through to the "0000" suffix.
                if (toolID == "1" || toolID == "2")
                {
                    calculatedToolID = calculatedToolID + "CEC0";
                }
                else if(toolID == "3")
                {
                    calculatedToolID = calculatedToolID + "E510";
                }
                else if (toolID == "7" || toolID == "11" || toolID == "15")
                {
                    calculatedToolID = calculatedToolID + "2901";
                }
                else if (toolID == "16")
                {
                    calculatedToolID = calculatedToolID + "DAF0";
                }
                else
                {
                    calculatedToolID = calculatedToolID + "0000";
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                new ReturnValue() { Type = "string", Value = calculatedToolID }), LogLevel.DEBUG);
            return calculatedToolID;
        }

        #endregion
    }
}
