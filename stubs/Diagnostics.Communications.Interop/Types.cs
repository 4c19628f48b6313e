// Stand-in for the Diagnostics.Communications.Interop library (RP1210/D-PDU adapter access), which is not here: the types and keys that CommServices uses.
using System.Collections.Generic;

namespace Diagnostics.Communications
{
    public enum CANProtocol { CAN, J1939, CAN_ISOBUS, TP }

    public enum CANBaudRate { Baud250K, Baud500K, Baud250K29Bit, Baud500K29Bit, Baud1M }

    public enum UDSAddressingMode { Normal, NormalFixed, Extended, Mixed }

    public enum RP1210AdapterMediatorWrapper { Native, J2534 }

    /// <summary>Values of the VCI_MODE_KEY_NAME channel setting.</summary>
    public enum VCIModeValue { NATIVE, KPIT_DPDU }

    /// <summary>Names of the channel settings that a connection takes.</summary>
    public static class CommonConstants
    {
        public const string BAUD_RATE_KEY_NAME = "BAUD_RATE";
        public const string PROTOCOL_KEY_NAME = "PROTOCOL";
        public const string RECV_ADDR_KEY_NAME = "RECV_ADDR";
        public const string SEND_ADDR_KEY_NAME = "SEND_ADDR";
        public const string START_TP_FLAG_KEY_NAME = "START_TP_FLAG";
        public const string CPCS_DELAY_USECS_KEY_NAME = "CPCS_DELAY_USECS";
        public const string CP_STMIN_BYTE_KEY_NAME = "CP_STMIN_BYTE";
        public const string CP_P2_MAX_MS_KEY_NAME = "CP_P2_MAX_MS";
        public const string CP_P2STAR_MAX_MS_KEY_NAME = "CP_P2STAR_MAX_MS";
        public const string TST_PRSNT_DATA_KEY_NAME = "TST_PRSNT_DATA";
        public const string J1939_NETWORK_NAME_KEY_NAME = "J1939_NETWORK_NAME";
        public const string POS_RESPONSE_DATA_KEY_NAME = "POS_RESPONSE_DATA";
        public const string HANDLE_UDS_NRC21_FLAG_KEY_NAME = "HANDLE_UDS_NRC21_FLAG";
        public const string UDS_NRC21_COMPL_TIMOUT_KEY_NAME = "UDS_NRC21_COMPL_TIMOUT";
        public const string UDS_NRC21_REQ_TIME_KEY_NAME = "UDS_NRC21_REQ_TIME";
        public const string UDS_ADDR_MODE_KEY_NAME = "UDS_ADDR_MODE";
        public const string UDS_REGEN_MAPPING_KEY_NAME = "UDS_REGEN_MAPPING";
        public const string VCI_MODE_KEY_NAME = "VCI_MODE";
    }

    /// <summary>Text values of the baud rate and protocol settings.</summary>
    public static class RP1210Channel
    {
        public const string Baud_250K = "250K";
        public const string Baud_500K = "500K";
        public const string Baud_250K_29Bit = "250K_29BIT";
        public const string Baud_500K_29Bit = "500K_29BIT";
        public const string Baud_1M = "1M";
        public const string Protocol_CAN = "CAN";
        public const string Protocol_J1939 = "J1939";
        public const string Protocol_CAN_ISOBUS = "CAN_ISOBUS";
        public const string Protocol_TP = "TP";
    }

    public class EcuAddressMappingWrapper
    {
        public uint UniqueRespIdentifier { get; set; }
        public uint RequestId { get; set; }
        public uint ResponseId { get; set; }
    }

    public class RP1210ChannelConfiguration
    {
        public CANBaudRate BaudRate { get; set; } = CANBaudRate.Baud250K;
        public CANProtocol Protocol { get; set; } = CANProtocol.CAN;
        public uint ExpectedRxAddress { get; set; }
        public uint TxAddress { get; set; }
        public bool StartTesterPresent { get; set; }
        public uint CPCsDelayMicroseconds { get; set; }
        public byte CPStMinByte { get; set; }
        public uint CPP2MaxMilliseconds { get; set; }
        public uint CPP2StarMaxMilliseconds { get; set; }
        public byte[] J1939NetworkName { get; set; }
        public bool HandleUDSNrc21 { get; set; }
        public uint UDSNrc21CompletionTimeout { get; set; }
        public uint UDSNrc21RequestTime { get; set; }
        public UDSAddressingMode AddressingMode { get; set; }
        public List<EcuAddressMappingWrapper> EcuMappings { get; set; }
    }

    public class CANMessageWrapper
    {
        public uint Id { get; set; }
        public bool IsExtended { get; set; }
        public byte[] Data { get; set; }
        public CANProtocol Protocol { get; set; }
    }

    public class MessageReceivedEventArgs : System.EventArgs
    {
        public uint ConnectionId { get; set; }
        public CANMessageWrapper Message { get; set; }
    }

    public class RP1210AdapterInfo
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Vendor
    {
        public string Name { get; set; }
        public List<RP1210AdapterInfo> Adapters { get; set; } = new List<RP1210AdapterInfo>();
    }

    public class RP1210ExplorerInitializationContextWrapper
    {
        internal Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void AddOrUpdateProperty(string name, string value) => Properties[name] = value;
    }
}
