namespace MetadataServices.Models
{
    // Table and column names that the SQL in DBConstants is built from; the Database/*.sql scripts create these tables.
    public static class CategoryEntity
    {
        public const string TableName = "Categories", Id = "Id", SymbolicName = "SymbolicName", Name = "Name", QualifierW = "QualifierW", ConnectionType = "ConnectionType", Protocol = "Protocol";
    }

    public static class ProductEntity
    {
        public const string TableName = "Products", Id = "ID", CategoryId = "CategoryId", SymbolicName = "SymbolicName", BaudRate = "BaudRate", OBDSpecificProduct = "OBDSpecificProduct",
            VBATMin = "VBATMin", VBATMax = "VBATMax", SupportEngineOn = "SupportEngineOn", SupportEngineOff = "SupportEngineOff", SupportCEC = "SupportCEC", SupportAlarmview = "SupportAlarmview",
            SupportDPF = "SupportDPF", SupportEB = "SupportEB", SupportGas = "SupportGas", SupportEGRValve = "SupportEGRValve", SupportTankLevel = "SupportTankLevel", SupportEBOverride = "SupportEBOverride",
            SupportVPS = "SupportVPS", SupportCOP = "SupportCOP", SupportFaultFilter = "SupportFaultFilter", DisplayCategoryOrder = "DisplayCategoryOrder";
    }

    public static class ProductFeatureEntity
    {
        public const string TableName = "ProductFeatures", ProductId = "ProductId", FeatureId = "FeatureId";
    }

    public static class FeatureEntity
    {
        public const string TableName = "Features", Id = "ID", Name = "Name", EnableParameter = "EnableParameter", UserSelectableParameter = "UserSelectableParameter", ParentId = "ParentId", ReusedByFeature = "ReusedByFeature";
    }

    public static class ParameterEntity
    {
        public const string TableName = "Parameters", Id = "ID", SymbolicName = "SymbolicName", Pgn = "Pgn", Spn = "Spn", StartBit = "StartBit", BitLength = "BitLength", DataType = "DataType",
            Resolution = "Resolution", LowerRangeValue = "LowerRangeValue", UpperRangeValue = "UpperRangeValue", DisplayOrder = "DisplayOrder", VendorId = "VendorId", AlternateId = "AlternateId",
            Associatedons = "Associatedons", Associatedsns = "Associatedsns", GatewayTransmittable = "GatewayTransmittable", GatewayReceivedable = "GatewayReceivedable", Logged = "Logged",
            LoggedGroupIndex = "LoggedGroupIndex", LoggedExtended = "LoggedExtended", LoggedExtendedGroupIndex = "LoggedExtendedGroupIndex", Singlechoice = "Singlechoice", UnitId = "UnitId", FeatureId = "FeatureId";
    }

    public static class ConfigurationEntity
    {
        public const string TableName = "Configurations", Id = "Id", Name = "Name", Mnemonic = "Mnemonic", ProtocolMnemonicMapping = "ProtocolMnemonicMapping", PGN = "PGN", SPN = "SPN", StartBit = "StartBit",
            BitLength = "BitLength", PreferredDataType = "PreferredDataType", MinValue = "MinValue", MaxValue = "MaxValue", Resolution = "Resolution", Type = "Type", Offset = "Offset", Source = "Source",
            Multiplier = "Multiplier", ProtocolAddress = "ProtocolAddress", ProtocolLenghtIndex = "ProtocolLenghtIndex", ProtocolMappingPackIndex = "ProtocolMappingPackIndex", EncodingType = "EncodingType",
            UserSelectableUOMs = "UserSelectableUOMs", UOMId = "UOMId", InternalDatatype = "InternalDatatype", LiteralPrefix = "LiteralPrefix", LengthModifier = "LengthModifier", BankMemoryPage = "BankMemoryPage",
            ServiceNr = "ServiceNr", HardwareDecode = "HardwareDecode", SingleCompositeRegister = "SingleCompositeRegister", Unknown = "Unknown", InitTxReg = "InitTxReg", ShortCode = "ShortCode",
            ProductId = "ProductId", UnitSymbolicName = "UnitSymbolicName";
    }

    public static class RuleEntity
    {
        public const string TableName = "Rules", Id = "ID", Name = "Name", Enabled = "Enabled", ProductId = "ProductId", ConditionForDeviceRetorque = "ConditionForDeviceRetorque", OutofBound = "OutofBound",
            APModeId = "APModeId", EngineSpeedCheck = "EngineSpeedCheck", DefaultMessageRate = "DefaultMessageRate", FaultLengthModifier = "FaultLengthModifier";
    }

    public static class RoutineEntity
    {
        public const string TableName = "Routines", Id = "ID", Name = "Name", Isa95EquipmentType = "Isa95EquipmentType", TestId = "TestId", Metadata = "Metadata";
    }

    public static class UnitFamilyEntity
    {
        public const string TableName = "UnitFamilies", Id = "Id", SymbolicName = "unit_family";
    }

    public static class UnitEntity
    {
        public const string TableName = "Units", UFTableName = UnitFamilyEntity.TableName, Id = "Id", SymbolicName = "unit", Mnemonic = "unitMnemonic", Scale = "Scale", Offset = "Offset", UnitFamilyId = "UnitFamilyId";
    }

    public static class UnitConversionEntity
    {
        public const string TableName = "UOMConversions", UFTableName = UnitFamilyEntity.TableName, Id = "id", BaseScale = "BaseScale", BaseOffset = "BaseOffset", TargetScale = "TargetScale",
            TargetOffset = "TargetOffset", UnitFamilyId = "UnitFamilyId", ConversionTableUnitFamilyName = "ConversionTableUnitFamilyName";
    }

    public static class GroupEntity
    {
        public const string TableName = "Groups", Id = "Id", SymbolicName = "SymbolicName", Name = "Name";
    }

    public static class GroupParameterEntity
    {
        public const string TableName = "GroupParameters", ParameterId = "ParameterId", BankIndex = "BankIndex", Enabled = "Enabled", OrderNum = "OrderNum", IsLargeBank = "IsLargeBank",
            BitLength = "BitLength", UnitSymbol = "UnitSymbol", Scale = "Scale", Offset = "Offset";
    }

    public static class SupportedDaigSessionOTAParameterEntity
    {
        public const string TableName = "SupportedDiagSessionOTAParameters", Id = "Id", OrderNumber = "OrderNumber";
    }

    public static class CustomLiveDataGroupEntity
    {
        public const string TableName = "CustomLiveDataGroups", Id = "Id", ProductFamily = "ProductFamily", GroupId = "GroupId", PGN = "PGN", SPN = "SPN", OrderNum = "OrderNum", ScaleNum = "ScaleNum", OffsetNum = "OffsetNum";
    }

    public static class UserPreferencesEntity
    {
        public const string TableName = "UserPreferences", Id = "Id", Key = "Key", Products = "Products", Units = "Units";
    }

    public static class UserVehicleAccessSessionsEntity
    {
        public const string TableName = "UserVehicleAccessSessions", Id = "Id", PrimaryKeyId = "Id", BaseOnUnitId = "BaseOnUnitId", Site = "Site", DeviceId = "DeviceId", DateAndTime = "DateAndTime",
            OperatorName = "OperatorName", FleetId = "FleetId", VIN = "VIN", Engine = "Engine", Odometer = "Odometer", EngineHours = "EngineHours", MachineId = "MachineId", MachineMake = "MachineMake",
            MachineModel = "MachineModel", MachineYear = "MachineYear", OperatorId = "OperatorId", Product = "Product", Duration = "Duration";
    }
}
