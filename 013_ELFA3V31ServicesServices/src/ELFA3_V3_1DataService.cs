/*
 * Adapts a UDS-style data service to one ECU family: reads expand parameter ids to their DIDs,
 * writes convert values by unit before sending, and routines get named arguments bound to their
 * metadata. Flashing runs TransferSegments, which for each flash block erases memory, requests a
 * download, sends the data in counter-tagged chunks and ends the transfer, reporting each step
 * through a callback. GoToBootloaderStateAsync switches the ECU into a programming session and
 * reports the outcome. Most calls go through the shared CommService, cast to ELFA3_V3_1CommService
 * where routine or write support is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using EltaNia.Services;
using ELFA3_V3_1Services.Services.Comms;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using BaseServices.Models;
using BaseServices.Services.Comms;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using BaseServices.Services.ECUFlashing.DataServices;

namespace ELFA3_V3_1Services.Services
{
    /// <summary>
    /// Wraps UDSDataService and adds logging around every override; Initialize must run before the
    /// metadata connection can be used.
    /// </summary>
    class ELFA3_V3_1DataService : UDSDataService
    {
        /// <summary>
        /// Log prefix set once in the constructor and combined with each method's METHODTAG in
        /// every log message.
        /// </summary>
        string TAG;
        ELFA3V31SystemMetadataService systemMetadataService;
        /// <summary>
        /// Optional metadata service passed to the constructor; it may be null, and nothing in this
        /// class reads it.
        /// </summary>
        public ELFA3V31SystemMetadataService SystemMetadataService 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return systemMetadataService; } 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { systemMetadataService = value; }
        }
        /// <summary>
        /// Both bytes are passed, in this order, as the first two arguments of RequestDownload for
        /// every flash block, not to EraseMemory.
        /// </summary>
        readonly byte EraseMemoryFunctionDiagnosticsInformationByte = 0x00;
        readonly byte EraseMemoryMemoryIdentifierByte = 0x44;

        //Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3_V3_1DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, 
            ELFA3V31SystemMetadataService systemMetadataService = null)
            : base(service, metadataService, unitGroup)
        {
            TAG = "ELFA3_V3_1DataService.Methods.";
            SystemMetadataService = systemMetadataService;

        }

        //Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize()
        {
            string METHODTAG = "Initialize: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, null, null, null), LogLevel.Level6);
            }

            // IsInitialized stays false if OpenConnection throws, so callers never see the flag
            // set over a failed connection.
            IsInitialized = false;
            MetadataService.SystemMetadata.OpenConnection();
            IsInitialized = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null, null, null), LogLevel.Level6);
        }

        /// <summary>
        /// Turns a loose name-to-object argument map into typed ParameterValues, using the
        /// routine's metadata, then runs the routine through the comm service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            string METHODTAG = "Execute: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, new List<Argument>() {
                    new Argument() { Name = "id", Value = id, Type = "string" },
                    new Argument() { Name = "args", Value = args, Type = "Dictionary<string, object>" },
                    new Argument() { Name = "SaveChangesNeeded", Value = SaveChangesNeeded, Type = "bool" } }, null, null), LogLevel.Level6);
            }


            // Stays empty when the routine has no properties or no args were given, so the routine
            // is still executed, just without input arguments.
            var InputArgs = new Dictionary<string, ParameterValue>();

            var properties = (CommService as ELFA3_V3_1CommService).GetRoutineProperties(id);
            if (properties != null && args != null )
            {
                foreach(string key in args.Keys)
                {
                    // Each caller key is matched by name against the routine's declared input
                    // arguments, and that definition supplies the Id and DataType; the caller's
                    // object is stored unconverted.
                    var input = properties.InputArgs.Find(o => o.Name == key);
                    ParameterValue pV = new ParameterValue();
                    pV.Id = input.Id;
                    pV.Type = input.Properties.DataType;
                    pV.Value = args[key];
                    InputArgs.Add(key, pV);
                }
            }

            // Executes through the base-typed CommService with the dictionary keyed by argument
            // name, not by input Id.
            RoutineResponse result = CommService.Execute(id, InputArgs);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
               new ReturnValue() { Type = "RoutineResponse", Value = result }, null), LogLevel.Level6);
            return result;
        }

        /// <summary>
        /// Performs no ECU request: it logs the DTC and always returns a new empty list of
        /// freeze-frame records.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {
            string METHODTAG = "ReadFFData: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG,
                    new List<Argument>() { new Argument() { Name = "dTCValue", Value = dTCValue, Type = "DTCValue" } }, null, null), LogLevel.Level6);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
                new ReturnValue() { Type = "List<DTCFreezeFrameRecord>", Value = new List<DTCFreezeFrameRecord>() }, null), LogLevel.Level6);
            return new List<DTCFreezeFrameRecord>();
        }

        /// <summary>
        /// Two-phase read: first the distinct DIDs behind the requested ids, then the ids
        /// themselves. The first call's returned group is discarded, and only the second is
        /// returned to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags
            , System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            string METHODTAG = "Read: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG,
                    new List<Argument>() { new Argument() { Name = "ids", Value = ids, Type = "List<string>" } }, null, null), LogLevel.Level6);
            }

            // Ids without properties are skipped here but are still passed to the second base.Read
            // unchanged.
            List<string> DIDs = new List<string>();
            foreach (string id in ids)
            {
                ParameterProperties parameterProperties = GetProperties(id);
                if(parameterProperties != null)
                {
                    // Several parameters can share one DID, so each DID is read only once; for
                    // example ids A and B both in DID X give DIDs = [X].
                    if (!DIDs.Contains(parameterProperties.DID))
                    {
                        DIDs.Add(parameterProperties.DID);
                    }
                }
            }
            
            //Invoke base.Read(DIDs)
            base.Read(DIDs, ref failedParameters, flags, cancellationToken);

            //Invoke base.Read(ids)
            IParameterGroup result = base.Read(ids, ref failedParameters, flags, cancellationToken);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
                new ReturnValue() { Type = "IParameterGroup", Value = result }, null), LogLevel.Level6);
            return result;
        }

        /// <summary>
        /// When the id text contains "DID" and publishing is not suppressed, the parameter's DID is
        /// read first, then the id itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags)
        {
            string METHODTAG = "Read: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, new List<Argument>() {
                    new Argument() { Name = "id", Value = id, Type = "string" },
                    new Argument() { Name = "id", Value = id, Type = "string" } }
            , null, null), LogLevel.Level6);
            }

            // Both conditions are required; with DontPublishRead set, only the plain base.Read of
            // the id runs.
            if (id.Contains("DID") && !flags.HasFlag(ReadWriteFlags.DontPublishRead))
            {
                //Invoke base.Read(DID)
                ParameterProperties properties = base.GetProperties(id);
                if (properties != null)
                {
                    // The DID read's return value is discarded; only the id read below is
                    // returned.
                    base.Read(properties.DID, flags);
                }
            }

            //Invoke base.Read(id)
            IParameter result = base.Read(id, flags);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
                new ReturnValue() { Type = "IParameter", Value = result }, null), LogLevel.Level6);
            return result;
        }

        /// <summary>
        /// Returns the list of keys that failed. On any exception every requested key is returned
        /// as failed, and a null values map gives an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            string METHODTAG = "Write: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                List<Argument> list = new List<Argument>() {
                    new Argument() { Name = "values", Value = values, Type = "List<string>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, list, null, null), LogLevel.Level6);
            }
            object value = null;
            IParameter oem = null;
            try
            {
                // Keyed by the caller's parameter id; the id itself is also stored as pV.Id,
                // unlike Execute, which uses the metadata Id.
                Dictionary<string, ParameterValue> IDsToValuesToWrite = new Dictionary<string, ParameterValue>();
                foreach (string key in values.Keys)
                {
                    ParameterProperties parameterProperties = GetProperties(key);
                    // Each value is converted using the parameter's unit mnemonic before it is
                    // sent. A key without properties throws here, and the catch then returns every
                    // key as failed.
                    UoMService.Convert(values[key], parameterProperties.UnitMnemonic, ref value);
                    ParameterValue pV = new ParameterValue();
                    pV.Id = key;
                    pV.Type = parameterProperties.DataType;
                    pV.Value = value;
                    IDsToValuesToWrite.Add(key, pV);
                }

                List<string> result = new List<string>();
                // If CommService is not an ELFA3_V3_1CommService, nothing is sent and the empty
                // list below is returned.
                ELFA3_V3_1CommService comm = CommService as ELFA3_V3_1CommService;
                if (comm != null)
                {
                    result = ((CommServices.Services.Comms.CommService)comm).Write(IDsToValuesToWrite);

                    // The returned list is read as the ids that failed to write. The cache is
                    // updated for the keys missing from it.
                    if (result != null)
                    {
                        foreach(string key in IDsToValuesToWrite.Keys)
                        {
                            // Only keys already in the cache are refreshed, from a throwaway
                            // parameter built from the written value, so the cache matches what
                            // was sent without a read-back.
                            if (!result.Contains(key) && ParametersCache.TryGetParameter(key, ref oem))
                            {
                                oem.UpdateSelfFrom(BuildDisposableParameter(GetProperties(key), IDsToValuesToWrite[key]));
                            }
                        }
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
                    new ReturnValue() { Type = "List<string>", Value = result }, null), LogLevel.Level6);
                return result;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level2, "Error", TAG, METHODTAG, null, null, ex), LogLevel.Level2);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level2, "Exit", TAG, METHODTAG, null,
                new ReturnValue() { Type = "List<string>", Value = new List<string>() }, null), LogLevel.Level2);
            // Reached only after an exception. For example, writing {A, B} where B has no
            // properties returns [A, B], even if A was converted without error.
            return values?.Keys.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Runs the whole flash sequence on a worker thread and returns true only when every block
        /// was erased, downloaded, transferred and exited without error. With no blocks it returns
        /// false and never calls the callback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            string METHODTAG = "TransferSegments: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, null, null, null), LogLevel.Level6);
            }

            bool retVal = false;
            await Task.Run(() =>
            {
                // Blocks are handled strictly in order, and each must finish its transfer exit
                // before the next is erased.
                if (flashFileReader.BlockData.Count > 0)
                {
                    double percentage = 0;
                    for (int index = 0; index < flashFileReader.BlockData.Count; index++)
                    {
                        if (EraseMemory(flashFileReader.BlockData[index].Start, flashFileReader.BlockData[index].Size))
                        {
                            // The returned value is the largest request size the ECU accepts; zero
                            // means the download request failed.
                            ulong maxNumByteReqToSend = RequestDownload(EraseMemoryFunctionDiagnosticsInformationByte, EraseMemoryMemoryIdentifierByte,
                                flashFileReader.BlockData[index].Start, flashFileReader.BlockData[index].Size, timeoutMilliSeconds);

                            if (maxNumByteReqToSend > 0)
                            {
                                // Two bytes are kept back from each request, so data chunks carry
                                // maxNumByteReqToSend minus 2 bytes.
                                maxNumByteReqToSend -= 2;
                                byte[] arrayData = flashFileReader.BlockData[index].Data.ToArray();
                                // Ceiling division into chunks: for a limit of 258 and 600 bytes,
                                // the chunk size is 256, quotient 2, remainder 88, so three chunks
                                // of 256, 256 and 88 bytes.
                                ulong quotient = (ulong)arrayData.Count() / maxNumByteReqToSend;
                                ulong remainder = (ulong)arrayData.Count() % maxNumByteReqToSend;
                                if (remainder > 0)
                                    ++quotient;
                                int totalIndex = 0;
                                // Block sequence counter starts at 1 for each block and wraps from
                                // 0xFF to 0, not back to 1.
                                byte counter = (byte)1;
                                int lastSubArrayLength = (int)maxNumByteReqToSend;
                                for (ulong i = 0; i < quotient; i++)
                                {
                                    // Only the final chunk is shortened to the remainder; when the
                                    // size divides evenly, every chunk has full length.
                                    if (i == quotient - 1 && remainder > 0)
                                        lastSubArrayLength = (int)remainder;
                                    byte[] fileData = new byte[lastSubArrayLength];
                                    for (int j = 0; j < lastSubArrayLength; j++)
                                        fileData[j] = arrayData[j + totalIndex];
                                    if (TransferData(counter, fileData, timeoutMilliSeconds))
                                    {
                                        if (counter == 0xFF)
                                            counter = 0;
                                        else
                                            ++counter;
                                        // Advances by the full chunk size; this is exact because
                                        // only the last chunk can be shorter.
                                        totalIndex += (int)maxNumByteReqToSend;
                                        // Counts bytes sent across all blocks, not a percentage;
                                        // the callback gets it together with TotalDataSize so the
                                        // receiver can compute the ratio.
                                        percentage += lastSubArrayLength;

                                        retVal = true;
                                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferringData, retVal, (double)flashFileReader.TotalDataSize,
                                            percentage));
                                    }
                                    else
                                    {
                                        retVal = false;
                                        break;
                                    }
                                }
                                // Also false for a block with no data, since no chunk is sent;
                                // that case is reported as a TransferringData failure.
                                if (retVal)
                                {
                                    // Both outcomes of the transfer exit are reported under
                                    // TransferStateSuccessful; only the success flag tells them
                                    // apart.
                                    if (RequestTransferExit(timeoutMilliSeconds))
                                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferStateSuccessful, retVal, (double)flashFileReader.TotalDataSize,
                                            percentage));
                                    else
                                    {
                                        retVal = false;
                                        statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferStateSuccessful, retVal, (double)flashFileReader.TotalDataSize,
                                            percentage));
                                    }
                                }
                                else
                                {
                                    retVal = false;
                                    statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferringData, retVal, (double)flashFileReader.TotalDataSize,
                                        percentage));
                                }
                            }
                            else
                            {
                                retVal = false;
                                statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.RequestingDownload, retVal, (double)flashFileReader.TotalDataSize,
                                    percentage));
                            }
                        }
                        else
                        {
                            retVal = false;
                            statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.EraseMemory, retVal, (double)flashFileReader.TotalDataSize,
                                percentage));
                        }
                        // retVal is reset after each successful block except the last, so a later block that fails
                        // at erase or request-download reports false. The first failed block ends
                        // the whole loop, and the blocks after it are left untouched.
                        if (!retVal)
                            break;
                        else if (index < flashFileReader.BlockData.Count - 1)
                            retVal = false;
                    }
                }
            });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null,
                new ReturnValue() { Type = "bool", Value = retVal }, null), LogLevel.Level6);
            return retVal;
        }

        /// <summary>
        /// retryCount is not used for retries here; it is only passed back unchanged to the
        /// callback, along with whether the session switch succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            string METHODTAG = "GoToBootloaderStateAsync: ";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Level6))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Enter", TAG, METHODTAG, null, null, null), LogLevel.Level6);
            }

            await Task.Factory.StartNew(() =>
            {
                // The callback runs on the worker thread started by StartNew, not on the caller's
                // thread.
                if (SetSession(SessionType.ProgrammingSession, 5000, 0,1000))
                {
                    statusMonitorCallback(true, retryCount);
                }
                else
                {
                    statusMonitorCallback(false, retryCount);
                }

            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Level6, "Exit", TAG, METHODTAG, null, null, null), LogLevel.Level6);
        }
    }
}
