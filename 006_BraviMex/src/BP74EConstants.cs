// Names the BP74E classes use; each value is its own name
// unless a caller needs another (keys of the channel settings, format strings, numbers).
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Exceptions;
using Diagnostics.Communications;

namespace BraviMex
{
    /// <summary>Column and item ids of the DTC feature; a column title is looked up as feature type + "." + id.</summary>
    public static class ConfigSignalConstants
    {
        public const string Air_Delta_Cylinder_01 = "Air_Delta_Cylinder_01";
        public const string Air_Delta_Cylinder_02 = "Air_Delta_Cylinder_02";
        public const string Air_Delta_Cylinder_03 = "Air_Delta_Cylinder_03";
        public const string Air_Delta_Cylinder_04 = "Air_Delta_Cylinder_04";
        public const string Battery_Voltage = "Battery_Voltage";
        public const string ButtonAddFreezeFrame = "ButtonAddFreezeFrame";
        public const string Category = "Category";
        public const string CategoryVersion = "CategoryVersion";
        public const string Control_Mode = "Control_Mode";
        public const string Coolant_Temp = "Coolant_Temp";
        public const string DTC = "DTC";
        public const string Diagnostic_Trouble_Code = "Diagnostic_Trouble_Code";
        public const string Engine_Rating_Governor = "Engine_Rating_Governor";
        public const string Engine_Speed = "Engine_Speed";
        public const string Engine_Speed_Governor = "Engine_Speed_Governor";
        public const string Engine_Torque_Percent = "Engine_Torque_Percent";
        public const string ErrorFlag = "ErrorFlag";
        public const string FFSourceAddress250 = "FFSourceAddress250";
        public const string Fmi = "Fmi";
        public const string Governor_Selected_Torque_Percent = "Governor_Selected_Torque_Percent";
        public const string In_Managed_Derate = "In_Managed_Derate";
        public const string Mnemonic = "Mnemonic";
        public const string Outside_Air_Temperature = "Outside_Air_Temperature";
        public const string Seg1_Lambda_Estimated = "Seg1_Lambda_Estimated";
        public const string Seg_Q_Sphi = "Seg_Q_Sphi";
        public const string SourceAddress250 = "SourceAddress250";
        public const string Spn = "Spn";
        public const string WT_Delta = "WT_Delta";
        public const string W_1_SD = "W_1_SD";
    }
    /// <summary>Bindable property names of the DTC and freeze-frame grid columns.</summary>
    public static class UidLiterals
    {
        public const string UID_BP74E_DTC_ACTUAL_ENGINE_TIMING_ADVANCE_COLUMN_TITLE = "UID_BP74E_DTC_ACTUAL_ENGINE_TIMING_ADVANCE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_ACTUAL_PERCENT_TORQUE_COLUMN_TITLE = "UID_BP74E_DTC_ACTUAL_PERCENT_TORQUE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_AIR_DELTA_CYLINDER_01_COLUMN_TITLE = "UID_BP74E_DTC_AIR_DELTA_CYLINDER_01_COLUMN_TITLE";
        public const string UID_BP74E_DTC_AIR_DELTA_CYLINDER_02_COLUMN_TITLE = "UID_BP74E_DTC_AIR_DELTA_CYLINDER_02_COLUMN_TITLE";
        public const string UID_BP74E_DTC_AIR_DELTA_CYLINDER_03_COLUMN_TITLE = "UID_BP74E_DTC_AIR_DELTA_CYLINDER_03_COLUMN_TITLE";
        public const string UID_BP74E_DTC_AIR_DELTA_CYLINDER_04_COLUMN_TITLE = "UID_BP74E_DTC_AIR_DELTA_CYLINDER_04_COLUMN_TITLE";
        public const string UID_BP74E_DTC_ALTERNATE_OUTPUT_1_COLUMN_TITLE = "UID_BP74E_DTC_ALTERNATE_OUTPUT_1_COLUMN_TITLE";
        public const string UID_BP74E_DTC_ALTERNATE_OUTPUT_2_COLUMN_TITLE = "UID_BP74E_DTC_ALTERNATE_OUTPUT_2_COLUMN_TITLE";
        public const string UID_BP74E_DTC_AMBIENT_AIR_TEMP_COLUMN_TITLE = "UID_BP74E_DTC_AMBIENT_AIR_TEMP_COLUMN_TITLE";
        public const string UID_BP74E_DTC_BATTERT_VOLTAGE_COLUMN_TITLE = "UID_BP74E_DTC_BATTERT_VOLTAGE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_CATEGORY_COLUMN_TITLE = "UID_BP74E_DTC_CATEGORY_COLUMN_TITLE";
        public const string UID_BP74E_DTC_COLUMN_TITLE = "UID_BP74E_DTC_COLUMN_TITLE";
        public const string UID_BP74E_DTC_DTC_VALUE_COLUMN_TITLE = "UID_BP74E_DTC_DTC_VALUE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_EGR_DESIRED_POSITION_COLUMN_TITLE = "UID_BP74E_DTC_EGR_DESIRED_POSITION_COLUMN_TITLE";
        public const string UID_BP74E_DTC_ENGINE_COOLANT_TEMPERATURE_COLUMN_TITLE = "UID_BP74E_DTC_ENGINE_COOLANT_TEMPERATURE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_ENGINE_SPEED_COLUMN_TITLE = "UID_BP74E_DTC_ENGINE_SPEED_COLUMN_TITLE";
        public const string UID_BP74E_DTC_FMI_COLUMN_TITLE = "UID_BP74E_DTC_FMI_COLUMN_TITLE";
        public const string UID_BP74E_DTC_GOVERNOR_CONTROL_MODE_COLUMN_TITLE = "UID_BP74E_DTC_GOVERNOR_CONTROL_MODE_COLUMN_TITLE";
        public const string UID_BP74E_DTC_LAMBDA_SEG1_COLUMN_TITLE = "UID_BP74E_DTC_LAMBDA_SEG1_COLUMN_TITLE";
        public const string UID_BP74E_DTC_MNEMONIC_COLUMN_TITLE = "UID_BP74E_DTC_MNEMONIC_COLUMN_TITLE";
        public const string UID_BP74E_DTC_NERNST_PUMPING_CELL_SHIFT_COLUMN_TITLE = "UID_BP74E_DTC_NERNST_PUMPING_CELL_SHIFT_COLUMN_TITLE";
        public const string UID_BP74E_DTC_RAW_ERROR_COLUMN_TITLE = "UID_BP74E_DTC_RAW_ERROR_COLUMN_TITLE";
        public const string UID_BP74E_DTC_SOURCE_ID_COLUMN_TITLE = "UID_BP74E_DTC_SOURCE_ID_COLUMN_TITLE";
        public const string UID_BP74E_DTC_SPN_COLUMN_TITLE = "UID_BP74E_DTC_SPN_COLUMN_TITLE";
        public const string UID_BP74E_FF_CATEGORY_COLUMN_TITLE = "UID_BP74E_FF_CATEGORY_COLUMN_TITLE";
        public const string UID_BP74E_FF_DTC_COLUMN_TITLE = "UID_BP74E_FF_DTC_COLUMN_TITLE";
        public const string UID_BP74E_FF_MNEMONIC_COLUMN_TITLE = "UID_BP74E_FF_MNEMONIC_COLUMN_TITLE";
        public const string UID_BP74E_GOVERNOR_ENGINE_OUTPUT_POWER_COLUMN_TITLE = "UID_BP74E_GOVERNOR_ENGINE_OUTPUT_POWER_COLUMN_TITLE";
        public const string UID_BP74E_GOVERNOR__ENGINE_SPEED_COLUMN_TITLE = "UID_BP74E_GOVERNOR__ENGINE_SPEED_COLUMN_TITLE";
    }
    /// <summary>Section ids of the DTC feature.</summary>
    public static class SectionIdConstants
    {
        public const string SectionActiveDTC = "SectionActiveDTC";
        public const string SectionButtons = "SectionButtons";
        public const string SectionFreezeFrame = "SectionFreezeFrame";
        public const string SectionInactiveDTC = "SectionInactiveDTC";
    }
    /// <summary>Translation keys of the serial-number update.</summary>
    public static class LanguageResourceKeys
    {
        public const string PDUSERIALNUMBERFAILEDWRITE = "PDUSERIALNUMBERFAILEDWRITE";
        public const string PDUSERIALNUMBERSUCCESSWRITE = "PDUSERIALNUMBERSUCCESSWRITE";
        public const string PDUSERIALNUMBERUPDATEPRODUCTSERIALSAVING = "PDUSERIALNUMBERUPDATEPRODUCTSERIALSAVING";
        public const string SERIALNUMBERVALIDATIONFAILED = "SERIALNUMBERVALIDATIONFAILED";
    }
    /// <summary>Translation keys of the bootloader update steps.</summary>
    public static class BMCFeatureTranslationKeyEnum
    {
        public const string FLASHING = "FLASHING";
        public const string IN_BOOTLOADER_MODE = "IN_BOOTLOADER_MODE";
        public const string SWITCHING_NODETO_BOOTLOAD_MODE = "SWITCHING_NODETO_BOOTLOAD_MODE";
        public const string SWITCHING_NODETO_BOOTLOAD_MODE_PROGRESS = "SWITCHING_NODETO_BOOTLOAD_MODE_PROGRESS";
        public const string UPDATE_SUCESSFULL = "UPDATE_SUCESSFULL";
    }
    /// <summary>Log texts of method entry and exit.</summary>
    public static class CommonStrings
    {
        public const string MethCompleted = "MethCompleted";
        public const string MethException = "MethException";
        public const string MethStarted = "MethStarted";
    }
    /// <summary>Keys of the CAN channel settings of the CANopen comm service.</summary>
    public static class BP74EConstants
    {
        public const string BaudRateKey = CommonConstants.BAUD_RATE_KEY_NAME, ReceiveCANIDKey = CommonConstants.RECV_ADDR_KEY_NAME, SendCANIDKey = CommonConstants.SEND_ADDR_KEY_NAME;
        public const string UseExtendedIdKey = "USE_EXTENDED_ID", VCITimeoutKey = "VCI_TIMEOUT";
        public const int VciBufferTimeout = 1000;
    }

