/*
 * Reads diagnostic trouble codes from a UDS data service and turns each raw code into a display
 * element. Each code is matched against the DTC metadata for the feature, its description and
 * masked status are translated, and its first and last occurrence times are taken from its
 * freeze-frame records. All of this happens within one ReadDTCs call, which logs entry and exit
 * and rethrows any exception as a DiagnosticException. ReadECMTime reads the timestamp parameter
 * straight from the data service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EltaNia.Models.Feature;
using EltaNia.Models.Metadata;
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using Common.Security;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Metadata;
using MetadataServices.Models;



namespace CyvoDex.Services
{
    /// <summary>
    /// DTCService for the product/project MSCM.
    /// This overrides the ReadDTCs method from the base class
    /// to account for Metadata check for the DTCs based on its LampColor.
    /// </summary>
    public class MSCMDTCService : DTCService
    {

        /// <summary>
        /// Module name written into every log message of this class.
        /// </summary>
        private readonly string ModuleName;


     /// <summary>
     /// Initializes a new instance of the <see cref="MSCMDTCService"/> class.
     /// </summary>
     /// <param name="dataService"> IDataService instance</param>
     /// <param name="metadataService"> MetedataService instance</param>
        public MSCMDTCService(IDataService dataService, IMetadataService metadataService)
                : base(dataService, metadataService)
        {
            // The name is the declaring type's name, a dot, then a fixed key. GetCurrentMethod
            // runs in this constructor, so the type name is MSCMDTCService even when a subclass is
            // constructed.
            this.ModuleName = ((MethodBase.GetCurrentMethod()).DeclaringType != null ? (MethodBase.GetCurrentMethod()).DeclaringType.Name : "reflectedType") +(GenericConstants.Dot + CyvoDexConstants.Key_1043);
        }

        /// <summary>
        /// ReadDTCs Method
        /// </summary>
        public override List<DTCElement> ReadDTCs()
        {
           

            // Method name captured once for the entry, exit and error log messages.
            string strMethodName = (MethodBase.GetCurrentMethod()).Name;
            
            // The entry message is built only when trace level is enabled, so nothing is formatted
            // when tracing is off.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodEntry, ModuleName, strMethodName, returnValue: null, exception: null), LogLevel.Trace);
            }

            try
            {
                List<DTCElement> responseList = new List<DTCElement>();
                // DTC metadata for this service's feature supplies the status mask, the known
                // codes and the status texts used below.
                DTCMetadata metadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTCMetadata>(_featureType);

                if (metadata == null)
                {
                    // The catch below also receives this exception and replaces it with a
                    // DiagnosticException carrying the UnhandledException code and this
                    // exception's message.
                    throw new DiagnosticException { ErrorCode = (int)ErrorCode.MetadataNotFound };
                }
                else if (_dataService is UDSDataService)
                {
                    // The ECU is asked only for codes that match the metadata status mask.
                    List<DTCValue> RawDTCValueList = (_dataService as UDSDataService).ReadDTCs(metadata.StatusMask);

                    if (RawDTCValueList == null)
                    {
                        // A null read returns null directly, without writing the exit trace.
                        return null;
                    }

                    foreach (DTCValue rawDTCValue in RawDTCValueList)
                    {
                        DTCElement dtcElement = new DTCElement();
                        DTCProperties dtcProperty;

                        // When SPN/FMI come from the ECU or the link is DoIP, the metadata entry
                        // is found by code alone, taking the first match.
                        if ((_dataService as UDSDataService).DisplaySPNFMIReadFromECU() || this._dataService.CommType == CommServices.Services.Comms.CommType.DoIP)
                        {
                            dtcProperty = metadata.DTC.Find(e => e.Code == rawDTCValue.Code);
                        }
                        else
                        {
                            // Otherwise the code must also match on lamp color. The element is
                            // newly created here, so its LampColor still holds its initial value.
                            // Example: if a code appears twice with different colors, only the
                            // entry with that initial color matches.
                            dtcProperty = metadata.DTC.Find(e => (e.Code == rawDTCValue.Code && e.LampColor == dtcElement.LampColor));
                            if (dtcProperty == null)
                            {
                                // With no entry of that color, the first entry with the code is
                                // used and its lamp color is copied to the element; if no entry
                                // has the code, the color stays unchanged.
                                dtcProperty = metadata.DTC.Find(e => e.Code == rawDTCValue.Code);
                                dtcElement.LampColor = dtcProperty?.LampColor ?? dtcElement.LampColor;
                            }
                        }

                        // Extended data is filled from the raw code before the metadata fields
                        // below are set.
                        UpdateDTCExtendedDataRecordByDTCNumber(dtcElement, rawDTCValue);

                        // Known codes take their Id and translated description from metadata. SPN
                        // and FMI come from the ECU reading or from metadata, depending on the
                        // same DisplaySPNFMIReadFromECU switch.
                        if (dtcProperty != null)
                        {
                            dtcElement.Id = dtcProperty.Id;
                            if ((_dataService as UDSDataService).DisplaySPNFMIReadFromECU())
                            {
                                dtcElement.SPN = rawDTCValue.SPN.ToString();
                                dtcElement.FMI = rawDTCValue.FMI.ToString();
                            }
                            else
                            {
                                dtcElement.SPN = dtcProperty.SPN.ToString();
                                dtcElement.FMI = dtcProperty.FMI.ToString();
                            }
                            dtcElement.Description = _metadataService.TranslationMetadata.Get(dtcProperty.DescMnemonic, TargetMetadataType.UI);
                        }
                        else
                        {
                            // Unknown codes get the same translated placeholder for both Id and
                            // Description, and their SPN and FMI always come from the raw ECU
                            // value.
                            dtcElement.Id = _metadataService.TranslationMetadata.Get(CyvoDexConstants.Key_1044, TargetMetadataType.UNKNOWN);
                            
                            UpdateDTCExtendedDataRecordByDTCNumber(dtcElement, rawDTCValue);

                            dtcElement.SPN = rawDTCValue.SPN.ToString();
                            dtcElement.FMI = rawDTCValue.FMI.ToString();
                            dtcElement.Description = _metadataService.TranslationMetadata.Get(CyvoDexConstants.Key_1044, TargetMetadataType.UNKNOWN);
                        }

                        // Bits outside the status mask are cleared before the status text is
                        // looked up. Example: raw status 0x2F with mask 0x09 gives 0x09, so the
                        // DTCStatus entry with Index 9 is used.
                        int dtcStatusCode = rawDTCValue.Status & metadata.StatusMask;

                        DTCStatusProperties dtcStatusProperty = metadata.DTCStatus.Find(e => e.Index == dtcStatusCode);

                        // If no status entry matches, or the matching entry has no mnemonic,
                        // Status is left unset.
                        if (dtcStatusProperty != null && dtcStatusProperty.Mnemonic != null)
                        {
                            dtcElement.Status = _metadataService.TranslationMetadata.Get(dtcStatusProperty.Mnemonic, TargetMetadataType.UI);
                        }

                        // Freeze-frame records are read through the data service, viewed as an
                        // MSCMDataService.
                        dtcElement.DataRecords = (_dataService as MSCMDataService).ReadFFData(rawDTCValue);

                        if (dtcElement.DataRecords != null && dtcElement.DataRecords.Count > 0)
                        {
                            foreach (DTCFreezeFrameRecord record in dtcElement.DataRecords)
                            {
                                foreach (var param in record.DataItems)
                                {
                                    // Only timestamp items are used. Record 1 sets
                                    // First_Occurrence and every other record id sets
                                    // Last_Occurrence, so when several such records exist, the one
                                    // visited last wins.
                                    if (param.ID.Equals(CyvoDexConstants.TimeStampParam))
                                    {
                                        if (record.RecordId == 1)
                                        {
                                            dtcElement.First_Occurrence = param.DisplayValue;
                                        }
                                        else
                                        {
                                            dtcElement.Last_Occurrence = param.DisplayValue;
                                        }
                                    }
                                }
                            }
                        }

                        responseList.Add(dtcElement);
                    }
                }

                // The exit trace is written without the CanLogMsg check used at entry.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodExit, ModuleName, strMethodName, returnValue: new ReturnValue { Type = CommonConstants.TypecList, Value = responseList }, exception: null), LogLevel.Trace);

                return responseList;
            }
            catch (Exception ex)
            {
                // Every exception, including the missing-metadata one above, is logged at Error
                // level and rethrown as a new DiagnosticException with the UnhandledException code
                // and the original message.
                DiagnosticException diagexception = new DiagnosticException { ErrorCode = (int)ErrorCode.UnhandledException, ErrorDesc = ex.Message };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, CommonConstants.TextMethodException, ModuleName, strMethodName, exception: diagexception), LogLevel.Error);
                throw diagexception;
            }
        }
        /// <summary>
        /// Overrides ReadECMTime method
        /// Reads ECM time directly from Time Parameter
        /// </summary>
        public override IParameter ReadECMTime()
        {
            string strMethodName = (MethodBase.GetCurrentMethod()).Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodEntry, ModuleName, strMethodName, returnValue: null, exception: null), LogLevel.Trace);
            }

            // The timestamp ID read here is the same one ReadDTCs looks for in freeze-frame
            // records. There is no try/catch, so read failures reach the caller unwrapped.
            IParameter responseObj = _dataService.Read(CyvoDexConstants.TimeStampParam);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, CommonConstants.TextMethodExit, ModuleName, strMethodName, returnValue: new ReturnValue { Type = CommonConstants.TypeResponse, Value = responseObj }, exception: null), LogLevel.Trace);

            return responseObj;
        }
    }
}
