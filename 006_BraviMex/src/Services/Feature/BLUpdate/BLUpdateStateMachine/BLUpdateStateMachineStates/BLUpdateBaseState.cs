/*
 * Shared base for the states of a bootloader update run over raw CAN. A state subscribes to the
 * data service's raw CAN event in ExecuteAction and unsubscribes through
 * OnErrorTransitToCompleteState or OnSuccessfulStateCompletion. While subscribed,
 * RawCANMessageReceived decodes module replies by frame ID, reports them as translated status text
 * and stores the latest upload, erase and CRC replies in fields. TransferFile reads a firmware
 * file, splits it into 4-byte program frames and sends them, then polls those fields from the
 * calling thread to resend the ranges the module reports and to wait for the final CRC reply. The
 * UpdateStatus overloads feed the feature's progress bar and its growing status log.
 */
using Applications.Core.DataModel;
using BaseServices.Services;
using CommServices.Services;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using BraviMex.Helper;
using BraviMex.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    internal abstract class BLUpdateBaseState : State
    {
        /// <summary>
        /// Passed as the metadata type to every translation lookup in this class.
        /// </summary>
        private const TargetMetadataType TranslationType = 0;

        protected IDataService _dataService;
        protected IMetadataService _metadataService;
        protected readonly BP74EBLUpdateConfig _configuration;
        protected readonly BP74EBLUpdateFeature _feature;
        public ProgressMessage StatusUpdate { get; set; }
        public ProgressMessage ProgressUpdate { get; set; }
        /// <summary>
        /// The four reply fields below are written by RawCANMessageReceived on the event's thread
        /// and read by polling loops in TransferFile; a null value means no reply has arrived since
        /// the field was last cleared.
        /// </summary>
        protected CANMessageEx _fwUploadResponse;
        protected CANMessageEx _fwUploadCompletedResponse;
        protected CANMessageEx _crcResponse;
        protected CANMessageEx _eraseCompletedResponse;

        /// <summary>
        /// Keeps the configuration and feature objects that the UpdateStatus overloads and derived
        /// states use, then shares the rest of the setup with the parameterless constructor.
        /// </summary>
        protected BLUpdateBaseState(

            IDataService dataService, IMetadataService metadataService, BP74EBLUpdateConfig configuration
            , BP74EBLUpdateFeature feature, List<IState> possibleNextStates)
        {
            _configuration = configuration;
            _feature = feature;
            Init(dataService, metadataService, possibleNextStates);
        }

        /// <summary>
        /// Leaves the services, the next states and the feature unset, so the UpdateStatus
        /// overloads and the CAN helpers cannot be used on an instance built this way.
        /// </summary>
        protected BLUpdateBaseState()
        {
            Init(null, null, null);
        }

        /// <summary>
        /// Each state starts with a NOERROR result and, by default, moves on to the first entry of
        /// its next-state list. An empty or null list leaves NextState null.
        /// </summary>
        private void Init(IDataService dataService, IMetadataService metadataService, List<IState> possibleNextStates)
        {
            PossibleNextStates = possibleNextStates;
            _dataService = dataService;
            _metadataService = metadataService;
            _outputActionData = new BP74BLUpdateStateActionData() { Status = BP74BLUpdateErrorCodes.NOERROR };
            NextState = PossibleNextStates != null && PossibleNextStates.Count > 0 ? PossibleNextStates[0] : null;
        }

        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The input is stored before the handler is attached, so frames handled by derived
            // states can rely on it. Each call attaches one more handler. A run must therefore end
            // through OnErrorTransitToCompleteState or OnSuccessfulStateCompletion, or the handler
            // stays attached and keeps taking frames.
            await Task.Factory.StartNew(o => _inputActionData = inputActionData, inputActionData);
            ((IBP74EDataService)_dataService).RawCANMessageReceived += RawCANMessageReceived;

            return null;
        }

        protected override List<IState> PossibleNextStates { get; set; }

        public string BP74EProgressStatusBL_UPDATE_STATUS_NOT_RUNNING_OR_LOADED { get; private set; }

        /// <summary>
        /// Replaces the output with the given error code and redirects NextState to the first
        /// candidate that has no next states of its own, which is the terminal state. If no
        /// candidate matches, the default NextState set in Init stays.
        /// </summary>
        protected void OnErrorTransitToCompleteState(BP74BLUpdateErrorCodes error)
        {
            _outputActionData = new BP74BLUpdateStateActionData()
            {
                Status = error
            };

            if (PossibleNextStates != null && PossibleNextStates.Count > 0)
            {
                foreach (var nextState in PossibleNextStates)
                {
                    var abstractState = nextState as BLUpdateBaseState;
                    // Candidates are cast to this base type, so every entry in PossibleNextStates
                    // is expected to derive from it.
                    if (abstractState.PossibleNextStates == null)
                    {
                        NextState = nextState;
                        break;
                    }
                }
            }
            ((IBP74EDataService)_dataService).RawCANMessageReceived -= RawCANMessageReceived;
        }
        protected void OnSuccessfulStateCompletion()
        {
            ((IBP74EDataService)_dataService).RawCANMessageReceived -= RawCANMessageReceived;
        }

        /// <summary>
        /// Dispatches incoming frames by decimal CAN ID. IDs not listed are ignored. Derived states
        /// may override this to add their own IDs.
        /// </summary>
        protected virtual void RawCANMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.Message.Id)
            {
                case 730:
                    UpdateModuleStatusResponse(e.Message);
                    break;
                case 550:
                    // Both values are little-endian 32-bit integers. For example, data bytes 00 10
                    // 00 00 give a block size of 0x1000 = 4096.
                    var blockSize = e.Message.Data[0] | (e.Message.Data[1] << 8) | (e.Message.Data[2] << 16) | (e.Message.Data[3] << 24);
                    var erasePerc = e.Message.Data[4] | (e.Message.Data[5] << 8) | (e.Message.Data[6] << 16) | (e.Message.Data[7] << 24);
                    UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdateState_ERASING", TranslationType), blockSize, erasePerc, Environment.NewLine));
                    break;
                case 700:
                    // Only the latest upload reply is kept. TransferFile clears this field before
                    // each wait and after reading it.
                    _fwUploadResponse = e.Message;
                    break;
                case 740:
                    _eraseCompletedResponse = e.Message;
                    break;
                // One frame on this ID is used both as the upload-completed reply and as the CRC
                // reply that TransferFile waits for at its end.
                case 701:
                    _fwUploadCompletedResponse = e.Message;
                    _crcResponse = e.Message;
                    UpdateFirmwareUploadCompleteStatus(_fwUploadCompletedResponse);
                    break;
            }
        }

        /// <summary>
        /// Bytes 0 to 3 hold the module's CRC and bytes 4 to 7 the byte count it received.
        /// BitConverter reads them in the host's byte order.
        /// </summary>
        protected void UpdateFirmwareUploadCompleteStatus(CANMessageEx message)
        {
            var crcData = new byte[] { message.Data[0], message.Data[1], message.Data[2], message.Data[3] };
            var totalBytes = new byte[] { message.Data[4], message.Data[5], message.Data[6], message.Data[7] };
            var crc = BitConverter.ToUInt32(crcData, 0);
            var size = BitConverter.ToUInt32(totalBytes, 0);
            UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_TOTALBYTES", TranslationType), crc, size, Environment.NewLine));
        }

        /// <summary>
        /// Decodes a module status frame into a program result (bytes 0 to 3) and an error code
        /// (bytes 4 to 7), both little-endian. Each value maps to a translated text, and values
        /// outside the known cases map to the UNKNOWN text. The return value reports only whether a
        /// frame was present, not the module's own result: a null message logs the no-response text
        /// and returns BUILDING_STATES_FAILED.
        /// </summary>
        protected BP74BLUpdateErrorCodes UpdateModuleStatusResponse(CANMessageEx message)
        {
            if (message != null)
            {
                var prgmRes = Convert.ToUInt32((message.Data[0] | (message.Data[1] << 8) | (message.Data[2] << 16) | (message.Data[3] << 24)));
                var errorCode = Convert.ToUInt32((message.Data[4] | (message.Data[5] << 8) | (message.Data[6] << 16) | (message.Data[7] << 24)));

                string programResult;
                switch (prgmRes)
                {
                    case 0:
                        programResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_PASS", TranslationType);
                        break;
                    case 1:
                        programResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_FAIL", TranslationType);
                        break;
                    default:
                        programResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_UNKNOWN", TranslationType);
                        break;
                }

                string errorCodeResult;
                switch (errorCode)
                {
                    case 0:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_NA", TranslationType);
                        break;
                    case 1:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_NOT_RUNNING", TranslationType);
                        break;
                    case 2:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_BOOTBLOCK_CHECKSUM", TranslationType);
                        break;
                    case 3:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_WRITE_FAILURE", TranslationType);
                        break;
                    case 4:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_CRC_FAILURE", TranslationType);
                        break;
                    default:
                        errorCodeResult = _metadataService.TranslationMetadata.Get("BP74EBLUpdate_UNKNOWN", TranslationType);
                        break;
                }

                UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdateState_MODULE_RESPONSE", TranslationType), programResult, errorCodeResult, Environment.NewLine));
                return BP74BLUpdateErrorCodes.NOERROR;
            }
            else
            {
                UpdateStatus(_metadataService.TranslationMetadata.Get("BP74EBLUpdateState_NO_RESPONSE", TranslationType));
                return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
            }
        }

        /// <summary>
        /// Sets the progress bar to the given value with msg as its text. It also appends msg to
        /// the status log, using a line break as separator only when the log already has visible
        /// text, and keeps the log's own progress value.
        /// </summary>
        protected void UpdateStatus(double progress, string msg)
        {
            _feature.ProgressUpdate.Update(progress, msg);

            var sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(_feature.StatusUpdate.Text))
            {
                sb.Append(_feature.StatusUpdate.Text);
                sb.Append(Environment.NewLine);
            }
            sb.Append(msg);

            _feature.StatusUpdate.Update(_feature.StatusUpdate.Progress, sb.ToString());
        }

        /// <summary>
        /// Same as the overload above, but keeps the progress bar at its current value and only
        /// changes its text.
        /// </summary>
        protected void UpdateStatus(string msg)
        {
            _feature.ProgressUpdate.Update(_feature.ProgressUpdate.Progress, msg);

            var sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(_feature.StatusUpdate.Text))
            {
                sb.Append(_feature.StatusUpdate.Text);
                sb.Append(Environment.NewLine);
            }
            sb.Append(msg);

            _feature.StatusUpdate.Update(_feature.StatusUpdate.Progress, sb.ToString());
        }

        /// <summary>
        /// Moves the progress bar only and leaves both its text and the status log unchanged.
        /// </summary>
        protected void UpdateStatus(double progress)
        {
            _feature.ProgressUpdate.Update(progress, _feature.ProgressUpdate.Text);
        }

        /// <summary>
        /// Splits a byte stream into 8-byte CAN frames on one ID, and pads the last frame with
        /// 0xFF. For example, 10 bytes give one frame with bytes 0 to 7 and a second frame with
        /// bytes 8 and 9 followed by six 0xFF bytes. An empty stream gives an empty array.
        /// </summary>
        protected CANMessageEx[] BuildCANMessages(byte[] byteStream, uint canId)
        {
            var totalBytes = new List<byte>();
            totalBytes.AddRange(byteStream);
            var messageList = new List<CANMessageEx>();
            var i = 0;
            while (byteStream != null && i < byteStream.Length)
            {
                if ((byteStream.Length - i) >= 8)
                {
                    messageList.Add(new CANMessageEx(canId, totalBytes.GetRange(i, 8).ToArray()));
                    i = i + 8;
                }
                else
                {
                    var message = new CANMessageEx(canId, new byte[8]);
                    messageList.Add(message);
                    for (var j = 0; j < 8; j++)
                    {
                        if (i < byteStream.Length)
                        {
                            message.Data[j] = byteStream[i++];
                        }
                        else
                        {
                            message.Data[j] = 0xff;
                        }
                    }
                }
            }
            return messageList.ToArray();
        }

        protected void SendRawCANMessage(CANMessageEx message)
        {
            ((IBP74EDataService)_dataService).SendRawCANMessage(message);
        }

        /// <summary>
        /// Returns true only when the count of program frames sent, resends included, reaches the
        /// number of frames built. The CRC reply at the end is only logged and does not affect the
        /// result. A missing file logs a message and returns false.
        /// </summary>
        protected bool TransferFile(string fileName, RamBSLRegion region, uint startAddress)
        {
            var isTransferComplete = false;
            if (File.Exists(fileName))
            {
                var fileInfo = new FileInfo(fileName);
                var firmwareBytes = File.ReadAllBytes(fileName);
                var crc = CRC32.Compute(firmwareBytes);

                var remainder = (firmwareBytes.Length % 4);
                // Each program frame carries 4 data bytes, so the frame count is the length
                // divided by 4, rounded up. For example, 10 bytes give remainder 2 and 3 frames.
                var messageCount = (firmwareBytes.Length / 4) + (remainder == 0 ? 0 : 1);
                UpdateStatus(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_PROGRAMMING", TranslationType));
                UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_TOTALBYTEINFILE", TranslationType), firmwareBytes.Length, fileInfo.Length, Environment.NewLine));
                UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_MESSAGESTOSEND", TranslationType), messageCount, Environment.NewLine));

                var programMessages = new CANMessageEx[messageCount];
                // The start frame holds the region, the 32-bit start address in little-endian
                // order and the low three bytes of the image length. Lengths of 16 MiB or more are
                // therefore cut to their lower 24 bits.
                var updateBegin = new CANMessageEx(0x258, new byte[] { (byte)region, (byte)(startAddress & 0xff), (byte)((startAddress >> 8) & 0xff),
                    (byte)((startAddress >> 16) & 0xff), (byte)((startAddress >> 24) & 0xff), (byte)((firmwareBytes.Length) & 0xff),
                    (byte)((firmwareBytes.Length >> 8) & 0xff), (byte)((firmwareBytes.Length >> 16) & 0xff)
                });

                var address = 0;
                var byteIndex = 0;

                // The count is lowered here so the loop below builds only full frames. The partial
                // frame is built afterwards, and the post-increment there restores the count. With
                // 10 bytes, the loop builds frames 0 and 1, and the partial frame goes into slot
                // 2.
                if (remainder != 0)
                {
                    messageCount--;
                }

                for (var i = 0; i < messageCount; i++)
                {
                    // Bytes 0 to 3 hold the byte offset from the image start, in little-endian
                    // order, and are not added to startAddress. Bytes 4 to 7 hold the next four
                    // image bytes.
                    programMessages[i] = new CANMessageEx(0x259, new byte[] { (byte)(address & 0xff), (byte)((address >> 8) & 0xff),
                        (byte)((address >> 16) & 0xff), (byte)((address >> 24) & 0xff),
                        firmwareBytes[byteIndex++], firmwareBytes[byteIndex++], firmwareBytes[byteIndex++], firmwareBytes[byteIndex++] });
                    address = address + 4;
                }
                // The tail frame pads the unused data bytes with 0x00, unlike BuildCANMessages,
                // which pads with 0xFF. With 10 bytes, the tail frame holds offset 8, bytes 8 and
                // 9, and two zero bytes.
                if (remainder != 0)
                {
                    var message = new byte[8];
                    message[0] = (byte)(address & 0xff);
                    message[1] = (byte)((address >> 8) & 0xff);
                    message[2] = (byte)((address >> 16) & 0xff);
                    message[3] = (byte)((address >> 24) & 0xff);
                    for (var i = 0; i < 4; i++)
                    {
                        if (i < remainder)
                        {
                            message[i + 4] = firmwareBytes[byteIndex++];
                        }
                        else
                        {
                            message[i + 4] = 0;
                        }
                    }
                    programMessages[messageCount++] = new CANMessageEx(0x259, message);
                }
                // No program frame is sent right after the start frame. Every data frame goes out
                // only in answer to an upload reply that names a byte range.
                SendRawCANMessage(updateBegin);

                var stopwatch = new Stopwatch();
                _fwUploadResponse = null;
                var messageIndex = 0;
                var resendMissedMessages = false;
                do
                {
                    stopwatch.Reset();
                    stopwatch.Start();
                    // Polls every 10 ms for up to 60 seconds. The field is filled by
                    // RawCANMessageReceived, so this loop blocks the calling thread until the
                    // module answers.
                    while (_fwUploadResponse == null && stopwatch.Elapsed.TotalSeconds < 60)
                    {
                        Thread.Sleep(10);
                    }
                    stopwatch.Reset();
                    if (_fwUploadResponse != null)
                    {
                        var data = _fwUploadResponse.Data;

                        var before = Convert.ToUInt32((_fwUploadResponse.Data[0] | (_fwUploadResponse.Data[1] << 8) | (_fwUploadResponse.Data[2] << 16) | (_fwUploadResponse.Data[3] << 24)));
                        var after = Convert.ToUInt32((_fwUploadResponse.Data[4] | (_fwUploadResponse.Data[5] << 8) | (_fwUploadResponse.Data[6] << 16) | (_fwUploadResponse.Data[7] << 24)));
                        UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_MISSEDMESAGES", TranslationType), before, after, Environment.NewLine));
                        _fwUploadResponse = null;
                        // The reply gives a start byte offset and a byte count. They become a
                        // first frame index (offset / 4) and a frame count (count / 4, rounded
                        // up), and the range is clipped to the array end. For example, before = 8
                        // and after = 6 give frames 2 and 3, clipped to frame 2 when only 3 frames
                        // exist.
                        var missedMsg = (int)(before / 4);
                        var missedMsgCount = (int)(after / 4) + (after % 4 == 0 ? 0 : 1);
                        var lastMsg = (int)Math.Min((long)missedMsg + missedMsgCount, programMessages.Length);
                        for (var i = missedMsg; i < lastMsg; i++)
                        {
                            // A new frame object is sent for each resend, built from the stored
                            // frame's ID and data.
                            var msg = new CANMessageEx(programMessages[i].Id, programMessages[i].Data);
                            SendRawCANMessage(msg);

                            messageIndex++;
                            // Progress is the share of frames sent so far, in percent, rounded to
                            // two decimals. For example, 1 of 3 gives 33.33.
                            var progress = Math.Round(((messageIndex * 1.0f / programMessages.Length * 1.0f) * 100.0f), 2);
                            UpdateStatus(progress);
                        }

                        // After a timeout this flag keeps its last value. A timeout on the first
                        // wait ends the loop with the flag still false and no frame sent.
                        resendMissedMessages = messageIndex < programMessages.Length;

                        stopwatch.Reset();
                        // The module's upload reply data is sent back unchanged on ID 0x25A after
                        // each range has been sent.
                        var transferComplete = new CANMessageEx(0x25a, data);
                        SendRawCANMessage(transferComplete);
                    }
                    else
                    {
                        UpdateStatus(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_RESEND_TIMEOUT", TranslationType));
                    }
                } while (resendMissedMessages);

                stopwatch.Reset();
                stopwatch.Start();
                // This field is not cleared in this method. A CRC reply stored earlier in this
                // state therefore ends the wait at once.
                while (_crcResponse == null && stopwatch.Elapsed.TotalSeconds < 60)
                {
                    Thread.Sleep(10);
                }
                if (_crcResponse != null)
                {
                    // The module's CRC and byte count are decoded in the same way as in
                    // UpdateFirmwareUploadCompleteStatus. They are logged next to the local CRC32
                    // and the file length so the two sides can be compared.
                    var crcData = new byte[] { _crcResponse.Data[0], _crcResponse.Data[1], _crcResponse.Data[2], _crcResponse.Data[3] };
                    var totalBytes = new byte[] { _crcResponse.Data[4], _crcResponse.Data[5], _crcResponse.Data[6], _crcResponse.Data[7] };
                    var moduleCrc = BitConverter.ToUInt32(crcData, 0);
                    var moduleSize = BitConverter.ToUInt32(totalBytes, 0);
                    UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_MODULE_SENT", TranslationType), firmwareBytes.Length, moduleCrc, Environment.NewLine));
                    UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_MODULE_SENT_DETAILS", TranslationType), crc, moduleSize, Environment.NewLine));
                }

                isTransferComplete = messageIndex >= programMessages.Length;
            }
            else
            {
                UpdateStatus(_metadataService.TranslationMetadata.Get("BP74EBLUpdate_IMG_NOTPRESENT", TranslationType));
            }
            return isTransferComplete;
        }

        /// <summary>
        /// Sends a reset frame on ID 0x262 that holds the region byte followed by seven zero bytes.
        /// No reply is awaited here.
        /// </summary>
        protected void ResetModule(RamBSLRegion region)
        {
            var reset = new CANMessageEx(0x262, new byte[] { (byte)region, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            SendRawCANMessage(reset);
        }
    }
}