    /// <summary>Controller.AdditionalArgs key that selects the comm protocol, and its J1939 value.</summary>
    public static class BP74EClientConfig
    {
        public const string SUPPORTED_PROTOCOL_TYPE = "SupportedProtocolType", SUPPORTED_PROTOCOL_TYPE_J1939 = "J1939";
    }

    /// <summary>SDO session keys: a request is keyed by index and subindex, a session request by the format itself.</summary>
    public static class LE4PConstants
    {
        public const string ModelDescription = "{0:X4}:{1:X2}";
    }

    /// <summary>Folders and files of the bootloader update under the application data folder.</summary>
    public static class BP74EFileLocations
    {
        public const string MISATIX_DIR = "MISATIX_DIR", BL_UPDATE_DIR = "BL_UPDATE_DIR", BP74E_SYLEZA = "BP74E_SYLEZA";
        public const string SYLEZA_4400_FW_FILE_NAME = "SYLEZA_4400_FW_FILE_NAME", TELEVUE_4400_FW_FILE_NAME = "TELEVUE_4400_FW_FILE_NAME";
    }

    public static class BP74EFlashParameters
    {
        public const string DL5AssyNumberId = "DL5AssyNumberId";
    }

    public static class BP74E_AR_RecipeEditorAppSyleZa
    {
        /// <summary>Any run of printable characters without spaces; empty is the row's starting (unchanged) value.</summary>
        public const string ProposedSerialNumberValidationRegex = @"^\S*$";
    }

