using System;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using CommServices.Services.Comms;
using EltaNia.Services;
using MetadataServices.Metadata;

namespace SelreBex.Services
{
    /// <summary>
    /// Data service of the CYLADOR1 / MPCM module: the shared UDS data service, with the module's
    /// flashing steps (segment download, memory check, programming preconditions).
    /// </summary>
    public class CYLADORDataService : AcceleraUDSDataService
    {
        /// <summary>UDS routine ids (ISO 14229) of the checks run while flashing.</summary>
        private static readonly byte[] CheckMemoryRoutine = { 0x02, 0x02 };
        private static readonly byte[] CheckProgrammingPreconditionsRoutine = { 0x02, 0x03 };

        public CYLADORDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
        }

        /// <summary>Asks the module to check its memory against the 32-bit sum of the flash file's data.</summary>
        public bool CheckDataIntegrity(IFlashFileReader flashFileReader, short timeoutMilliSeconds = 2000)
        {
            uint sum = 0;
            foreach (var block in flashFileReader.BlockData)
            {
                foreach (var b in block.Data)
                {
                    sum += b;
                }
            }
            return CheckProgrammingDependencies(CheckMemoryRoutine.Concat(new[] { (byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum }).ToArray(), timeoutMilliSeconds);
        }

        public bool CheckProgrammingPreconditions(short timeoutMilliSeconds = 500)
        {
            return CheckProgrammingDependencies(CheckProgrammingPreconditionsRoutine, timeoutMilliSeconds);
        }

        /// <summary>
        /// Downloads each block of the flash file: request download, transfer data in chunks the
        /// module accepts, transfer exit. Each step is reported; the result is true when all passed.
        /// </summary>
        public Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            return Task.Run(() =>
            {
                double total = flashFileReader.TotalDataSize, sent = 0;
                foreach (var block in flashFileReader.BlockData)
                {
                    var data = block.Data.ToArray();
                    // The answer is the largest request the module takes, service id and sequence counter included.
                    var chunk = (int)RequestDownload(0x00, 0x44, block.Start, (ulong)data.Length, timeoutMilliSeconds) - 2;
                    if (chunk <= 0)
                    {
                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataBlockRequestFailed, false, total, sent));
                        return false;
                    }
                    byte sequence = 1;
                    for (int index = 0; index < data.Length; index += chunk, sequence++)
                    {
                        var part = data.Skip(index).Take(chunk).ToArray();
                        if (!TransferData(sequence, part, timeoutMilliSeconds))
                        {
                            statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferData, false, total, sent));
                            return false;
                        }
                        sent += part.Length;
                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataInProgress, true, total, sent));
                    }
                    if (!RequestTransferExit(timeoutMilliSeconds))
                    {
                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferExitRequestFailed, false, total, sent));
                        return false;
                    }
                }
                return true;
            });
        }
    }
}
