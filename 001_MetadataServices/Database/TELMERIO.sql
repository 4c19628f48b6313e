-- TELMERIO's own system metadata: run into "TELMERIO_Metadata.db" after SystemMetadata.sql, when the file is created.
-- TELMERIO, CYLADOR, MSCM, GEN45, GTIS5, ELFA3 and ZENVAZA: the audit trail that TELMERIO's audit-trail service reads
-- (its records as one collection).
INSERT INTO Features VALUES ('AuditTrail', '{"Id":"AuditTrail","ReadService":"AUDIT_TRAIL"}');
INSERT INTO Parameters VALUES
  ('AUDIT_TRAIL', '{"Id":"AUDIT_TRAIL","NameMnemonic":"AUDIT_TRAIL","DataType":"Collection"}', 0, 0, 'AuditTrail');

-- The tests screen's and special-features screen's lists (each id is one the DTSF container serves), the health monitor's
-- coolant watch, the heater test, the power-train control log and the real-time clock, the parameters they read, the work
-- order's identity, the CAN repeater's state, and the routines the gateway and the flash run.
INSERT INTO Features VALUES
  ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"DT_J1939DataLinkControlTest","Mnemonic":"DT_J1939DataLinkControlTest"},{"Id":"DT_HeaterControlTest","Mnemonic":"DT_HeaterControlTest"},
    {"Id":"DT_CoolantHeaterReset","Mnemonic":"DT_CoolantHeaterReset"},{"Id":"DT_BatteryRefrigerantCompressorOverride","Mnemonic":"DT_BatteryRefrigerantCompressorOverride"},
    {"Id":"DT_ThermalManagementTest","Mnemonic":"DT_ThermalManagementTest"},{"Id":"DT_CoolingFansControlTest","Mnemonic":"DT_CoolingFansControlTest"},{"Id":"DT_SetupForDynamometer","Mnemonic":"DT_SetupForDynamometer"}]}'),
  ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"SF_SAEJ1939PowertrainControl","Mnemonic":"SF_SAEJ1939PowertrainControl"},{"Id":"SF_BatteryPacksEnergyThroughput","Mnemonic":"SF_BatteryPacksEnergyThroughput"},
    {"Id":"SF_BatteryPackLogs","Mnemonic":"SF_BatteryPackLogs"},{"Id":"SF_SAEJ1939MuxFaultData","Mnemonic":"SF_SAEJ1939MuxFaultData"},{"Id":"SF_RealTimeClock","Mnemonic":"SF_RealTimeClock"},
    {"Id":"SF_ChargeSessionHistory","Mnemonic":"SF_ChargeSessionHistory"},{"Id":"SF_SCMDataExtraction","Mnemonic":"SF_SCMDataExtraction"},{"Id":"SF_BatteryPackIsolationReset","Mnemonic":"SF_BatteryPackIsolationReset"}]}'),
  ('CONTROLLERHEALTHMONITOR', '{"Id":"CONTROLLERHEALTHMONITOR","HealthParameters":[{"Id":"COOLANT","Did":"COOLANT_TEMP","StaticMessageTemplate":"Coolant {value}","Rules":[{"Limit":{"operator":">","value":100},"Message":"Coolant hot: {value}"}]}]}'),
  ('DT_HeaterControlTest', '{"Id":"DT_HeaterControlTest","Mnemonic":"DT_HeaterControlTest","OperationParameterId":"HeaterControlTest","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"HeaterEnvGeneratorOneTestCommand","Type":"DROPDOWN","ArgumentName":"HeaterEnvGeneratorOneTestCommand","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"OFF"},{"Index":1,"Mnemonic":"ON"}]},
    {"Id":"HeaterEnvGeneratorTwoTestCommand","Type":"DROPDOWN","ArgumentName":"HeaterEnvGeneratorTwoTestCommand","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"OFF"},{"Index":1,"Mnemonic":"ON"}]}]},
    {"Type":"Status"},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('SF_SAEJ1939PowertrainControl', '{"Id":"SF_SAEJ1939PowertrainControl","Mnemonic":"SF_SAEJ1939PowertrainControl","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"LOG","Type":"GRID","Columns":[
    {"Mnemonic":"D1 - ECM - Power-Train Control_Mode [3.4.1 - 63]"},{"Mnemonic":"D1 - ECM - Power-Train Control_Trip Duration [3.4.1 - 69]"},{"Mnemonic":"D1 - ECM - Power-Train Control_Source Address [3.4.1 - 35]"}]}]}]}');
