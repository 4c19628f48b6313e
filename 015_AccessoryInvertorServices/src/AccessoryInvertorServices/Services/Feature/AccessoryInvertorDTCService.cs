/*
 * Builds the DTC element list for this feature: it asks the UDS data service for codes filtered by
 * the metadata status mask, matches each code to its metadata entry to fill the element, and maps
 * the masked status to a translated status text. It logs entry and result at Debug level and turns
 * any failure into a DiagnosticException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;

namespace AccessoryInvertorServices.Services.Feature
{
    /// <summary>
    /// Reads trouble codes over UDS and fills each element's code (Id), description, SPN, FMI and status from
    /// the DTC metadata of this feature type.
    /// </summary>
    public class AccessoryInvertorDTCService : DTCService
    {
      /// <summary>
      /// Class tag placed in every log message that ReadDTCs builds.
      /// </summary>
      private string _className;

      [MethodImpl(MethodImplOptions.NoInlining)]
    public AccessoryInvertorDTCService(IDataService dataService, IMetadataService metadataService)
      : base(dataService, metadataService)
    {
      this._className = "Accessory";
    }
    /// <summary>
    /// Returns an empty list when the data service is not a UDSDataService, and null when the UDS
    /// read yields null; in that null case no exit log is written. A missing DTC metadata entry
    /// fails inside the try and is rethrown as a DiagnosticException.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
      public override List<DTCElement> ReadDTCs()
      {
        string msg = "Enter";
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "ReadDTCs", this._className, msg), LogLevel.Debug);
        try
        {
          List<DTCElement> res = new List<DTCElement>();
          EltaNia.Models.Metadata.DTCMetadata dtcMetadata = this._metadataService.SystemMetadata.GetFeatureMetadata<EltaNia.Models.Metadata.DTCMetadata>(this._featureType);
          if (this._dataService is UDSDataService)
          {
            List<DTCValue> dtcValues = (this._dataService as UDSDataService).ReadDTCs(dtcMetadata.StatusMask);
            if (dtcValues == null)
              return (List<DTCElement>) null;
            using (List<DTCValue>.Enumerator enumerator = dtcValues.GetEnumerator())
            {
              while (enumerator.MoveNext())
              {
                DTCValue dtc = enumerator.Current;
                EltaNia.Models.Feature.DTCElement element = new EltaNia.Models.Feature.DTCElement();
                // Codes with no metadata entry leave Id and Description unset, and SPN and FMI
                // then come from the raw value read from the ECU.
                MetadataServices.Models.DTCProperties properties = dtcMetadata.DTC.Find((Predicate<MetadataServices.Models.DTCProperties> )(o => o.Code == dtc.Code));
                if (properties != null)
                {
                  element.Id = properties.Id;
                  element.Description = this._metadataService.TranslationMetadata.Get(properties.DescMnemonic, TargetMetadataType.DTCLiteral);
                  element.SPN = properties.SPN.ToString();
                  element.FMI = properties.FMI.ToString();
                }
                else
                {
                  element.SPN = dtc.SPN.ToString();
                  element.FMI = dtc.FMI.ToString();
                }
                // The status is masked before the lookup, so the result must equal a DTCStatus
                // Index exactly. For example, a status of 0x2F with a mask of 0x09 gives the
                // lookup key 0x09. If nothing matches or the mnemonic is null, Status stays unset.
                int index = dtc.Status & dtcMetadata.StatusMask;
                EltaNia.Models.Metadata.DTCStatusProperties status = dtcMetadata.DTCStatus.Find((Predicate<EltaNia.Models.Metadata.DTCStatusProperties> )(o => o.Index == index));
                if (status != null && status.Mnemonic != null)
                {
                  element.Status = this._metadataService.TranslationMetadata.Get(status.Mnemonic, TargetMetadataType.DTCLiteral);
                }
                res.Add(element);   
              }
            }
            
          }
          // The exit message reuses the "Enter" text and adds the result list.
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "ReadDTCs", this._className, msg, (List<Argument>) null, new ReturnValue()
          {
            Value = (object) res,
            Type = "List\u003CDTCElement\u003E"
          }), LogLevel.Debug);
          return res;
        }
        catch (Exception ex)
        {
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "ReadDTCs", this._className, msg, (List<Argument>) null, (ReturnValue) null, ex), LogLevel.Error);
          // Every exception, including those from the metadata and translation lookups, leaves as
          // a DiagnosticException with ErrorCode 0 and the original message.
          throw new DiagnosticException()
          {
            ErrorCode = 0,
            ErrorDesc = ex.Message
          };
        }
       }
    }
}
