using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace EltaNia.Services
{
    /// <summary>
    /// Every UDS operation here depends on CommService also being an IUDSCommService. If it is not,
    /// each call returns a neutral value (false, 0, null, or an empty collection) instead of
    /// throwing, so a failed operation and a missing UDS service look the same to the caller.
    /// </summary>
    public abstract class UDSDataService : DataService, IUDSDataService
    {
        /// <summary>
        /// Constructor initialized with commservice,metadataservice and unitgroup.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="metadataService"></param>
        /// <param name="unitGroup"></param>
        protected UDSDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
        }

        /// <summary>
        /// Overriden method to read the DTCs 
        /// </summary>
        /// <param name="statusMask"></param>
        /// <returns></returns>
        public virtual List<DTCValue> ReadDTCs(byte statusMask)
        {
            // Without a UDS comm service an empty list is returned, which looks the same as a read
            // that found no DTCs.
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                return service.ReadDTCs(statusMask);
            }

            return new List<DTCValue>();
        }

        /// <summary>
        /// Overridden method to read the clear DTCs
        /// </summary>
        /// <returns></returns>
        public virtual bool ClearDTCs()
        {
            var service = CommService as IUDSCommService;

            // Short-circuiting means no clear request is sent when the service is not a UDS
            // service.
            return service != null && service.ClearDTCs();
        }

        /// <summary>
        /// Overriden method to read the DTC count
        /// </summary>
        /// <param name="dTCValue"></param>
        /// <returns></returns>
        public virtual long ReadDTCCount(DTCValue dTCValue)
        {
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                // A count of 0 is also returned when no UDS service is present, so zero does not
                // prove the ECU reported none.
                return service.ReadDTCCount(dTCValue);
            }

            return 0;
        }

        public virtual DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                // Without a UDS service a new empty record is returned, not null.
                return service.ReadDTCExtendedDataRecordByDTCNumber(dTCValue);
            }

            return new DTCExtendedDataRecord();
        }

        /// <summary>
        /// Overridden method to read the DTC freeze frame value.
        /// </summary>
        /// <param name="dTCValue"></param>
        /// <returns></returns>
        public virtual List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                // A fixed 0xFF is passed as the record argument. The result maps each record id to
                // the values read for that record.
                var active = service.ReadFreezeFrameData(dTCValue, 0xFF);
                List<DTCFreezeFrameRecord> dTCFreezeFrameRecords = new List<DTCFreezeFrameRecord>();

                // A null from the comm service is passed on as null. This is different from the
                // empty list returned when no UDS comm service is present, so callers have to
                // handle both.
                if (active == null)
                {
                    return null;
                }
                else if (active != null && active.Count > 0)
                {
                    foreach (var item in active)
                    {
                        var parameterValues = item.Value;
                        DTCFreezeFrameRecord record = new DTCFreezeFrameRecord();
                        record.RecordId = item.Key;
                        record.DataItems = new List<IParameter>();

                        foreach (var parameterValue in parameterValues)
                        {
                            // Each raw value is joined with its parameter properties by id before
                            // it is wrapped. The record therefore holds full parameters, not raw
                            // values.
                            var param = GetProperties(parameterValue.Id);
                            var parameter = BuildDisposableParameter(param, parameterValue);
                            record.DataItems.Add(parameter);
                        }

                        dTCFreezeFrameRecords.Add(record);
                    }
                }

                return dTCFreezeFrameRecords;
            }

            return new List<DTCFreezeFrameRecord>();
        }

        /// <summary>
        /// Overridden method to read the DTCs based on the status
        /// </summary>
        /// <param name="statusMask"></param>
        public virtual Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask)
        {
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                // The result is keyed by a uint per responder. It is empty when no UDS service is
                // present.
                return service.ReadDTCsFunctional(statusMask);
            }

            return new Dictionary<uint, List<DTCValue>>();
        }

        /// <summary>
        /// Retry count and delay are passed straight to the comm service. The default of 0 retries
        /// means a single attempt.
        /// </summary>
        public bool SetSession(SessionType sessionType, short timeoutMilliSeconds = 2000, uint retryAttemptsCountOnFailure = 0, short retryDelayTimeMilliSeconds = 1000)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.SetSession(sessionType, timeoutMilliSeconds, retryAttemptsCountOnFailure, retryDelayTimeMilliSeconds);
        }

        /// <summary>
        /// False covers both a refused security request and a missing UDS comm service.
        /// </summary>
        public virtual bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {   
            var service = CommService as IUDSCommService;

            return service != null && service.EnableSecurity(accessLevel, timeoutMilliSeconds);
        }

        /// <summary>
        /// Overriden method to read a list of parameters by parameter IDs.
        /// This override method returns both successful and failed parameters. Check the ReadStatus.Status for Successful (N, A, B or C) or Fail (All other UN Status codes)
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="failedParameters"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            IParameterGroup parameters = new ParameterGroup();

            // An existing caller list is kept and only appended to, so failures from earlier calls
            // stay in it. A null list is replaced with a new one.
            if (failedParameters == null)
            {
                failedParameters = new List<string>();
            }

            try
            {
                //Return both successful and failed parameters. Check the ReadStatus.Status for Successful (N, A, B or C) or Fail (All other UN Status codes)
                foreach (var param in Read(ids, flags, updateCache, cancellationToken))
                {
                    // Only successful reads go into the returned group. A failed parameter appears
                    // only as an id in failedParameters.
                    if (param.ReadStatus.Status == Status.Success)
                    {
                        parameters.Add(param);
                    }
                    else
                    {
                        failedParameters.Add(param.ID);
                    }
                    // Cancellation is checked after the current item has been stored. The item
                    // read just before cancellation is therefore already in the results when the
                    // exception is thrown.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                throw;
            }
            return parameters;
        }

        /// <summary>
        /// Overriden method to read a list of parameters by parameter IDs.
        /// This override method returns both successful and failed parameters. Check the ReadStatus.Status for Successful (N, A, B or C) or Fail (All other UN Status codes)
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="failedParameters"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public override List<IParameterReadResult> ReadEx(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, CancellationToken cancellationToken = default)
        {
            List<IParameterReadResult> parameters = new List<IParameterReadResult>();
            // Unlike Read, this always replaces whatever list the caller passed in, so only
            // failures from this call are reported.
            failedParameters = new List<string>();

            try
            {
                //Return both successful and failed parameters. Check the ReadStatus.Status for Successful (N, A, B or C) or Fail (All other UN Status codes)
                foreach (var param in ReadEx(ids, flags, cancellationToken))
                {
                    // Every result is returned, failed ones included. Failed ids are also listed
                    // in failedParameters.
                    parameters.Add(param);

                    if (param.OperationStatus != Status.Success)
                    {
                        failedParameters.Add(param.Id);
                    }
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                throw;
            }
            return parameters;
        }

        /// <summary>
        /// Overriden method to read a list of parameters by parameter IDs.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public override IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            IParameterGroup parameters = new ParameterGroup();

            //read parameters in batches of 100
            try
            {
                var requestCounter = 0;
                do
                {
                    List<string> pagedParametersList;
                    // Batches are 100 ids each, and the last batch takes whatever is left. For 250
                    // ids the reads are 0-99, 100-199 and 200-249; for exactly 200 ids the second
                    // batch is taken by the else branch and the loop ends because 200 is not less
                    // than 200. Because this is a do-while, an empty list still makes one call
                    // with an empty range, and a null list throws.
                    if ((requestCounter * 100) + 100 < ids.Count)
                        pagedParametersList = ids.GetRange(requestCounter * 100, 100);
                    else
                        pagedParametersList = ids.GetRange(requestCounter * 100, ids.Count - (requestCounter * 100));

                    parameters.AddRange(PagedRead(pagedParametersList, flags, cancellationToken, updateCache));
                    requestCounter += 1;
                }
                while ((requestCounter * 100) < ids.Count);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                throw;
            }
            return parameters;
        }

        /// <summary>
        /// Reads one batch in order. If any read throws, the exception is handed back to the caller
        /// after the logging and reread below.
        /// </summary>
        private IParameterGroup PagedRead(List<string> list, ReadWriteFlags flags, CancellationToken cancellationToken = default, bool updateCache = true)
        {
            ParameterGroup parameters;

            try
            {
                parameters = new ParameterGroup();
                foreach (var id in list)
                {
                    // This goes to the single-id read of the base class. Calling the list overload
                    // here would batch again.
                    var parameter = base.Read(id, flags, updateCache);
                    parameters.Add(parameter);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the batch is read again one id at a time with
                // updateCache forced to true. The rethrow below still reaches the caller, so the
                // results of this second pass are not returned.
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                parameters = new ParameterGroup();

                //Retry the read
                foreach (var id in list)
                {
                    parameters.Add(Read(id, flags, true));

                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                throw;
            }
            //Return both successful and failed parameters. Check the ReadStatus.Status for Successful (N, A, B or C) or Fail (All other UN Status codes)
            return parameters;
        }

        /// <summary>
        /// Overriden method to read a list of parameters by parameter IDs. Reads in batches of 100.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public override List<IParameterReadResult> ReadEx(List<string> ids, ReadWriteFlags flags, CancellationToken cancellationToken = default)
        {
            List<IParameterReadResult> parameters = new List<IParameterReadResult>();

            //read parameters in batches of 100
            try
            {
                var requestCounter = 0;
                do
                {
                    List<string> pagedParametersList;
                    // Same batching as the parameter-group Read. For 250 ids the batches are 100,
                    // 100 and 50; an empty list still runs one empty batch, and a null list
                    // throws.
                    if ((requestCounter * 100) + 100 < ids.Count)
                        pagedParametersList = ids.GetRange(requestCounter * 100, 100);
                    else
                        pagedParametersList = ids.GetRange(requestCounter * 100, ids.Count - (requestCounter * 100));

                    parameters.AddRange(PagedRead(pagedParametersList, flags, cancellationToken));
                    requestCounter += 1;
                }
                while ((requestCounter * 100) < ids.Count);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                throw;
            }
            return parameters;
        }
        /// <summary>
        /// Reads one batch in order and rethrows after logging. No retry is made here.
        /// </summary>
        private List<IParameterReadResult> PagedRead(List<string> list, ReadWriteFlags flags, CancellationToken cancellationToken = default)
        {
            List<IParameterReadResult> parameters = new List<IParameterReadResult>();

            try
            {
                foreach (var id in list)
                {
                    var parameter = base.ReadEx(id, flags);
                    parameters.Add(parameter);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.LL_ERROR);
                throw;
            }
            return parameters;
        }

        /// <summary>
        /// Erases the application and calibration memory.
        /// </summary>
        /// <returns>Returns true if successful; false otherwise.</returns>
        public bool EraseMemory(short timeoutMilliSeconds = 500)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.EraseMemory(timeoutMilliSeconds);
        }

        /// <summary>
        /// Erases the given address range. The parameterless overload leaves the range to the comm
        /// service.
        /// </summary>
        public bool EraseMemory(ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 500)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.EraseMemory(memoryAddress, memorySize, timeoutMilliSeconds);
        }

        /// <summary>
        /// Requests a reprogram file download from PC to ECU.
        /// </summary>
        /// <param name="dataFormatIdentifier">Indicates the requested compression and encryption identifiers.</param>
        /// <param name="addressAndLengthFormatID">Indentifies the number of bytes used to represent the memoryAddress and memorySize.</param>
        /// <param name="memoryAddress">Starting address of the reprogram file data.</param>
        /// <param name="memorySize">Size of the reprogram file data.</param>
        /// <returns></returns>
        public ulong RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 100)
        {
            // The value is returned from the comm service unchanged. A 0 is also returned when no
            // UDS service is present, so callers have to treat 0 as a failure.
            var service = CommService as IUDSCommService;

            if (service != null)
            {
                return service.RequestDownload(dataFormatIdentifier, addressAndLengthFormatID, memoryAddress, memorySize, timeoutMilliSeconds);
            }

            return 0;
        }

        /// <summary>
        /// Transfers the specified data to the ECU bootloader.
        /// </summary>
        /// <param name="sequenceCounter">Value starting at 0x1 that identifies a data block.</param>
        /// <param name="data">Data to be transferred.</param>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds = 100)
		{
            // Stays false unless a UDS service exists and reports success for this block.
            var ret = false;

            var service = CommService as IUDSCommService;

			if (service != null)
			{
                ret = service.TransferData(sequenceCounter, data, timeoutMilliSeconds);
			}

            return ret;
        }

        /// <summary>
        /// Request the transferexit ECU.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool RequestTransferExit(short timeoutMilliSeconds = 100)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.RequestTransferExit(timeoutMilliSeconds);
        }

        /// <summary>
        /// The request id bytes are forwarded without any check. False means the service reported
        /// failure or no UDS service is present.
        /// </summary>
        public bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.CheckProgrammingDependencies(requestID, timeoutMilliSeconds);
        }

        /// <summary>
        /// Request to reste ECU.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100)
        {
            // The reset mode byte is forwarded as given.
            var service = CommService as IUDSCommService;

            return service != null && service.ECUReset(resetMode, timeoutMilliSeconds);
        }

        /// <summary>
        /// Execute the communication control request to ECU.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000)
        {
            // The tx and rx state bytes are forwarded as given. The default timeout is 5000 ms,
            // longer than most calls here.
            var service = CommService as IUDSCommService;

            return service != null && service.ExecuteCommunicationControl(txState, rxState, timeoutMilliSeconds);
        }

        /// <summary>
        /// Execute the control DTC settings request to ECU.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000)
        {
            // The setting byte is forwarded as given to the control DTC settings request.
            var service = CommService as IUDSCommService;

            return service != null && service.ExecuteControlDTCSettings(settingValue, timeoutMilliSeconds);
        }

        /// <summary>
        /// Request to execute special routine.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000)
        {
            var service = CommService as IUDSCommService;

            return service != null && service.ExecuteSpecialRoutineForBMSFlashing(timeoutMilliSeconds);
        }

        /// <summary>
        /// Request to change diagnostic session to extended.
        /// </summary>
        /// <returns>Returns true if pass; false otherwise.</returns>
        public virtual bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            // Always throws here. Subclasses that support the extended session have to override
            // this.
            throw new DiagnosticException(DiagnosticErrorCodes.FEATURE_UNAVAILABLE, StringConstants.FeatureUnavailable);
        }



        /// <summary>
        /// Returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool DisplaySPNFMIReadFromECU()
        {
            return false;
        }
    }
}
