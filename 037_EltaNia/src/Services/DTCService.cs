/*
 * Reads, clears and summarises diagnostic trouble codes for the DTC feature by combining values
 * from a UDS data service with DTC metadata and translated text. ReadDTCs turns each raw DTC into
 * a DTCElement. It matches the DTC against metadata by code, and also by lamp colour when extended
 * data is read. It masks the status to pick a status mnemonic and takes occurrence values from
 * freeze-frame records. ReadActiveFaultCountFunctional applies the same status masking to each
 * responding address to count matching faults. ClearDTCs clears codes and then awaits a key-on or
 * key-cycle prompt; ReadDTCs and ClearDTCs act only when the data service is a UDSDataService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using EltaNia.Models.Metadata;
using MetadataServices.Models;
using BaseServices.Models;
using EltaNia.Models.Feature;
using CommServices.Services.Comms;
using BaseServices.Services.DialogService;

namespace EltaNia.Services
{
    /// <summary>
    /// Fields such as _dataService, _metadataService and _featureType are not declared here, so
    /// they come from FeatureService; the constructor picks which feature the metadata lookups
    /// target.
    /// </summary>
    public class DTCService : FeatureService, IDTCService, INotifyPropertyChanged
    {
        public IDataService DataService { get { return _dataService; } }

        /// <summary>
        /// Full type name, namespace included, used as the class tag in every log message; since it
        /// uses typeof rather than GetType, subclasses log under this name too.
        /// </summary>
        private string CLASS_NAME = typeof(DTCService).ToString();

        public DTCService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // Makes the GetFeatureMetadata calls below fetch DTCMetadata for the DTC feature.
            _featureType = FeatureMetadata.DTCFeature;
        }

        /// <summary>
        /// Returns one DTCElement per DTC the UDS read reports, an empty list when the data service
        /// is not UDS, or null when the read returns null. The null return skips the EXIT log.
        /// </summary>
        public virtual List<DTCElement> ReadDTCs()
        {
            string METHOD_NAME = "ReadDTCs";
            // The ENTER message is built only when FINER logging is enabled, whereas the EXIT
            // message below is built every time.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINER))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "ENTER", CLASS_NAME, METHOD_NAME), LogLevel.FINER);

            try
            {
                List<DTCElement> dtcElements = new List<DTCElement>();
                DTCMetadata dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTCMetadata>(_featureType);
                if (dtcMetadata == null)
                {
                    throw new DiagnosticException() { ErrorCode = (int)ErrorCodes.FEATURE_NOT_PRESENT };
                }

                if (_dataService is UDSDataService)
                {
                    // The metadata StatusMask is passed to the read and reused below to mask each
                    // DTC's status.
                    List<DTCValue> dtcValues = (_dataService as UDSDataService).ReadDTCs(dtcMetadata.StatusMask);
                    if (dtcValues == null)
                        return null;

                    foreach (DTCValue dtc in dtcValues)
                    {
                        DTCElement element = new DTCElement();

                        // Extended data is read before matching only in the else branch, because
                        // only there does the lamp colour it supplies take part in the search.
                        DTCProperties dtcProperties;
                        // Check if "Display SPN/FMI Read From ECU" is checked
                        if ((_dataService as UDSDataService).DisplaySPNFMIReadFromECU() || _dataService.CommType == CommType.J1939)
                        {
                            // Search only for DTC Code, not lamp color
                            dtcProperties = dtcMetadata.DTC.Find(e => e.Code == dtc.Code);
                        }
                        else
                        {
                            // Get DTC Extended Data Record
                            UpdateDTCExtendedDataRecordByDTCNumber(element, dtc);

                            // Search for DTC code and lamp color
                            dtcProperties = dtcMetadata.DTC.Find(e => e.Code == dtc.Code && e.LampColor == element.LampColor);

                            // Example: extended data gives a lamp colour that no entry for this
                            // code has; the code-only search then finds the entry and LampColor is
                            // overwritten with the entry's colour. If no entry has the code at
                            // all, LampColor keeps the value read from extended data.
                            if (dtcProperties == null)
                            {
                                // check for known DTC but DTC lamp mismatch
                                dtcProperties = dtcMetadata.DTC.Find(e => e.Code == dtc.Code);

                                element.LampColor = dtcProperties != null ? dtcProperties.LampColor : element.LampColor;
                            }
                        }

                        // The SPN/FMI source here depends only on DisplaySPNFMIReadFromECU, so on
                        // J1939 with that option off the match is by code alone but SPN/FMI still
                        // come from metadata.
                        if (dtcProperties != null)
                        {
                            element.Id = dtcProperties.Id;
                            // Check if "Display SPN/FMI Read From ECU" is checked
                            if ((_dataService as UDSDataService).DisplaySPNFMIReadFromECU())
                            {
                                // If checked, then use ReadFromECU dtcs SPN & FMI values
                                element.SPN = dtc.SPN.ToString();
                                element.FMI = dtc.FMI.ToString();
                            }
                            else
                            {
                                // If not checked, then use JSON dtcs SPN & FMI values
                                element.SPN = dtcProperties.SPN.ToString();
                                element.FMI = dtcProperties.FMI.ToString();
                            }

                            // Description mnemonics are translated from DIAGNOSTIC text, whereas
                            // the unknown-DTC literal below uses STANDARD text.
                            element.Description = _metadataService.TranslationMetadata.Get(dtcProperties.DescMnemonic, TargetMetadataType.DIAGNOSTIC);
                        }
                        else
                        {
                            // Unknown DTC: Id and Description both get the translated unknown-DTC
                            // literal and SPN/FMI come from the ECU. Extended data is read here so
                            // LampColor and Count are filled even when the code-only branch
                            // skipped that read.
                            element.Id = _metadataService.TranslationMetadata.Get("@LIT_M_UNKNOWN_DTC@", TargetMetadataType.STANDARD);
                            // Get DTC Extended Data Record
                            UpdateDTCExtendedDataRecordByDTCNumber(element, dtc);
                            element.SPN = dtc.SPN.ToString();
                            element.FMI = dtc.FMI.ToString();
                            element.Description = _metadataService.TranslationMetadata.Get("@LIT_M_UNKNOWN_DTC@", TargetMetadataType.STANDARD);
                        }

                        // The raw status is ANDed with the metadata mask and the result is looked
                        // up as a DTCStatus Index; e.g. status 0x2F with mask 0x0F gives 15.
                        int milStatus = (dtc.Status & dtcMetadata.StatusMask);
                        DTCStatusProperties statusProperties = dtcMetadata.DTCStatus.Find(e => e.Index == milStatus);
                        // When no entry matches or the entry has no mnemonic, element.Status is
                        // left unset.
                        if (statusProperties != null && statusProperties.Mnemonic != null)
                        {
                            element.Status = _metadataService.TranslationMetadata.Get(statusProperties.Mnemonic, TargetMetadataType.DIAGNOSTIC);
                        }
                        // Freeze-frame records are read for every DTC, known or unknown.
                        element.DataRecords = (_dataService as UDSDataService).ReadFFData(dtc);

                        // Find First and Last Occurence Data Items
                        if (element.DataRecords != null && element.DataRecords.Count > 0)
                        {
                            // Every data item with ID 090000 supplies an occurrence value. Record
                            // 1 sets First_Occurrence and any other record ID sets
                            // Last_Occurrence, so when there are several other records, the last
                            // one iterated wins.
                            foreach (DTCFreezeFrameRecord recordItem in element.DataRecords)
                            {
                                foreach (IParameter item in recordItem.DataItems)
                                {
                                    if (item.ID.Equals("090000"))
                                    {
                                        if ((recordItem).RecordId == 1)
                                            element.First_Occurrence = item.DisplayValue;
                                        else
                                            element.Last_Occurrence = item.DisplayValue;
                                    }
                                }
                            }
                        }
                        dtcElements.Add(element);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "EXIT", CLASS_NAME, METHOD_NAME, null, new ReturnValue() { Type = nameof(List<DTCElement>), Value = dtcElements }), LogLevel.FINER);

                return dtcElements;
            }
            catch (Exception e)
            {
                // Any failure, including the FEATURE_NOT_PRESENT thrown above, reaches the caller
                // as GENERIC_ERROR; only the original message is carried over.
                DiagnosticException dex = new DiagnosticException() { ErrorCode = (int)ErrorCodes.GENERIC_ERROR, ErrorDesc = e.Message };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, "", CLASS_NAME, METHOD_NAME, null, null, dex), LogLevel.SEVERE);

                throw dex;
            }
        }

        /// <summary>
        /// Clears DTCs through the UDS data service. Only when that succeeds does it await a key
        /// prompt before returning. It returns false without clearing when the data service is not
        /// UDS, and exceptions are not caught here.
        /// </summary>
        public async Task<bool> ClearDTCs()
        {
            string METHOD_NAME = "ClearDTCs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINER))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "ENTER", CLASS_NAME, METHOD_NAME), LogLevel.FINER);

            bool cleared = false;

            if (_dataService is UDSDataService)
            {
                cleared = (_dataService as UDSDataService).ClearDTCs();
                if (cleared)
                {
                    // DAS systems get a key-on hold prompt with a translated message, while other
                    // systems get a key-cycle prompt fed with the key cycle time parameter DIDs;
                    // both calls pass 30.
                    if ((_dataService as DataService).CommService.Controller.SystemType == Common.Strings.DAS)
                    {
                        // The null-conditional chain yields a null message instead of throwing
                        // when the comm service, its metadata service or its translations are
                        // missing.
                        string keyOnSwitchOnMessage = ((_dataService as DataService).CommService?.MetadataService?.TranslationMetadata?.Get("@LIT_PERFORM_KEY_ON_HOLD_ON_SWITCH@", MetadataServices.Metadata.TargetMetadataType.STANDARD));
                        // Awaited, so ClearDTCs completes only after the prompt finishes.
                        await KeyCycleService.Instance.ShowKeyOnUntilTimeout((_dataService as DataService).CommService, keyOnSwitchOnMessage, 30);
                    }
                    else
                    {
                        await KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30, this._dataService.GetKeyCycleTimeParameterDIDs());
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "EXIT", CLASS_NAME, METHOD_NAME, null, new ReturnValue() { Type = Strings.BOOL, Value = cleared }), LogLevel.FINER);

            return cleared;
        }

        /// <summary>
        /// Virtual, so derived services may return another value; ClearDTCs itself never consults
        /// it.
        /// </summary>
        public virtual bool IsClearDTCLocked()
        {
            return false;
        }

        /// <summary>
        /// Fills LampColor and Count from the extended data record. A null record leaves the
        /// element untouched. LampColor takes the record's colour when its lamp status is on
        /// (non-zero), and otherwise the translated blank.
        /// </summary>
        public virtual void UpdateDTCExtendedDataRecordByDTCNumber(DTCElement element, DTCValue dtc)
        {
            string METHOD_NAME = "UpdateDTCExtendedDataRecordByDTCNumber";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINER))
            {
                // The argument list is built only when FINER logging is enabled, which avoids the
                // allocation otherwise.
                List<Argument> argumentsList = new List<Argument>()
                {
                    new Argument() { Name = Strings.ELEMENT, Value = element, Type = typeof(DTCElement).Name} ,
                    new Argument() { Name = Strings.DTC, Value = dtc, Type = typeof(DTCValue).Name}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "ENTER", CLASS_NAME, METHOD_NAME, argumentsList), LogLevel.FINER);
            }

            // Get Extended Data Records
            CommServices.Models.DTCExtendedDataRecord extendedData = (_dataService as UDSDataService).ReadDTCExtendedDataRecordByDTCNumber(dtc);
            if (extendedData != null)
            {
                if (extendedData.LampStatus != 0)
                {
                    element.LampColor = extendedData.LampColor.ToString();
                }
                else
                {
                    element.LampColor = _metadataService.TranslationMetadata.Get(Strings.BLANK, TargetMetadataType.DIAGNOSTIC);
                }

                // Count is set whenever a record exists, regardless of lamp status.
                element.Count = extendedData.DTCCount.ToString();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "EXIT", CLASS_NAME, METHOD_NAME), LogLevel.FINER);
        }

        /// <summary>
        /// Read ActiveFaultCount for each ECU in the functional response of READ_DTC
        /// </summary>
        /// <returns>Key is the response address, value is the count and null means no response received for this ECU</returns>
        /// <exception cref="DiagnosticException"></exception>
        public virtual Dictionary<uint, int?> ReadActiveFaultCountFunctional()
        {
            string METHOD_NAME = "ReadActiveFaultCountFunctional";
            try
            {
                Dictionary<uint, int?> result = new Dictionary<uint, int?>();

                DTCMetadata dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTCMetadata>(_featureType);
                if (dtcMetadata == null)
                {
                    throw new DiagnosticException() { ErrorCode = (int)ErrorCodes.FEATURE_NOT_PRESENT };
                }

                // The reply holds one entry per responding address; a null reply leaves the result
                // empty rather than failing.
                Dictionary<uint, List<DTCValue>> reply = (_dataService as UDSDataService).ReadDTCsFunctional(dtcMetadata.StatusMask);
                if (reply != null)
                {
                    foreach (uint sourceAddress in reply.Keys)
                    {
                        // Addresses with a null list go into the result without being counted, so
                        // they stay distinct from a count of zero.
                        if (reply[sourceAddress] == null)
                        {
                            result.Add(sourceAddress, null);
                            continue;
                        }

                        int count = 0;
                        foreach (DTCValue dtc in reply[sourceAddress])
                        {
                            // Counts only DTCs whose masked status matches a DTCStatus entry that
                            // has a non-empty mnemonic and Index 9; e.g. masked statuses 9, 9 and
                            // 3 give a count of 2 when entry 9 has a mnemonic.
                            int milStatus = dtc.Status & dtcMetadata.StatusMask;
                            DTCStatusProperties statusProperties = dtcMetadata.DTCStatus.Find(e => e.Index == milStatus);
                            if (statusProperties != null && !string.IsNullOrEmpty(statusProperties.Mnemonic) && statusProperties.Index == 9)
                            {
                                count++;
                            }
                        }
                        result.Add(sourceAddress, count);
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "EXIT", CLASS_NAME, METHOD_NAME, null, new ReturnValue() { Type = nameof(Dictionary<uint, int?>), Value = result }), LogLevel.FINER);

                return result;
            }
            catch (Exception e)
            {
                // As in ReadDTCs, every failure, FEATURE_NOT_PRESENT included, is rethrown as
                // GENERIC_ERROR carrying only the inner message.
                DiagnosticException dex = new DiagnosticException() { ErrorCode = (int)ErrorCodes.GENERIC_ERROR, ErrorDesc = e.Message };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, "", CLASS_NAME, METHOD_NAME, null, null, dex), LogLevel.SEVERE);

                throw dex;
            }
        }

        /// <summary>
        /// Reads parameter 090000, the same ID that ReadDTCs matches in freeze-frame records. It
        /// calls the base data service directly, so it does not require a UDSDataService.
        /// </summary>
        public virtual  IParameter ReadECMTime()
        {
            string METHOD_NAME = "ReadECMTime";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINER))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "ENTER", CLASS_NAME, METHOD_NAME), LogLevel.FINER);

            IParameter param = _dataService.Read("090000", ReadWriteFlags.NONE, false);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINER, "EXIT", CLASS_NAME, METHOD_NAME, null, new ReturnValue() { Type = Strings.TYPE_IPARAMETER, Value = param }), LogLevel.FINER);
            return param;
        }
    }
}
