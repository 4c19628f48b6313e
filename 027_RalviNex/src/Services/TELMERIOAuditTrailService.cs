/*
 * Turns the audit trail read from the unit into a sorted list of display items. Read looks up the
 * audit trail feature metadata under the feature type set in the constructor, reads the one named
 * service through the data service, and returns the first parameter it yields. getAuditTrailItems
 * calls Read, walks each group record, fills an AuditTrailItem from its elements using translation
 * lookups, then sorts the items by key-on time and numbers them. GetToolID formats the raw tool ID
 * as hex text and adds a suffix chosen by the translation key of the tool number seen earlier in
 * the same record. Errors in Read and getAuditTrailItems are logged and rethrown as
 * DiagnosticException with code 0.
 */
using EltaNia.Models.Metadata;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using LogLevel = Applications.Core.LogLevel;

namespace RalviNex.Services
{
    /// <summary>
    /// TELMERIOAuditTrailService object.
    /// </summary>
    public class TELMERIOAuditTrailService : AuditTrailService
    {
        /// <summary>
        /// Class label written into this service's log messages.
        /// </summary>
        private string _className = "TELMERIOAuditTrailService";

        /// <summary>
        /// Initializes a new instance of the <see cref="TELMERIOAuditTrailService"/> class.
        /// </summary>
        /// <param name="dataService"></param>
        /// <param name="metadataService"></param>
        public TELMERIOAuditTrailService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // Read uses this value as the key for the feature metadata, so it has to be set here
            // before Read can run.
            _featureType = "AuditTrail";
        }

