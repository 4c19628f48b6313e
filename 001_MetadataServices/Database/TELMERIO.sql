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
  ('DT_HeaterControlTest', '{"Id":"DT_HeaterControlTest","Mnemonic":"DT_HeaterControlTest","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"HeaterEnvGeneratorOneTestCommand","Type":"DROPDOWN","DefaultValue":"0","Options":[{"Index":0,"Text":"OFF"},{"Index":1,"Text":"ON"}]},
    {"Id":"HeaterEnvGeneratorTwoTestCommand","Type":"DROPDOWN","DefaultValue":"0","Options":[{"Index":0,"Text":"OFF"},{"Index":1,"Text":"ON"}]}]},{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Type":"BUTTON"}]}]}'),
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
