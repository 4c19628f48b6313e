/*
 * Tester-present start-up, a delayed connection test, a block-by-block binary download and a
 * calibration readout for the ECU service built on AcceleraUDSDataService. For each block, in the
 * order the reader supplies, TransferBinFile sends RequestDownload, then a series of TransferData
 * chunks, then RequestTransferExit, and reports progress through the callback after each of these
 * steps. Each public method logs its entry and exit at Trace level, and builds the argument list
 * only when Trace logging is enabled. GetECUCalibration fills a single dictionary from state and
 * calibration parameters, then adds the unlocked security-domain data, which is left out of the
 * logged copy.
 */
using EltaNia.Services;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using Common;
using Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService
    {
        public async Task SendTesterPresentWithAckTask(Action<bool, int> statusMonitorCallback, int retryCount)
        {
            var mn = "[SendTesterPresentWithAckTask]";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument {Name = "retryCount", Value = retryCount, Type = ArgTypes.Integer},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exec, _Component, mn, argumentList));
            }

            // StartTesterPresent runs on a thread-pool task, and the await finishes when it
            // returns; the action handed to it reports success as (true, 0) through
            // statusMonitorCallback each time it is invoked.
            await Task.Factory.StartNew(() => StartTesterPresent(() => statusMonitorCallback(true, 0)));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exit, _Component, mn));
        }

        public async Task<bool> TestConnection(short timeoutMilliSeconds)
        {
            var mn = "[TestConnection]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument {Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = ArgTypes.Short},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exec, _Component, mn, argumentList));
            }

            // A fixed five-second wait comes before the test action, whatever timeoutMilliSeconds
            // holds.
            await Task.Delay(5000);
            // The result is true only when Execute returns the NoError code; any other code gives
            // false.
            var retVal = Execute(ECUActions.TESTCONNECTION).ReturnCode == (int)ErrorList.NoError;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exit, _Component, mn, returnValue: new ReturnValue { Type = ArgTypes.Boolean, Value = retVal }));
            return retVal;
        }

        public async Task<bool> TransferBinFile(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            var mn = "[TransferBinFile]";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument {Name = "flashFileReader", Value = flashFileReader, Type = ArgTypes.IFlashFileReader},
                    new Argument {Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = ArgTypes.Short},
                    new Argument {Name = "statusMonitorCallback", Value = statusMonitorCallback, Type = ArgTypes.Action}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exec, _Component, mn, argumentList));
            }

            var retVal = false;

            // A reader with no blocks returns false, logged as a warning, before anything is sent
            // to the ECU.
            if (flashFileReader.BlockData.Count <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, Msg.Empty, _Component, mn, returnValue: new ReturnValue { Type = ArgTypes.Boolean, Value = retVal }));
                return retVal;
            }

            // The lambda captures retVal, so whatever value it last sets, including on its early
            // returns, is the value logged and returned after the await.
            await Task.Factory.StartNew(() =>
            {
                double bytesTransferred = 0;
                // Blocks are sent in the order the reader gives, not in their index order. The
                // cast assumes the reader is a TELMERIOFlashFileReader, and any other reader type
                // yields null here.
                var flashBlockOrder = (flashFileReader as TELMERIOFlashFileReader).GetFlashBlockOrder();
                //Transfer each segment / block_length_and_address
                for (var block = 0; block < flashFileReader.BlockData.Count; block++)
                {
                    // The outer counter runs from 0 to BlockData.Count - 1 and is mapped through
                    // the order list, so that list needs at least as many entries as there are
                    // blocks.
                    var blockindex = flashBlockOrder[block];

                    //Request to send this segment
                    var maxNumberOfBlockLength = RequestDownload(ECUAddress, DownloadMethod, flashFileReader.BlockData[blockindex].Start, flashFileReader.BlockData[blockindex].Size, timeoutMilliSeconds);
                    // A non-positive length from RequestDownload reports failure at the
                    // RequestDownload step and ends the whole transfer. retVal is false here,
                    // because it is reset after every segment but the last.
                    if (maxNumberOfBlockLength <= 0)
                    {
                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.RequestDownload, retVal, flashFileReader.TotalDataSize, bytesTransferred));
                        return;
                    }

                    // In UDS the granted block length counts the service identifier and the block
                    // sequence counter, so two bytes are removed to get the payload carried by
                    // each TransferData request.
                    maxNumberOfBlockLength -= 2;
                    var blockData = flashFileReader.BlockData[blockindex].Data.ToArray();
                    var totalTransferSize = (ulong)blockData.Count();
                    // Example: a 1000-byte block with a granted length of 258 gives a payload of
                    // 256, so 1000 / 256 = 3 and the remainder is 232, which makes four transfers
                    // with a last chunk of 232 bytes.
                    var transferCount = (totalTransferSize / maxNumberOfBlockLength);
                    var remainingBytes = (totalTransferSize % maxNumberOfBlockLength);
                    if (remainingBytes > 0)
                    {
                        transferCount++;
                    }

                    var dataOffset = 0;
                    // The sequence counter starts at 1 again for each segment, because each
                    // segment opens a new download.
                    byte blockSequenceCounter = 0x01;
                    var chunkSizeToDownload = (int)maxNumberOfBlockLength;
                    var flashWriteFailed = false;
                    //Transfer data in this segment
                    for (ulong transfers = 0; transfers < transferCount; transfers++)
                    {
                        // Only the final chunk shrinks to the remainder; when the block divides
                        // evenly, every chunk is full length.
                        if (transfers == (transferCount - 1) && remainingBytes > 0)
                        {
                            chunkSizeToDownload = (int)remainingBytes;
                        }

                        // Each chunk is copied out of the block array, starting at the running
                        // offset.
                        byte[] data = new byte[chunkSizeToDownload];
                        for (int x = 0; x < chunkSizeToDownload; x++)
                        {
                            data[x] = blockData[x + dataOffset];
                        }

                        // On a failed chunk the callback gets false and the bytes sent so far, and
                        // the flag set here makes the outer loop stop without sending
                        // RequestTransferExit for this segment.
                        if (!TransferData(blockSequenceCounter, data, timeoutMilliSeconds))
                        {
                            retVal = false;
                            statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferData, retVal, flashFileReader.TotalDataSize, bytesTransferred));
                            flashWriteFailed = true;
                            break;
                        }

                        // After 0xFF the counter wraps to 0x00, not to 0x01, so a long segment
                        // continues 0xFF, 0x00, 0x01 and so on.
                        if (blockSequenceCounter == (byte)255)
                        {
                            blockSequenceCounter = (byte)0;
                        }
                        else
                        {
                            blockSequenceCounter++;
                        }

                        //Update for next iteration
                        dataOffset += (int)maxNumberOfBlockLength;
                        // bytesTransferred adds the real chunk size, so the final partial chunk is
                        // counted at its true length, while dataOffset always moves on by a full
                        // payload.
                        bytesTransferred += chunkSizeToDownload;
                        retVal = true;

                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferData, retVal, flashFileReader.TotalDataSize, bytesTransferred));
                    }

                    if (flashWriteFailed)
                    {
                        break;
                    }

                    // If the exit request fails, the step is reported with false and the task ends
                    // there.
                    if (!RequestTransferExit(timeoutMilliSeconds))
                    {
                        retVal = false;
                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferExit, retVal, flashFileReader.TotalDataSize, bytesTransferred));
                        return;
                    }

                    // retVal is true here whenever the segment sent at least one chunk
                    // successfully.
                    statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferExit, retVal, flashFileReader.TotalDataSize, bytesTransferred));
                    // retVal is reset after every completed segment except the last and set again
                    // only when a chunk succeeds. When the loop ends normally, it therefore keeps
                    // the last segment's result. A segment with no data never sets it to true.
                    if (block < flashFileReader.BlockData.Count - 1)
                    {
                        retVal = false;
                    }
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exit, _Component, mn, returnValue: new ReturnValue { Type = ArgTypes.Boolean, Value = retVal }));
            return retVal;
        }

        public async Task<Dictionary<string, string>> GetECUCalibration(ReadWriteFlags flags)
        {
            var mn = "[GetECUCalibration]";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument {Name = "flags", Value = flags, Type = ArgTypes.Enum},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exec, _Component, mn, argumentList));
            }

            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
            await Task.Run(() =>
            {
                // Both calls fill the same dictionary, state parameters first and then calibration
                // parameters for the given flags.
                GetECUStateParameters(ref dataDictionary);
                GetECUCalibrationParameters(ref dataDictionary, flags);

                // A null security dictionary makes the comparison false, so nothing is added. The
                // enum keys are cast to int before being written as indented JSON, and Add throws
                // if either earlier call has already stored SecurityInfoKey.
                if (_unLockedSecurityDomainsPasswordDictionary?.Count > 0)
                {
                    dataDictionary.Add(Constants.SecurityInfoKey, JsonConvert.SerializeObject(_unLockedSecurityDomainsPasswordDictionary.ToDictionary(k => ((int)k.Key), v => v.Value), Formatting.Indented));
                }
            });

            // Only the logged copy leaves out the security entry; the returned dictionary still
            // holds it.
            var loggedDictionary = dataDictionary.Where(kv => kv.Key != Constants.SecurityInfoKey).ToDictionary(kv => kv.Key, kv => kv.Value);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, Msg.Exit, _Component, mn, returnValue: new ReturnValue { Type = ArgTypes.Calibration, Value = loggedDictionary }));
            return dataDictionary;
        }
    }
}