        /// <summary>
        /// Read the data from the data service and returns the parameter.
        /// </summary>
        /// <returns>Parameter object with the audit trail data.</returns>
        public override IParameter Read()
        {
            string methodName = "Read";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INF))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INF, "Executing function", _className, methodName, null), LogLevel.INF);
            }
            // Stays null until a parameter group with at least one entry comes back.
            IParameter auditTrailData = null;
            try
            {
                // The metadata names the service that holds the audit trail.
                AuditTrailMetadata auditTrailMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<AuditTrailMetadata>(_featureType);

                List<string> faultService = null;
                // Only one service is requested, so the count check below holds exactly when that
                // service failed.
                List<string> serviceNames = new List<string>() { auditTrailMetadata.ReadService };

                // The data service fills faultService through the ref argument with the services
                // it could not read.
                IParameterGroup readParameterBlanks = _dataService.Read(serviceNames, ref faultService, ReadWriteFlags.None);

                // When every requested service failed, Read returns null without logging a return
                // value, and getAuditTrailItems passes that null on to its caller.
                if (faultService.Count == serviceNames.Count)
                {
                    return null;
                }

                // Only the first parameter of the group is used; any further entries are ignored.
                if (readParameterBlanks != null && readParameterBlanks.Count > 0)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INF, "Returning value", _className, methodName,
                            null,
                            new ReturnValue
                            {
                                Type = "Parameter",
                                Value = ((IReadOnlyParameterGroup)readParameterBlanks)[0],
                            }), LogLevel.INF);

                    auditTrailData = ((IReadOnlyParameterGroup)readParameterBlanks)[0];
                }
                else
                {
                    // An empty or null group is reported with error code 6.
                    DiagnosticException excep = new DiagnosticException() { ErrorCode = 6 };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERR,
                                                                         "Logical error occured.",
                                                                         _className,
                                                                         methodName,
                                                                         null,
                                                                         null,
                                                                         excep), LogLevel.ERR);
                    throw excep;
                }
            }
            catch (Exception e)
            {
                // Every exception raised in the try ends here, including the code 6 one thrown
                // above, and leaves as a new DiagnosticException with code 0 carrying the original
                // message.
                DiagnosticException diagEx = new DiagnosticException();
                diagEx.ErrorCode = 0;
                diagEx.ErrorDesc = e.Message;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERR,
                                                                     "Logical error occured.",
                                                                     _className,
                                                                     methodName,
                                                                     null,
                                                                     null,
                                                                     e), LogLevel.ERR);
                throw diagEx;
            }

            return auditTrailData;
        }

        /// <summary>
        /// Gets the audit trail items.
        /// </summary>
        /// <returns>AuditTrailItem list.</returns>
        public override List<AuditTrailItem> getAuditTrailItems()
        {
            string methodName = "getAuditTrailItems";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INF))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INF, "Executing function", _className, methodName, null), LogLevel.INF);
            }
            try
            {
                //Get the parameter
                IParameter auditTrailData = Read();
                // The list is filled in read order first and sorted afterwards.
                List<AuditTrailItem> result = new List<AuditTrailItem>();
                if (auditTrailData != null)
                {
                    // The raw value is a tree: each top-level element is one audit record and its
                    // own elements are the record's fields.
                    ParameterValue auditTrailData1 = auditTrailData.RawValueAs<ParameterValue>();

                    foreach (ParameterValue param in auditTrailData1.Elements)
                    {
                        // toolKey is reset for each record, so a tool ID only takes the key of a
                        // tool number from the same record.
                        AuditTrailItem atItem = new AuditTrailItem();
                        string toolKey = null;
                        // A record that is not a group still adds an item below, holding only what
                        // the AuditTrailItem constructor sets.
                        if (param.Type == ValueDataType.Group)
                        {
                            foreach (ParameterValue atBlank in param.Elements)
                            {
                                // Null fields are skipped; fields with an Id not named below leave
                                // the item unchanged.
                                if (atBlank == null)
                                {
                                    continue;
                                }
                                switch (atBlank.Id)
                                {
                                    case "AuditTrailToolNumber":
                                        atItem.ToolName = atBlank.Value.ToString();
                                        // Example: tool number 2 gives the key "CVNtoolID2", which
                                        // is both looked up for the name and handed to GetToolID.
                                        string cvnPrefix = "CVNtoolID" + atBlank.Value.ToString();
                                        // The raw tool number is replaced by its translation under
                                        // the "CVNtoolID" + number key. GetToolID switches on this
                                        // key, so the tool number must be read before the tool ID
                                        // within a record.
                                        toolKey = cvnPrefix;
                                        atItem.ToolName = _metadataService.TranslationMetadata.Get(cvnPrefix, TargetMetadataType.SYS);

                                        // When the tool name's translation equals the
                                        // "unknownTool" text, the record is shown as a service
                                        // tool and both name and user type take the service tool
                                        // label.
                                        if (atItem.ToolName.Equals(_metadataService.TranslationMetadata.Get("unknownTool", TargetMetadataType.SYS)))
                                        {
                                            atItem.UserType = _metadataService.TranslationMetadata.Get("ServiceToolLabel", TargetMetadataType.SYS);
                                            atItem.ToolName = _metadataService.TranslationMetadata.Get("ServiceToolLabel", TargetMetadataType.SYS);
                                        }
                                        else
                                        {
                                            atItem.UserType = _metadataService.TranslationMetadata.Get("StandardToolLabel", TargetMetadataType.SYS);
                                        }

                                        continue;
                                    case "AuditTrailToolID":
                                        // This uses the key of the tool number read before it; if
                                        // the tool ID element comes first in the record, the key
                                        // is still null and the suffix falls to the default case.
                                        atItem.ToolID = GetToolID(atBlank.Value.ToString(), toolKey);
                                        continue;
                                    case "AuditTrailUserID":
                                        atItem.UserID = atBlank.Value.ToString();
                                        continue;
                                    case "AuditTrailEventTime":
                                        // The raw value is kept alongside the display text because
                                        // the final sort orders by the raw value.
                                        atItem.ECMTime = Common.Models.Conversions.GetTimeDisplayValue(atBlank.Value.ToString(), "Engine Running Time", "RTNotSet");
                                        atItem.ECMKeyOnTimeRawValue = atBlank.Value.ToString();
                                        continue;
                                    case "AuditTrailRealTimeClock":
                                        // The raw clock value is turned into display text using
                                        // the given format names; three marker results signal
                                        // values that cannot be shown as a date.
                                        atItem.ECMRealTime = Common.Models.Conversions.GetRTCDisplayValue(atBlank.Value.ToString(), "ISO8601", "yyyy-MM-dd HH:mm:ss");
                                        // Only those marker results are swapped for their
                                        // translated text; any other text is kept as produced.
                                        if (atItem.ECMRealTime.Equals("ZeroInvalid") || atItem.ECMRealTime.Equals("AllFFDefault") || atItem.ECMRealTime.Equals("Invalid"))
                                        {
                                            atItem.ECMRealTime = _metadataService.TranslationMetadata.Get(atItem.ECMRealTime, TargetMetadataType.SYS);
                                        }
                                        // The raw clock value is stored unchanged next to the
                                        // display text.
                                        atItem.RealTimeClockRawValue = atBlank.Value.ToString();
                                        continue;
                                    case "RecordID":
                                        // A RecordID field holds a list of codes, and each one
                                        // becomes its own AuditTrailCode on the item.
                                        foreach (ParameterValue atCodeBlank in atBlank.Elements)
                                        {
                                            AuditTrailCode atCode = new AuditTrailCode();
                                            atCode.Code = atCodeBlank.Value.ToString();
                                            string codeDescPrefix = "AuditTrailCode" + atCodeBlank.Value.ToString();
                                            string atCodeDesc = _metadataService.TranslationMetadata.Get(codeDescPrefix, TargetMetadataType.SYS);
                                            // A translation that is empty or equals its own key,
                                            // such as "AuditTrailCode17" returned unchanged, is
                                            // treated as an unknown code and shown as an error
                                            // message; any other text is shown as information.
                                            if (string.IsNullOrEmpty(atCodeDesc) || atCodeDesc == codeDescPrefix)
                                            {
                                                atCode.Description = new Applications.Core.DataModel.Message(_metadataService.TranslationMetadata.Get("AuditTrailUnknownRecordID", TargetMetadataType.SYS), Applications.Core.MessageType.Error);
                                            }
                                            else
                                            {
                                                atCode.Description = new Applications.Core.DataModel.Message(atCodeDesc, Applications.Core.MessageType.Info);
                                            }
                                            atItem.AuditTrailCodes.Add(atCode);
                                        }
                                        break;
                                }
                            }
                        }
                        // Each top-level element adds exactly one item, whatever fields it had.
                        result.Add(atItem);
                    }
                    if (result.Count > 0)
                    {
                        // The key-on times are compared as numbers, so "1000" ranks above "900".
                        // Records are renumbered from 1 after sorting, so RecordNumber follows
                        // this order and not the order read from the unit.
                        result = result.OrderByDescending(e => double.TryParse(e.ECMKeyOnTimeRawValue, out double keyOnTime) ? keyOnTime : double.MinValue).ToList();
                        for (int i = 0; i < result.Count; i++)
                        {
                            // Example: three sorted items get the numbers "1", "2" and "3" from
                            // the top down.
                            result[i].RecordNumber = (i + 1).ToString();
                        }
                    }
                }
                else
                {
                    // A null from Read gives a null list, not an empty one.
                    return null;
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INF,
                        "Returning value",
                        _className,
                        methodName,
                        null,
                        new ReturnValue
                        {
                            Type = "List<AuditTrailItem>",
                            Value = result
                        }), LogLevel.INF);

                return result;
            }
            catch (Exception e)
            {
                // Any failure, including those from Read, is wrapped again with code 0 and the
                // caught message.
                DiagnosticException diagEx = new DiagnosticException();
                diagEx.ErrorCode = 0;
                diagEx.ErrorDesc = e.Message;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERR,
                                                                     "Logical error occured.",
                                                                     _className,
                                                                     methodName,
                                                                     null,
                                                                     null,
                                                                     diagEx), LogLevel.ERR);
                throw diagEx;
            }
        }

        /// <summary>
        /// Gets the tool identifier.
        /// </summary>
        /// <param name="numericToolVersion">The numeric tool version.</param>
        /// <param name="toolID">The tool identifier.</param>
        /// <returns>Tool ID.</returns>
        private string GetToolID(string numericToolVersion, string toolID)
        {
            string methodName = "GetToolID";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INF))
            {
                List<Argument> arguments =
                                new List<Argument>()
                                {
                                        new Argument()
                                        {
                                                Name = "numericToolVersion",
                                                Value = numericToolVersion,
                                                Type = "String"
                                        },
                                        new Argument()
                                        {
                                                Name = "toolID",
                                                Value = toolID,
                                                Type = "String"
                                        }
                                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INF,
                                                                     "Executing function",
                                                                     _className,
                                                                     methodName,
                                                                     arguments), Applications.Core.LogLevel.INF);
            }

            // A value that does not parse as an unsigned 32-bit number is returned as it came in,
            // with no suffix.
            string toolNumber = numericToolVersion;
            uint numericToolNumber;
            if (uint.TryParse(numericToolVersion, out numericToolNumber))
            {
                // The number is written as uppercase hex padded to eight digits; a uint never
                // needs more than eight. Example: "255" becomes "000000FF", and with the key
                // "CVNtoolID2" the result is "000000FF*(SID1D)".
                toolNumber = numericToolNumber.ToString("X").PadLeft(8, '0');

                // The switch compares against the tool number's translation key (CVNtoolID + number).
                switch (toolID)
                {
                    case "CVNtoolID1" :
                        toolNumber = toolNumber + "*(GIE2)";
                        break;
                    case "CVNtoolID2" :
                        toolNumber = toolNumber + "*(SID1D)";
                        break;
                    case "CVNtoolID4":
                        toolNumber = toolNumber + "*(SID2DJ)";
                        break;
                    case "CVNtoolID8":
                        toolNumber = toolNumber + "*(Phaser110)";
                        break;
                    // Covers a null key, when no tool number came before the ID, and any tool
                    // number other than 1, 2, 4 or 8.
                    default:
                        toolNumber = toolNumber + "*(Unknown)";
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INF,
                        "Returning value",
                        _className,
                        methodName,
                        null,
                        new ReturnValue
                        {
                            Type = "String",
                            Value = toolNumber
                        }), LogLevel.INF);
            return toolNumber;
        }
    }
}