    /// <summary>Error code of a failed validation (ValidationResult takes an int).</summary>
    public static class ValidationErrorLevel
    {
        public const int Error = 1;
    }

    /// <summary>Pack migration sets, by the metadata version of the pack: the numbers ExtractPackDataDialogContext picks for majors 7, 8 and 9.</summary>
    public enum PMUMigrationVersion : byte { SyleZa_6_2 = 4, SyleZa_6_9 = 5, SyleZa_8_5_1 = 6 }

    public static class DialogKeys
    {
        public const string PackCalFileExtensionFilter = "*" + FileExtensions.PackCal + "|*" + FileExtensions.PackCal;
    }

    public static class FileExtensions
    {
        public const string PackCal = ".packcal";
    }

    public static class TranslationConstants
    {
        public static class BusyMessages { public const string CreatingPackCalFile = "CreatingPackCalFile"; }
    }

    public static class TranslationMetadata
    {
        public const string PackApplied = "PackApplied";
    }

    /// <summary>Names of the pack data file that Apply reads.</summary>
    public static class Global
    {
        public static class Guids
        {
            public const string PssgMetadataMigrationDataFileExtractIdent = "PssgMetadataMigrationDataFileExtractIdent", PssgMetadataMigrationDataFileZipKeyIdent = "PssgMetadataMigrationDataFileZipKeyIdent";
        }
        public static class Constants
        {
            public static class PMUMigration
            {
                public const string PmuMigrationDataSet = "PmuMigrationDataSet", PmuMigrationDataSetParameterIdColumn = "PmuMigrationDataSetParameterIdColumn", PmuMigrationDataSetParameterValueColumn = "PmuMigrationDataSetParameterValueColumn";
                public const string PmuMigrationDataSetParameterValue1ColumnName = "PmuMigrationDataSetParameterValue1ColumnName", PmuMigrationDataSetParameterValue1ColumnValueSeperator = "-";
            }
            public static class DataType { public const string Numeric = "Numeric"; }
        }
        public static class Messages
        {
            public const string ParameterName = "ParameterName: ", WriteParameterSuccess = " WriteParameterSuccess", WriteParameterFailed = " WriteParameterFailed", PmuDataMigrationDataSetCorrupt = "PmuDataMigrationDataSetCorrupt";
        }
        public static class Exceptions { public const string CloneParamsPackcalFileExceptionMsg = "CloneParamsPackcalFileExceptionMsg"; }
    }

