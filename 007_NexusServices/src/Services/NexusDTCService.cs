/*
 * Counts, per unit, the active faults reported by a functional DTC read. It takes the status mask
 * and status definitions from the DTC feature metadata. It then asks the data service for every
 * unit's DTCs under that mask and tallies those whose masked status matches the counted value.
 */
using EltaNia.Models.Metadata;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace NexusServices.Services
{
    public class NexusDTCService : DTCService
    {
        private readonly string _className;

        public NexusDTCService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = "NexusDTCService";
        }

        public override Dictionary<uint, int?> ReadActiveFaultCountFunctional()
        {
            string methodName = "ReadActiveFaultCountFunctional";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, null, null, null), LogLevel.VERBOSE);

            try
            {
                Dictionary<uint, int?> outputResult = new Dictionary<uint, int?>();
                DTCMetadata metadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTCMetadata>(_featureType);
                if (metadata == null)
                {
                    throw new DiagnosticException { ErrorCode = 6 };
                }

                // The data service must be a UDSDataService. Otherwise the cast yields null and
                // the call ends in the catch block below.
                Dictionary<uint, List<DTCValue>> result = (_dataService as UDSDataService).ReadDTCsFunctional(metadata.StatusMask);
                if (result != null)
                {
                    foreach (var x in result)
                    {
                        // A unit that returned no DTC list gets null rather than zero, so callers
                        // can tell it apart from a unit with no counted faults.
                        if (x.Value == null)
                        {
                            outputResult.Add(x.Key, null);
                            continue;
                        }

                        int count = 0;
                        foreach (var y in x.Value)
                        {
                            // Only a masked status of exactly 9 counts, and only if the metadata
                            // defines that index with a mnemonic. With a mask of 0x0F, status 0x29
                            // gives 9 and counts, while 0x0B gives 11 and does not.
                            int dtcStatus = y.Status & metadata.StatusMask;
                            DTCStatusProperties status = metadata.DTCStatus.Find(s => s.Index == dtcStatus);
                            if (status != null
                                && !string.IsNullOrEmpty(status.Mnemonic)
                                && dtcStatus == 9)
                            {
                                count++;
                            }
                        }
                        outputResult.Add(x.Key, count);
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "Dictionary<uint, int?>", Value = outputResult }, null), LogLevel.VERBOSE);

                return outputResult;
            }
            catch (Exception ex)
            {
                // Every exception, including the ErrorCode 6 thrown for missing metadata, is
                // rethrown as a new DiagnosticException with ErrorCode 0 and the original message.
                DiagnosticException diagnosticException = new DiagnosticException { ErrorCode = 0, ErrorDesc = ex.Message };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred - DiagnosticException", _className, methodName, null, null, diagnosticException), LogLevel.ERROR);

                throw diagnosticException;
            }
        }
    }
}
