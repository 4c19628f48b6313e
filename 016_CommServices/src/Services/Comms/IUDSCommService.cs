/*
 * Extends ICommService with UDS services: diagnostic sessions, security access, DTC reading and
 * clearing, freeze frames, resets, communication control and a flashing set of erase, download,
 * transfer and exit calls. In UDS a download runs RequestDownload, then TransferData blocks, then
 * RequestTransferExit. Almost every timeout is a short in milliseconds, so nothing above 32767 can
 * be passed; only SendTesterPresent takes an int.
 */
using CommServices.Models;

using Common;
using Common.Models;

using System.Collections.Generic;

namespace CommServices.Services.Comms
{
    public interface IUDSCommService : ICommService
    {
        /// <summary>
        /// For UDS on ISO15765, there have to diagnostic sessions timeout to be maintained. We shall implement it on separate thread.
        /// </summary>
        bool SetSession(SessionType sessionType, short timeoutMilliSeconds = 2000, uint retryAttemptsCountOnFailure = 0, short retryDelayTimeMilliSeconds = 1000);

        bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000);

        List<DTCValue> ReadDTCs(byte statusMask);

        bool ClearDTCs();

        long ReadDTCCount(DTCValue dTCValue);

        /// <summary>
        /// In UDS a snapshot record number of 0xFF asks for all records, which is what the default
        /// requests.
        /// </summary>
        Dictionary<int, List<ParameterValue>> ReadFreezeFrameData(DTCValue dTCValue, byte occurenceCounter = 0xFF);

        void SetToolDetails(byte[] toolInstance, byte[] toolID, byte[] toolAppVersion);

        bool EraseMemory(short timeoutMilliSeconds = 500);

        bool EraseMemory(ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 500);

        ulong RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 100);

        /// <summary>
        /// UDS block sequence counters start at 1 for the first block after RequestDownload and
        /// wrap from 0xFF to 0x00, which the byte type matches.
        /// </summary>
        bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds = 100);

        bool RequestTransferExit(short timeoutMilliSeconds = 100);

        bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500);

        bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100);

        bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000);

        bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000);

        bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000);

        DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue);

        bool SendTesterPresent(bool suppressResponse, int timeoutMilliseconds = 1000);

        Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask);
    }
}