    /// <summary>Names of BP74EDataService: log texts, and the embedded pack migration data (table, columns, filter).</summary>
    internal static class Resources
    {
        public const string getBP74EDataService = "BP74EDataService", NODE = "node", TYPE_BYTE = "byte", TYPE_BOOLEAN = "bool";
        public const string ENTERING = "Entering", LEAVING = "Leaving", CAUGHT = "Caught exception";
        public const string PRODUCTSERIALNUMERIC = "PRODUCTSERIALNUMERIC", PRODUCTSERIALNUMERIC_PREFIX = "PRODUCTSERIALNUMERIC:";
        public const string BP74E_PackMigrationTemplate = "BraviMex.Resources.BP74E_PackMigrationTemplate.xsd", ResourceName = "BraviMex.Resources.BP74E_PMUMigrations.xml";
        public const string ConfigType = "ConfigType", BootRomVersion = "BootRomVersion = {0}", DisplayParam = "DisplayParam", Source = "Source";
    }

    /// <summary>CRC-32 (IEEE 802.3) of a buffer, computed by DotNetZip.</summary>
    public static class CRC32
    {
        public static uint Compute(byte[] data)
        {
            var crc = new Ionic.Crc.CRC32();
            crc.SlurpBlock(data, 0, data.Length);
            return (uint)crc.Crc32Result;
        }
    }
}

namespace BraviMex.Services.Diagnostic
{
    public static class ReflectionInfo
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentLocation() => new System.Diagnostics.StackFrame(1).GetMethod().Name;
    }

    public static class DiagnosticsErrorCodes
    {
        public const int BadArguments = (int)DiagnosticErrorCodes.InvalidArgument;
    }

    public static class CommsErrCodes
    {
        public const int NoComModulesFound = (int)CommServices.Services.CommsErrorCode.MODULE_DISCOVERY_FAILED;
    }
}

namespace BraviMex.Extensions
{
    public static class ObjectExtensions
    {
        public static string GetUnderlyingTypeFullName(this object value) => value?.GetType().FullName;
    }
}

namespace Applications.Core.DataModel
{
    /// <summary>A bound column whose content is of type T.</summary>
    public class ColumnBindingMetadata<T> : ColumnBindingMetadata
    {
        public ColumnBindingMetadata(string id, string bindablePropertyName) : base(id, bindablePropertyName, typeof(T)) { }
    }
}
