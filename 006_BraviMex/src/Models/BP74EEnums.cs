/*
 * Shared enums, a grid-column interface and string constants for CANopen, J1939 and bootloader
 * work across the services. The enums give names to request kinds, node modes, MCU types and flash
 * start addresses. BP74EProgressStatus holds the status keys that are reported during firmware and
 * bootloader updates.
 */
using System;

namespace BraviMex.Models
{
    /// <summary>
    /// SDO request kinds; Read is first, so it is the default value of an uninitialised field.
    /// </summary>
    public enum SDORequestType { Read, Session, Write, BlockTransfer, Custom };
    public enum PDORequestType { TPDO1, TPDO2, TPDO3, RPDO1, RPDO2, RPDO3 };
    public enum CANOpenRequestType { SDO, PDO };
    /// <summary>
    /// The enum is backed by byte, so a member can be cast straight into a single byte of a CAN
    /// frame.
    /// </summary>
    public enum CANOpenCommand : byte
    {
        Read = 0x40
    }
    public enum CRCMethod { CRC16, CRC32 };
    public enum RamBSLRegion { XMC4400, XMC1404, LOCAL };
    /// <summary>
    /// Each member's value is the start address itself, so casting a member to uint gives the
    /// address. All six values fit in the default int base type; the largest is 0x20000000.
    /// </summary>
    public enum RamBSLStartAddress { XMC4400_BSL = 0x08000000, XMC4400_PSRAM = 0x1FFFC000, XMC4400_APP = 0x08010000, XMC1404_BSL = 0x10001000, XMC1404_RAMBSL = 0x20000000, XMC1404_APP = 0x10005000 };
    /// <summary>
    /// NotImplemented is set to -1, so default(DiagnosticSessionStatus) is Unknown (0). The members
    /// after it count up from 1, ending with SessionCompleted at 5.
    /// </summary>
    public enum DiagnosticSessionStatus
    {
        NotImplemented = -1,
        Unknown = 0,
        AccessDenialWithSeedRequestFailed,
        AccessDenialWithSeedExpired,
        AccessDenialWithInvalidKey,
        AccessGranted,
        SessionCompleted
    }

    /// <summary>
    /// Selected shares the value 1 with Single, so comparisons can't tell the two apart, and
    /// formatting the value 1 may give either name.
    /// </summary>
    public enum NodeSelectionMode
    {
        NotAvailable,
        Single,
        Multiple,
        Selected = Single
    }

    public enum NodeExecutionMode
    {
        Unknown,
        Bootloader,
        Application,
        CANOpen
    }
    /// <summary>
    /// Unknown is set to 0, so a freshly created field reads as Unknown until it is assigned a
    /// type.
    /// </summary>
    public enum MCUType { Unknown = 0, BMU, PMU, BMC };

    public enum CustomSDORequest { RebootInBootMode, RebootInAppMode, StayInBootMode };

    /// <summary>
    /// The members are not powers of two and have no Flags attribute, so they can't be OR-ed
    /// together as masks directly. They run consecutively from BOOT at 0 to CAL at 27; for example,
    /// BMU01 is 10 and BMU15 is 24.
    /// </summary>
    public enum FwUBitFlgs
    {
        BOOT,
        PMU1,
        PMU2,
        PMU3,
        PMU4,
        PMU5,
        PMU6,
        PMU7,
        BLOB,
        PDE,
        BMU01,
        BMU02,
        BMU03,
        BMU04,
        BMU05,
        BMU06,
        BMU07,
        BMU08,
        BMU09,
        BMU10,
        BMU11,
        BMU12,
        BMU13,
        BMU14,
        BMU15,
        XMC1404,
        XMC4400,
        CAL
    }

    /// <summary>
    /// Adds the CAN node id that a grid column belongs to, on top of the general column binding
    /// metadata.
    /// </summary>
    public interface IBP74EGridColumn : Applications.Core.DataModel.IColumnBindingMetadata
    { 
        byte NodeId { get; }
    }