INSERT INTO Parameters VALUES
  ('RTCValueDID', '{"Id":"RTCValueDID","NameMnemonic":"RTCValueDID","DataType":"UINT32"}', 0, 0, NULL),
  ('KeyOnTime', '{"Id":"KeyOnTime","NameMnemonic":"KeyOnTime","DataType":"UINT32"}', 0, 0, NULL),
  ('ECM_SA_J1939_Control_See_Mode', '{"Id":"ECM_SA_J1939_Control_See_Mode","NameMnemonic":"ECM_SA_J1939_Control_See_Mode","DataType":"UINT8"}', 0, 0, NULL),
  ('LogParameter_SaeJ1939PowerTrainControl', '{"Id":"LogParameter_SaeJ1939PowerTrainControl","NameMnemonic":"LogParameter_SaeJ1939PowerTrainControl","DataType":"Collection"}', 0, 0, NULL),
  ('Product_Id', '{"Id":"Product_Id","NameMnemonic":"Product_Id","DataType":"STRING"}', 0, 0, NULL),
  ('Panel_1_Mfg_Serial_Number', '{"Id":"Panel_1_Mfg_Serial_Number","NameMnemonic":"Panel_1_Mfg_Serial_Number","DataType":"STRING"}', 0, 0, NULL),
  ('cnReadValTCR', '{"Id":"cnReadValTCR","NameMnemonic":"cnReadValTCR","DID":"F1A0","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL),
  ('cnCaptureValTCR', '{"Id":"cnCaptureValTCR","NameMnemonic":"cnCaptureValTCR","DID":"F1A1","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL);
-- The code runs these with no arguments; their request bytes (routine ids) are not in the code.
INSERT INTO Routines (ID, Name, Metadata) SELECT column1, column1, json_object('Id', column1, 'Name', column1) FROM (VALUES
  ('SetCANRepeater'), ('DisableCommunication'), ('TELMERIO_SET_DIGITAL_SIGNATURE_KEY_INDEX'));
-- The unit's product id (the reflash restores its optional values only to the product its file names), its manual override
-- (which the write-mode rule reads), its boot-mode interface switch (which the reflash's first step reads) and its supported and
-- enabled password lists.
INSERT INTO Parameters VALUES
  ('PID', '{"Id":"PID","NameMnemonic":"PID","DataType":"STRING"}', 0, 0, NULL),
  ('268435456', '{"Id":"268435456","NameMnemonic":"268435456","DataType":"UINT8"}', 0, 0, NULL),
  ('BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH', '{"Id":"BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH","NameMnemonic":"BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH","DataType":"UINT8"}', 0, 0, NULL),
  ('j8ZZEJSJy', '{"Id":"j8ZZEJSJy","NameMnemonic":"j8ZZEJSJy","DataType":"Collection"}', 0, 0, NULL),
  ('PUIEJgveK', '{"Id":"PUIEJgveK","NameMnemonic":"PUIEJgveK","DataType":"Collection"}', 0, 0, NULL);

-- The other tests and special features of the lists above: each one's sections (its grid's columns by the mnemonics its service
-- binds), the parameters its service reads and the routines it runs (a test's start runs "RID_" + its OperationParameterId,
-- the data extraction's "SesStartMon" + it).
INSERT INTO Features VALUES
  ('DT_J1939DataLinkControlTest', '{"Id":"DT_J1939DataLinkControlTest","Mnemonic":"DT_J1939DataLinkControlTest","OperationParameterId":"J1939DataLinkControlTest","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"DEVICES","Type":"GRID","Columns":[{"Mnemonic":"Device_Name"},{"Mnemonic":"Device_State_with_colon","Type":"CHECKBOX"},{"Mnemonic":"Device_Blocked"}]}]},
    {"Type":"Status"},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('DT_CoolantHeaterReset', '{"Id":"DT_CoolantHeaterReset","Mnemonic":"DT_CoolantHeaterReset","OperationParameterId":"CoolantHeaterReset","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"CoolantHeaterResetPulseDuration","Type":"DROPDOWN","ArgumentName":"CoolantHeaterResetPulseDuration","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"CoolantHeaterResetPulseDuration_0"}]}]},
    {"Type":"Status"},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('DT_BatteryRefrigerantCompressorOverride', '{"Id":"DT_BatteryRefrigerantCompressorOverride","Mnemonic":"DT_BatteryRefrigerantCompressorOverride","OperationParameterId":"BatteryRefrigerantCompressorOverride","SectionInfo":[
    {"Type":"Status","ParameterId":"BatteryRefrigerantCompressorOverrideStatus","StatusInfo":[{"Key":0,"Mnemonic":"DT_STATUS_INACTIVE"},{"Key":1,"Mnemonic":"DT_STATUS_ACTIVE"}]},
    {"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('DT_ThermalManagementTest', '{"Id":"DT_ThermalManagementTest","Mnemonic":"DT_ThermalManagementTest","OperationParameterId":"ThermalManagementTest","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"ENGINE1_OVER_TEMP","Type":"TEXTBOX","ArgumentName":"ENGINE1_OVER_TEMP"},{"Id":"COOL_TEMP","Type":"TEXTBOX","ArgumentName":"COOL_TEMP"},
    {"Id":"TRANS_MUST_COOL","Type":"TEXTBOX","ArgumentName":"TRANS_MUST_COOL"},{"Id":"TRANS_OVER_TEMP","Type":"TEXTBOX","ArgumentName":"TRANS_OVER_TEMP"}]},
    {"Type":"Status"},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('DT_CoolingFansControlTest', '{"Id":"DT_CoolingFansControlTest","Mnemonic":"DT_CoolingFansControlTest","OperationParameterId":"CoolingFansControlTest","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"CoolingFanOneTestCommand","Type":"DROPDOWN","ArgumentName":"CoolingFanOneTestCommand","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"OFF"},{"Index":1,"Mnemonic":"ON"}]},
    {"Id":"CoolingFanTwoTestCommand","Type":"DROPDOWN","ArgumentName":"CoolingFanTwoTestCommand","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"OFF"},{"Index":1,"Mnemonic":"ON"}]}]},
    {"Type":"Status"},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('DT_SetupForDynamometer', '{"Id":"DT_SetupForDynamometer","Mnemonic":"DT_SetupForDynamometer","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"DEVICES","Type":"GRID","Columns":[
    {"Mnemonic":"TRANS_DT_SETUP_BLOCK_DEVICE_NAME"},{"Mnemonic":"TRANS_DT_SETUP_BLOCK_DEVICE_VALUE"},{"Mnemonic":"TRANS_DT_SETUP_BLOCK_DEVICE_ICON","Type":"CHECKBOX"}]}]},
    {"Type":"Footer","Items":[{"Id":"DT_SETUP_OK","Type":"BUTTON","Action":"OK"}]}]}'),
  ('SF_BatteryPacksEnergyThroughput', '{"Id":"SF_BatteryPacksEnergyThroughput","Mnemonic":"SF_BatteryPacksEnergyThroughput","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"PACKS","Type":"GRID","Columns":[
    {"Mnemonic":"Count"},{"Mnemonic":"Item"},{"Mnemonic":"Value"}]}]},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('SF_BatteryPackLogs', '{"Id":"SF_BatteryPackLogs","Mnemonic":"SF_BatteryPackLogs","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"PT_BATT_DEV_LOGS","Type":"GRID","Columns":[
    {"Mnemonic":"DTR_7d_FAULT_CODE"},{"Mnemonic":"DTR_7d_FAULT_VALUE_1"}]}]}]}'),
  ('SF_SAEJ1939MuxFaultData', '{"Id":"SF_SAEJ1939MuxFaultData","Mnemonic":"SF_SAEJ1939MuxFaultData","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"J1939MuxTimeoutFaultDataLog","Type":"GRID","Columns":[
    {"Mnemonic":"KeyOnTimeGridHeader"},{"Mnemonic":"EcmRealtimeGridHeader"},{"Mnemonic":"MuxComponentOrDataParamGridHeader"},{"Mnemonic":"StatusGridHeader"}]}]}]}'),
  ('SF_RealTimeClock', '{"Id":"SF_RealTimeClock","Mnemonic":"SF_RealTimeClock","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"RTC","Type":"SCMDATETIME"}]}]}'),
  ('SF_ChargeSessionHistory', '{"Id":"SF_ChargeSessionHistory","Mnemonic":"SF_ChargeSessionHistory","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"SESSIONS","Type":"GRID","Columns":[
    {"Mnemonic":"TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ID"}]}]}]}'),
  ('SF_SCMDataExtraction', '{"Id":"SF_SCMDataExtraction","Mnemonic":"SF_SCMDataExtraction","OperationParameterId":"SCMDataExtraction","SectionInfo":[{"Type":"Status"},
    {"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('SF_BatteryPackIsolationReset', '{"Id":"SF_BatteryPackIsolationReset","Mnemonic":"SF_BatteryPackIsolationReset","OperationParameterId":"BatteryPackIsolationReset","SectionInfo":[{"Type":"Status"},
    {"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON","Action":"DT_INPUT_BTNSTART"}]}]}');
