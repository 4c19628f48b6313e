/*
 * Reads fault codes from the diagnostic data service and turns each into a display element whose
 * id, SPN, FMI, description and status come from the DTC feature metadata. Codes are requested
 * with the metadata status mask, each returned code is matched against the metadata entries, and a
 * translated "UNKNOWN" id and description are used when nothing matches. Elements are produced
 * only when the data service is a UDSDataService; otherwise the list comes back empty. Any
 * exception is logged and rethrown as a DiagnosticException with error code zero.
 */
using Common.Exceptions;
using System;
using Applications.Core;
using Common;
using EltaNia.Models.Feature;
using Common.Models;
using System.Collections.Generic;
using BaseServices.Services;
using EltaNia.Models.Metadata;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace GTIS5Services.Services
{
    public class IBCRDTCService : EltaNia.Services.DTCService
    {
        /// <summary>The feature id this service is asked for by.</summary>
        public const string MODULEID = EltaNia.Models.Constants.Features.Faults;

        #region Private Data

        private readonly string _className;

        #endregion

        #region Constructors

        public IBCRDTCService(IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = "IBCRDTCService";
        }

        #endregion

        #region EltaNia.Services.DTCService Implementation

        public override List<DTCElement> ReadDTCs()
        {
            string methodName = "ReadDTCs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.High))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.High, "Entered ", _className, methodName), LogLevel.High);
            }
            try
            {
                List<DTCElement> list = new List<DTCElement>();
                // _featureType and _metadataService are inherited from DTCService; the metadata
                // supplies the status mask, the DTC entries and the status table used below.
                DTCMetadata dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTCMetadata>(_featureType);
                if (_dataService is UDSDataService)
                {
                    foreach (DTCValue dtc in (_dataService as UDSDataService).ReadDTCs(dtcMetadata.StatusMask))
                    {
                        DTCElement element = new DTCElement();

                        var targetDTC = new DTCProperties();
                        // SimDiag matches on code alone, while other comm types first read the
                        // extended data record, which sets element.LampColor, so the color can
                        // choose among several metadata entries that share one code.
                        if (_dataService.CommType == CommServices.Services.Comms.CommType.SimDiag)
                        {
                            targetDTC = dtcMetadata.DTC.Find(x => x.Code == dtc.Code);
                        }
                        else  //LORNETIA flow
                        {
                            UpdateDTCExtendedDataRecordByDTCNumber(element, dtc);
                            targetDTC = dtcMetadata.DTC.Find(x => x.Code == dtc.Code && x.LampColor == element.LampColor);  //multi-state match
                            // When no entry has both the code and the color, the first entry with
                            // the code is used and its color replaces the one read; if none
                            // exists, the color from the record is kept.
                            if(targetDTC == null)
                            {
                                targetDTC = dtcMetadata.DTC.Find(x => x.Code == dtc.Code);  //Color not matched, match on code only
                                element.LampColor = targetDTC != null ? targetDTC.LampColor : element.LampColor;
                            }
                        }

                        if (targetDTC != null)
                        {
                            element.Id = targetDTC.Id;
                            element.SPN = targetDTC.SPN.ToString();
                            element.FMI = targetDTC.FMI.ToString();
                            element.Description = _metadataService.TranslationMetadata.Get(targetDTC.DescMnemonic, TargetMetadataType.RawMnemonic);
                        }
                        else
                        {
                            element.Id = _metadataService.TranslationMetadata.Get("UNKNOWN", TargetMetadataType.DemoMnemonic);
                            UpdateDTCExtendedDataRecordByDTCNumber(element, dtc);
                            element.SPN = dtc.SPN.ToString();
                            element.FMI = dtc.FMI.ToString();
                            element.Description = _metadataService.TranslationMetadata.Get("UNKNOWN", TargetMetadataType.DemoMnemonic);
                        }

                        // Only the masked bits pick the status entry; for example a status of 0x2F
                        // with a mask of 0x09 gives 0x09, so the entry with Index 9 is used.
                        int dtcStatus = dtc.Status & dtcMetadata.StatusMask;
                        var dtcStatusMetadata = dtcMetadata.DTCStatus.Find(x => x.Index == dtcStatus);
                        // With no matching entry or no mnemonic, element.Status is left unset and
                        // the element is still added.
                        if (dtcStatusMetadata != null && dtcStatusMetadata.Mnemonic != null)
                        {
                            element.Status = _metadataService.TranslationMetadata.Get(dtcStatusMetadata.Mnemonic, TargetMetadataType.RawMnemonic);
                        }
                        list.Add(element);
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.High, "Exiting ", _className, methodName, returnValue: new ReturnValue() { Type = "List<DTCElement>", Value = list }), LogLevel.High);
                return list;
            }
            catch (Exception ex)
            {
                // Only the message of the caught exception is carried into the new exception.
                DiagnosticException diagnosticException = new DiagnosticException
                {
                    ErrorCode = 0,
                    ErrorDesc = ex.Message
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred - DiagnosticException", _className, methodName, exception: diagnosticException), LogLevel.Error);
                throw diagnosticException;
            }
        }
        #endregion

    }
}