    /// <summary>
    /// Every constant's value is the same as its own name. Either form can therefore be passed as a
    /// status key, for example to IBP74EFWUpdateCallback.UpdateStatus.
    /// </summary>
    public static class BP74EProgressStatus
    {
        public const string BL_UPDATE_STATUS_RAM_BSL_FW_ERROR_CODE_DATA_CODE = "BL_UPDATE_STATUS_RAM_BSL_FW_ERROR_CODE_DATA_CODE";
        public const string BL_UPDATE_STATUS_RAM_BSL_TOTAL_BYTES_RECEIVED_CRC_RECEIVER = "BL_UPDATE_STATUS_RAM_BSL_TOTAL_BYTES_RECEIVED_CRC_RECEIVER";
        public const string BL_UPDATE_STATUS_NOT_RUNNING_OR_LOADED = "BL_UPDATE_STATUS_NOT_RUNNING_OR_LOADED";
        public const string BL_UPDATE_STATUS_RUNNING_OR_LOADED = "BL_UPDATE_STATUS_RUNNING_OR_LOADED";
        public const string BL_UPDATE_STATUS_UNKNOWN = "BL_UPDATE_STATUS_UNKNOWN";
        public const string BL_UPDATE_STATUS_IDLE = "BL_UPDATE_STATUS_IDLE";
        public const string BL_UPDATE_STATUS_BUFFERING_DATA = "BL_UPDATE_STATUS_BUFFERING_DATA";
        public const string BL_UPDATE_STATUS_WRITING_DATA = "BL_UPDATE_STATUS_WRITING_DATA";
        public const string BL_UPDATE_STATUS_CALCULATING_CRC = "BL_UPDATE_STATUS_CALCULATING_CRC";
        public const string BL_UPDATE_STATUS_ERASING_REGION = "BL_UPDATE_STATUS_ERASING_REGION";
        public const string BL_UPDATE_STATUS_CAN_BSL_FW_STATUS_RESULT_XMC = "BL_UPDATE_STATUS_CAN_BSL_FW_STATUS_RESULT_XMC";
        public const string BL_UPDATE_STATUS_NO_RESPONSE_AFTER_TRANSFERRING_FILE_MODULE = "BL_UPDATE_STATUS_NO_RESPONSE_AFTER_TRANSFERRING_FILE_MODULE";
        public const string BL_UPDATE_STATUS_RAM_BSL_SENDING_FILE = "BL_UPDATE_STATUS_RAM_BSL_SENDING_FILE";
        public const string BL_UPDATE_STATUS_RAM_BSL_BYTES_IN_FILE = "BL_UPDATE_STATUS_RAM_BSL_BYTES_IN_FILE";
        public const string BL_UPDATE_STATUS_RAM_BSL_FRAMES_TO_TRANSFER = "BL_UPDATE_STATUS_RAM_BSL_FRAMES_TO_TRANSFER";
        public const string BL_UPDATE_STATUS_RAM_BSL_BYTE_OFFSET_REQUEST = "BL_UPDATE_STATUS_RAM_BSL_BYTE_OFFSET_REQUEST";
        public const string BL_UPDATE_STATUS_DID_NOT_RECEIVE_RESPONSE_IN_60_SEC = "BL_UPDATE_STATUS_DID_NOT_RECEIVE_RESPONSE_IN_60_SEC";
        public const string BL_UPDATE_STATUS_TOTAL_BYTES_SENT_RECEIVED_BY_MODULE = "BL_UPDATE_STATUS_TOTAL_BYTES_SENT_RECEIVED_BY_MODULE";
        public const string BL_UPDATE_STATUS_CRC_CALCULATED_RECEIVED_FROM_MODULE = "BL_UPDATE_STATUS_CRC_CALCULATED_RECEIVED_FROM_MODULE";
        public const string BL_UPDATE_STATUS_BSL_FILE_NOT_FORUND_ABORTING = "BL_UPDATE_STATUS_BSL_FILE_NOT_FORUND_ABORTING";
        public const string BL_UPDATE_STATUS_BOOTLOADING_MODULES = "BL_UPDATE_STATUS_BOOTLOADING_MODULES";
        public const string BL_UPDATE_STATUS_BMU_SILENCE_MESSAGE_SENT_TO_BMU = "BL_UPDATE_STATUS_BMU_SILENCE_MESSAGE_SENT_TO_BMU";
        public const string BL_UPDATE_STATUS_BOOTLOADING_MODULE_DO_NOT_CLOSE = "BL_UPDATE_STATUS_BOOTLOADING_MODULE_DO_NOT_CLOSE";
        public const string BL_UPDATE_STATUS_MODULE_IS_BOOTLOADED_NOW = "BL_UPDATE_STATUS_MODULE_IS_BOOTLOADED_NOW";
        public const string BL_UPDATE_STATUS_SUCCESSFULLY_UPDATE_XMC_CONTROLLER = "BL_UPDATE_STATUS_SUCCESSFULLY_UPDATE_XMC_CONTROLLER";
        public const string BL_UPDATE_STATUS_CAN_BSL_READY_TO_SEND_CHUNK = "BL_UPDATE_STATUS_CAN_BSL_READY_TO_SEND_CHUNK";
        public const string BL_UPDATE_STATUS_CAN_BSL_STARTING_FILE_TRANSFER = "BL_UPDATE_STATUS_CAN_BSL_STARTING_FILE_TRANSFER";
        public const string BL_UPDATE_STATUS_CAN_BSL_TRANSFERRED_WAITING_ON_RESPONSE = "BL_UPDATE_STATUS_CAN_BSL_TRANSFERRED_WAITING_ON_RESPONSE";
        public const string BL_UPDATE_STATUS_NO_RESPONSE_TO_INITIAL_MESSAGE_FOR_CAN_BSL = "BL_UPDATE_STATUS_NO_RESPONSE_TO_INITIAL_MESSAGE_FOR_CAN_BSL";
    }
}