-- The parameters they read (the charge sessions' list names the parameter of each of its grid's columns).
INSERT INTO Parameters VALUES
  ('DatalinkControlSupportedDevices', '{"Id":"DatalinkControlSupportedDevices","NameMnemonic":"DatalinkControlSupportedDevices","DataType":"ARRAY_INT8"}', 0, 0, NULL),
  ('DatalinkControlBlockedDevices', '{"Id":"DatalinkControlBlockedDevices","NameMnemonic":"DatalinkControlBlockedDevices","DataType":"ARRAY_INT32"}', 0, 0, NULL),
  ('BatteryRefrigerantCompressorOverrideStatus', '{"Id":"BatteryRefrigerantCompressorOverrideStatus","NameMnemonic":"BatteryRefrigerantCompressorOverrideStatus","DataType":"UINT8"}', 0, 0, NULL),
  ('DT_PARAM_SUPPORTED_DEVICES', '{"Id":"DT_PARAM_SUPPORTED_DEVICES","NameMnemonic":"DT_PARAM_SUPPORTED_DEVICES","DataType":"VT_NULLABLE_UINT_ARRAY"}', 0, 0, NULL),
  ('DT_PARAM_BLOCKED_DEVICES', '{"Id":"DT_PARAM_BLOCKED_DEVICES","NameMnemonic":"DT_PARAM_BLOCKED_DEVICES","DataType":"VT_NULLABLE_INT_ARRAY"}', 0, 0, NULL),
  ('Locomotive_Bundle.Locomotive_AC_P_S1_Battery_Index.Battery_Pack_Status_Enable', '{"Id":"Locomotive_Bundle.Locomotive_AC_P_S1_Battery_Index.Battery_Pack_Status_Enable","NameMnemonic":"Battery_Pack_Status_Enable","DataType":"Collection"}', 0, 0, NULL),
  ('Locomotive_Bundle.Locomotive_Unit.Consist_SerialNumber', '{"Id":"Locomotive_Bundle.Locomotive_Unit.Consist_SerialNumber","NameMnemonic":"Consist_SerialNumber","DataType":"STRING"}', 0, 0, NULL),
  ('PT_BATT_DEV_LOGS', '{"Id":"PT_BATT_DEV_LOGS","NameMnemonic":"PT_BATT_DEV_LOGS","DataType":"Collection"}', 0, 0, NULL),
  ('J1939MuxTimeoutFaultDataLog', '{"Id":"J1939MuxTimeoutFaultDataLog","NameMnemonic":"J1939MuxTimeoutFaultDataLog","DataType":"Collection"}', 0, 0, NULL),
  ('CFGRecentChargeSessionSize', '{"Id":"CFGRecentChargeSessionSize","NameMnemonic":"CFGRecentChargeSessionSize","DataType":"Collection"}', 0, 0, NULL),
  ('CFGRecentChargeSessionHistory_EnergyDelivered', '{"Id":"CFGRecentChargeSessionHistory_EnergyDelivered","NameMnemonic":"CFGRecentChargeSessionHistory_EnergyDelivered","DataType":"Collection"}', 0, 0, NULL);
-- Their request bytes are not in the code either.
INSERT INTO Routines (ID, Name, Metadata) SELECT column1, column1, json_object('Id', column1, 'Name', column1, 'InputArgs', json('[]'), 'OutputArgs', json('[]')) FROM (VALUES
  ('RID_J1939DataLinkControlTest'), ('DatalinkControlRoutine'), ('RID_CoolantHeaterReset'), ('RID_BatteryRefrigerantCompressorOverride'), ('RID_ThermalManagementTest'),
  ('RID_CoolingFansControlTest'), ('DT_CMD_BLOCKDEVICE'), ('SesStartMonSCMDataExtraction'), ('RID_BatteryPackIsolationReset'));
