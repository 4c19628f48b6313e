-- System metadata (each "<system id or category>_Metadata.db"): every family's system, its features, parameters
-- with units, rules, and the unit families, units and conversions. Run once into an empty file on first use.
CREATE TABLE Products (ID TEXT PRIMARY KEY, Metadata TEXT);
CREATE TABLE Features (ID TEXT PRIMARY KEY, Metadata TEXT);
CREATE TABLE ProductFeatures (ProductId TEXT, FeatureId TEXT);
CREATE TABLE Parameters (ID TEXT PRIMARY KEY, Metadata TEXT, Pgn INTEGER, Spn INTEGER, FeatureId TEXT);
CREATE TABLE Rules (ID TEXT PRIMARY KEY, Metadata TEXT, Name TEXT, Enabled INTEGER, ProductId TEXT, ConditionForDeviceRetorque TEXT, OutofBound TEXT,
  APModeId TEXT, EngineSpeedCheck TEXT, DefaultMessageRate INTEGER, FaultLengthModifier TEXT);
CREATE TABLE Routines (ID TEXT PRIMARY KEY, Name TEXT, Isa95EquipmentType TEXT, TestId TEXT, Metadata TEXT);
CREATE TABLE UnitFamilies (Id INTEGER PRIMARY KEY, unit_family TEXT, usa_unit TEXT, uk_unit TEXT, metric_unit TEXT, latin_american_unit TEXT);
CREATE TABLE Units (Id INTEGER PRIMARY KEY, unit TEXT, unitMnemonic TEXT, Scale REAL, Offset REAL, UnitFamilyId INTEGER);
CREATE TABLE UOMConversions (id INTEGER PRIMARY KEY, source_unit TEXT, dest_unit TEXT, scaler REAL, offset REAL);

INSERT INTO Products SELECT column1, json_object('Id', column1, 'SupportedFeatures', json_array('LIVEDATA', 'DTCs', 'SNR'),
  'productconfiguration', json_object('WORKORDERCONFIG', json_object('SUPPORTS_TEMPLATE_TRANSFER', json('true'), 'SUPPORTS_TEMPLATE_CREATION', json('true')))) FROM (VALUES
  ('TELMERIO'), ('Norledor'), ('Galrotec'), ('BMS'), ('MSCM'), ('CYLADOR'), ('GEN45'), ('ZENVAZA'), ('ELFA3'), ('CANY2'), ('BP 74E'),
  ('VCCU'), ('CCU2'), ('CCU1 (ZENVAZA)'), ('GTIS5'), ('Coolant Heater (PWM)'), ('Nexus'));

INSERT INTO Features VALUES ('LIVEDATA', '{"Id":"LIVEDATA","DisplayOrder":1}'), ('SNR', '{"Id":"SNR","DisplayOrder":3}'),
  ('DTCs', '{"Id":"DTCs","DisplayOrder":2,"StatusMask":255,"DTC":[{"Id":"P1A2B","Code":6699,"SPN":110,"FMI":0,"DescMnemonic":"COOLANT"}],"DTCStatus":[{"Index":9,"Mnemonic":"ACTIVE"}]}'),
  ('DML', '{"Id":"DML","Parameters":["COOLANT_TEMP","VEHICLE_DISTANCE","ENGINE_HOURS"]}'),
  ('DATAPLATE', '{"Id":"DATAPLATE","Parameters":["ECMSN"]}'),
  ('FNP', '{"Id":"FNP","Elements":[{"DID":"MAX_SPEED","Feature":false,"DisplayValue":true,"Adjustable":true}],"Parameters":["MAX_SPEED"]}');
INSERT INTO ProductFeatures SELECT ID, 'SNR' FROM Products;

INSERT INTO Parameters VALUES
  ('COOLANT_TEMP', '{"Id":"COOLANT_TEMP","NameMnemonic":"COOLANT_TEMP","DID":"F105","UnitMnemonic":"degC","UnitFamily":"TEMPERATURE","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":-40,"Min":-40,"Max":210,"Rules":["COOLANT_TEMP_RANGE"]}', 65262, 110, 'LIVEDATA'),
  ('VEHICLE_DISTANCE', '{"Id":"VEHICLE_DISTANCE","NameMnemonic":"VEHICLE_DISTANCE","DID":"F106","UnitMnemonic":"km","UnitFamily":"DISTANCE","StartBit":0,"BitLength":32,"ScalarMultiplier":0.125,"Offset":0,"Min":0,"Max":526385151.9}', 65248, 245, 'LIVEDATA'),
  ('ENGINE_HOURS', '{"Id":"ENGINE_HOURS","NameMnemonic":"ENGINE_HOURS","DID":"F107","UnitMnemonic":"h","UnitFamily":"TIME","StartBit":0,"BitLength":32,"ScalarMultiplier":0.05,"Offset":0,"Min":0,"Max":210554060.75}', 65260, 247, 'SNR'),
  ('ECMSN', '{"Id":"ECMSN","NameMnemonic":"ECMSN","DID":"F18C","DataType":"STRING"}', 0, 0, 'DATAPLATE'),
  ('MAX_SPEED', '{"Id":"MAX_SPEED","NameMnemonic":"MAX_SPEED","DataType":"UINT8","BitLength":8,"Min":0,"Max":255,"ScalarMultiplier":1,"IncludeInTemplate":true}', 0, 0, 'FNP');

INSERT INTO Rules (ID, Metadata, Name, Enabled) VALUES ('COOLANT_TEMP_RANGE', '{"Id":"COOLANT_TEMP_RANGE","Type":"Range","Rule":"COOLANT_TEMP >= -40 && COOLANT_TEMP <= 150"}', 'COOLANT_TEMP_RANGE', 1);

INSERT INTO UnitFamilies VALUES (1, 'TEMPERATURE', 'degF', 'degC', 'degC', 'degC'), (2, 'DISTANCE', 'mi', 'mi', 'km', 'km'), (3, 'TIME', 'h', 'h', 'h', 'h');
INSERT INTO Units VALUES (1, 'degC', 'UNIT_DEGC', 1, 0, 1), (2, 'degF', 'UNIT_DEGF', 1.8, 32, 1), (3, 'km', 'UNIT_KM', 1, 0, 2), (4, 'mi', 'UNIT_MI', 0.621371192, 0, 2), (5, 'h', 'UNIT_HOUR', 1, 0, 3);
INSERT INTO UOMConversions VALUES (1, 'degC', 'degF', 1.8, 32), (2, 'degF', 'degC', 0.5555555556, -17.7777777778), (3, 'km', 'mi', 0.621371192, 0), (4, 'mi', 'km', 1.609344, 0);

-- A routine's Metadata is its properties: the input arguments make the request bytes in byte order, the output arguments read the response.
INSERT INTO Routines (ID, Name, Metadata) VALUES ('StartRoutine', 'StartRoutine', '{"Id":"StartRoutine","Name":"StartRoutine","InputArgs":[
  {"Id":"RID","BytePosition":2,"BitLength":16,"CodedValue":515,"Type":"CodedValue"},{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},
  {"Id":"START","BytePosition":1,"BitLength":8,"CodedValue":1,"Type":"CodedValue"}],
  "OutputArgs":[{"Id":"ECHO","BytePosition":0,"BitLength":32,"Type":"CodedValue"},{"Id":"STATUS","BytePosition":4,"Type":"Value","Properties":{"Id":"STATUS","BitLength":8,"DataType":"Long"}}]}');

-- TELMERIO, CYLADOR, MSCM, GEN45, GTIS5, ELFA3 and ZENVAZA: the audit trail that TELMERIO's audit-trail service reads
-- (its records as one collection).
INSERT INTO Features VALUES ('AuditTrail', '{"Id":"AuditTrail","ReadService":"AUDIT_TRAIL"}');
INSERT INTO Parameters VALUES
  ('AUDIT_TRAIL', '{"Id":"AUDIT_TRAIL","NameMnemonic":"AUDIT_TRAIL","DataType":"Collection"}', 0, 0, 'AuditTrail');

-- BMS, CAN Y2, VCCU, CCU2, CCU1, Nexus, BP 74E, Norledor, Galrotec, the coolant heater, the accessory inverter and SelreBex/MPCM:
-- the features each family's feature factory and DTSF container serve, one plainest row each, and the parameters and routines they read.
-- Each product's SupportedFeatures gains the features its screens list (appended to the list above).
WITH Added(ProductId, Features) AS (VALUES ('BMS', '["DIAGNOSTICSTESTS"]'), ('Nexus', '["BATTERYDASHBOARD"]'), ('Coolant Heater (PWM)', '["SPECIALFEATURES"]'),
  ('CCU2', '["SPECIALFEATURES"]'),
  ('Norledor', '["COMMISSIONING","BMSSYSTEM","BMSPACK1","BMSPACK2","DCDCCONVERTER","DCFC","EM2","ONBOARDCHARGER","ACCESSORTINVERTERS"]'),
  ('Galrotec', '["TEMPERATUREMONITOR","FCCSTARTUP","SERVICE","ERROR","SSAGRAPH","SSBGRAPH","OCB","FCCCONFIGURATION","SSA","SSB","FCCSYSTEM","FCPMDIAGNOSTICS","SYSTEMDIAGNOSTICS","FCVM","DATALOGGING"]'))
UPDATE Products SET Metadata = json_set(Metadata, '$.SupportedFeatures', (SELECT json_group_array(value) FROM (SELECT value FROM json_each(Products.Metadata, '$.SupportedFeatures')
  UNION ALL SELECT value FROM json_each((SELECT Features FROM Added WHERE ProductId = Products.ID))))) WHERE ID IN (SELECT ProductId FROM Added);

-- The DTSF containers (one row each, shared by the families whose containers answer the id).
INSERT INTO Features VALUES ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"DFT_BALANCE","Mnemonic":"DFT_BALANCE"},{"Id":"DFT_BALANCEWITHVTGT","Mnemonic":"DFT_BALANCEWITHVTGT"},
  {"Id":"DFT_CONTACTOROPERATION","Mnemonic":"DFT_CONTACTOROPERATION"},{"Id":"DFT_SOC_RECAL","Mnemonic":"DFT_SOC_RECAL"},{"Id":"DFT_TRANSPORTMODE","Mnemonic":"DFT_TRANSPORTMODE"},
  {"Id":"DFT_HISTOGRAM","Mnemonic":"DFT_HISTOGRAM","FTIS":{}}]}'),
  ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"MODINEHEATEROVERHEATRESET","Mnemonic":"MODINEHEATEROVERHEATRESET"},{"Id":"SF_FAN","Mnemonic":"SF_FAN"}]}');

-- BMS: its diagnostic tests, the session parameter their status reads, the usage record of the histogram and the routines the tests run.
INSERT INTO Features VALUES
  ('DFT_BALANCE', '{"Id":"DFT_BALANCE","Mnemonic":"DFT_BALANCE","SectionInfo":[{"Type":"Status","ParameterId":"F186","StatusInfo":[{"Key":1,"Mnemonic":"DT_STATUS_ACTIVE"}]},{"Type":"Inputs","Inputs":[{"Type":"ARRAY","Inputs":[
    {"Id":"CELLINDEX","ArgumentName":"CELLINDEX","Type":"TEXTBOX"},{"Id":"APPROXIMATEDVALUE","ArgumentName":"APPROXIMATEDVALUE","Type":"TEXTBOX"},{"Id":"Button_Start","Type":"BUTTON"}]}]}]}'),
  ('DFT_BALANCEWITHVTGT', '{"Id":"DFT_BALANCEWITHVTGT","Mnemonic":"DFT_BALANCEWITHVTGT","SectionInfo":[{"Type":"Status","ParameterId":"F186","StatusInfo":[{"Key":1,"Mnemonic":"DT_STATUS_ACTIVE"}]},{"Type":"Inputs","Inputs":[{"Type":"ARRAY","Inputs":[
    {"Id":"TARGETVOLTAGE","ArgumentName":"TARGETVOLTAGE","Type":"TEXTBOX"},{"Id":"ManipulatedSOC","ArgumentName":"ManipulatedSOC","Type":"TEXTBOX"},
    {"Id":"ActualSOC","ArgumentName":"ActualSOC","Type":"TEXTBOX"},{"Id":"SeqStart","ArgumentName":"SeqStart","Type":"TEXTBOX"}]}]}]}'),
  ('DFT_CONTACTOROPERATION', '{"Id":"DFT_CONTACTOROPERATION","Mnemonic":"DFT_CONTACTOROPERATION","SectionInfo":[{"Type":"Status"}]}'),
  ('DFT_SOC_RECAL', '{"Id":"DFT_SOC_RECAL","Mnemonic":"DFT_SOC_RECAL","SectionInfo":[{"Type":"Status"},{"Type":"Action","StatusInfo":[{"Key":34,"Mnemonic":"DT_STATUS_KEY_ON"}]}]}'),
  ('DFT_TRANSPORTMODE', '{"Id":"DFT_TRANSPORTMODE","Mnemonic":"DFT_TRANSPORTMODE","SectionInfo":[{"Type":"Status"},{"Type":"Routine","StatusInfo":[{"Key":34,"Mnemonic":"DT_STATUS_KEY_ON"}]}]}'),
  ('DFT_HISTOGRAM', '{"Id":"DFT_HISTOGRAM","Mnemonic":"DFT_HISTOGRAM","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"HIST","Type":"GRID","TextMnemonic":"HIST"}]}]}');
INSERT INTO Parameters VALUES
  ('F186', '{"Id":"F186","NameMnemonic":"SESSION","DID":"F186","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL),
  ('CRStargetVolt', '{"Id":"CRStargetVolt","NameMnemonic":"CRStargetVolt","DataType":"STRING"}', 0, 0, NULL),
  ('SOC', '{"Id":"SOC","NameMnemonic":"SOC","DataType":"STRING"}', 0, 0, NULL),
  ('manipulatedSOC', '{"Id":"manipulatedSOC","NameMnemonic":"manipulatedSOC","DataType":"STRING"}', 0, 0, NULL),
  ('0105$VIRTUAL_FAULT_PARAMETER', '{"Id":"0105$VIRTUAL_FAULT_PARAMETER","NameMnemonic":"0105$VIRTUAL_FAULT_PARAMETER","DID":"0105","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL);
-- The histogram's 75 axes, one byte each of the usage record 0x0105.
WITH RECURSIVE Axis(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM Axis WHERE i < 74)
INSERT INTO Parameters SELECT '0105$Axis' || i, json_object('Id', '0105$Axis' || i, 'NameMnemonic', '0105$Axis' || i, 'DID', '0105', 'DataType', 'UNSIGNED', 'StartBit', 8 * i, 'BitLength', 8,
  'ScalarMultiplier', 1, 'Offset', 0), 0, 0, NULL FROM Axis;
-- A routine's request: SID 0x31, start (1) or results (3), the routine id, then its input arguments.
INSERT INTO Routines (ID, Metadata) SELECT column1, json_object('Id', column1, 'InputArgs', json('[' || json_object('Id', 'SID', 'BytePosition', 0, 'BitLength', 8, 'CodedValue', 49, 'Type', 'CodedValue')
  || ',' || json_object('Id', 'START', 'BytePosition', 1, 'BitLength', 8, 'CodedValue', column2, 'Type', 'CodedValue')
  || ',' || json_object('Id', 'RID', 'BytePosition', 2, 'BitLength', 16, 'CodedValue', column3, 'Type', 'CodedValue') || column4 || ']'), 'OutputArgs', json(column5)) FROM (VALUES
  ('Routine_Initialize', 1, 768, ',{"Id":"targetVoltageHSorLS","Name":"targetVoltageHSorLS","BytePosition":4,"Type":"Value","Properties":{"Id":"targetVoltageHSorLS","BitLength":8,"DataType":"Long"}},
    {"Id":"targetVoltage","Name":"targetVoltage","BytePosition":5,"Type":"Value","Properties":{"Id":"targetVoltage","BitLength":8,"DataType":"Long"}}', '[]'),
  ('Routine_Result', 1, 769, '', '[{"Id":"ECHO","BytePosition":0,"BitLength":32,"Type":"CodedValue"},{"Id":"STATE","Name":"STATE","BytePosition":4,"Type":"Value","Properties":{"Id":"STATE","BitLength":160,"DataType":"String"}}]'),
  ('Routine_BattBalNoTgtVolt', 1, 1024, ',{"Id":"TestElementIndex","Name":"TestElementIndex","BytePosition":4,"Type":"Value","Properties":{"Id":"TestElementIndex","BitLength":8,"DataType":"Long"}},
    {"Id":"ApproxVoltageMSB","Name":"ApproxVoltageMSB","BytePosition":5,"Type":"Value","Properties":{"Id":"ApproxVoltageMSB","BitLength":8,"DataType":"Long"}},
    {"Id":"ApproxVoltageLSB","Name":"ApproxVoltageLSB","BytePosition":6,"Type":"Value","Properties":{"Id":"ApproxVoltageLSB","BitLength":8,"DataType":"Long"}}', '[]'),
  ('StartSocRecalibration', 1, 770, '', '[]'),
  ('GetClearStatus', 1, 771, '', '[{"Id":"ECHO","BytePosition":0,"BitLength":32,"Type":"CodedValue"},{"Id":"CLEAR","Name":"CLEAR","BytePosition":4,"Type":"Value","Properties":{"Id":"CLEAR","BitLength":8,"DataType":"Long","Scalar":1}}]'),
  ('ResultsRoutine', 3, 772, '', '[]'));
-- The contactor test drives its contactor by I/O control (SID 0x2F) of DID 0xC701.
INSERT INTO Routines (ID, Metadata) VALUES ('PackContactorOperationByteId', '{"Id":"PackContactorOperationByteId","InputArgs":[{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":47,"Type":"CodedValue"},
  {"Id":"DID","BytePosition":1,"BitLength":16,"CodedValue":50945,"Type":"CodedValue"},{"Id":"control_type","Name":"control_type","BytePosition":3,"BitLength":8,"CodedValue":3,"Type":"CodedValue"},
  {"Id":"control_option","Name":"control_option","BytePosition":4,"Type":"BYTE_INPUT","Properties":{"Id":"control_option","BitLength":8,"DataType":"ULong"}}],"OutputArgs":[]}');

-- Nexus: the battery dashboard's card of each pack and its state of charge.
INSERT INTO Features VALUES ('BATTERYDASHBOARD', '{"Id":"BATTERYDASHBOARD","Fields":[{"Id":"SOC","Parameter":"F101_SOC"}]}');
INSERT INTO Parameters VALUES ('F101_SOC', '{"Id":"F101_SOC","NameMnemonic":"SOC","DID":"F101","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL);

-- Coolant heater: the overheat reset of its special features.
INSERT INTO Features VALUES ('MODINEHEATEROVERHEATRESET', '{"Id":"MODINEHEATEROVERHEATRESET","Mnemonic":"MODINEHEATEROVERHEATRESET","SectionInfo":[{"Type":"Status"},{"Type":"Footer","Items":[{"Id":"ID_BUTTON_STARTSTOP","Action":"RESET"}]}]}');

-- Accessory inverter (CCU2): the fan of its special features, run by routine 0x0201.
INSERT INTO Features VALUES ('SF_FAN', '{"Id":"SF_FAN","Mnemonic":"SF_FAN","OperationParameterId":"0201","SectionInfo":[{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Action":"DT_INPUT_BTNSTART"}]}]}');
INSERT INTO Routines (ID, Metadata) VALUES ('RID_0201', '{"Id":"RID_0201","InputArgs":[{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},
  {"Id":"START","BytePosition":1,"BitLength":8,"CodedValue":1,"Type":"CodedValue"},{"Id":"RID","BytePosition":2,"BitLength":16,"CodedValue":513,"Type":"CodedValue"}],"OutputArgs":[]}');

-- CCU1: the EVCC id of its diagnostic tests and the part number (DID F18C) it reads.
INSERT INTO Features VALUES ('DTSF_DatalogFileIDServiceImpl', '{"Id":"DTSF_DatalogFileIDServiceImpl","Mnemonic":"DTSF_DatalogFileIDServiceImpl","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"EVCCID","Type":"EVCCID"}]}]}');
INSERT INTO Parameters VALUES ('MCPBaseECUPartNumber', '{"Id":"MCPBaseECUPartNumber","NameMnemonic":"MCPBaseECUPartNumber","DID":"F18C","DataType":"STRING","BitLength":56}', 0, 0, NULL);

-- Norledor: the commissioning tab (the field-write switch and one value), one tab a power-electronics sub-system and the accessories tab,
-- each with one section of one broadcast CAN parameter.
INSERT INTO Features VALUES ('COMMISSIONING', '{"Id":"COMMISSIONING","DisplayOrder":1,"Mnemonic":"COMMISSIONING","Sections":[{"Id":"COMMISSIONING","Rows":[
  {"ParameterId":"FieldWriteEnable_Read","RowType":"Status"},{"ParameterId":"Speed","ValueParameterId":"Speed","RowType":"Value"}]}]}');
INSERT INTO Features SELECT column1, json_object('Id', column1, 'DisplayOrder', column2, 'Mnemonic', column1, 'Sections', json_array(json_object('Id', column1, 'Rows',
  json_array(json_object('ParameterId', column3, 'RowType', 'NameValue'))))) FROM (VALUES ('BMSSYSTEM', 1, 'Soh'), ('BMSPACK1', 2, 'Soh'), ('BMSPACK2', 3, 'Soh'),
  ('DCDCCONVERTER', 4, 'Soh'), ('DCFC', 5, 'Soh'), ('EM2', 6, 'Em2Fault'), ('ONBOARDCHARGER', 7, 'Soh'), ('ACCESSORTINVERTERS', 1, 'Soh'));
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'CANId', column2, 'StartBit', 0, 'BitLength', 8, 'ScalarMultiplier', 1, 'Offset', 0,
  'ByteOrder', 'MSB', 'DataType', 'DOUBLE', 'Min', 0, 'Max', column3) FROM (VALUES ('FieldWriteEnable_Read', 256, 1), ('Speed', 512, 100), ('Soh', 768, 100), ('Em2Fault', 769, 255));

-- Galrotec: one tab a dashboard screen, each with one section of one standard row on the stack voltage.
INSERT INTO Features SELECT column1, json_object('Id', column1, 'DisplayOrder', column2, 'Mnemonic', column1, 'Sections', json_array(json_object('Id', column1, 'Mnemonic', column1, 'Rows',
  json_array(json_object('RowType', 'Std', 'Row', '{"ParameterID":"StackVoltage","ValueParamID":"StackVoltage","RowType":"Std"}')))))
  FROM (VALUES ('TEMPERATUREMONITOR', 1), ('FCCSTARTUP', 2), ('SERVICE', 3), ('ERROR', 4), ('SSAGRAPH', 5), ('SSBGRAPH', 6), ('OCB', 7), ('FCCCONFIGURATION', 8), ('SSA', 9),
  ('SSB', 10), ('FCCSYSTEM', 11), ('FCPMDIAGNOSTICS', 12), ('SYSTEMDIAGNOSTICS', 13), ('FCVM', 14), ('DATALOGGING', 15));
INSERT INTO Parameters (ID, Metadata) VALUES ('StackVoltage', '{"Id":"StackVoltage","NameMnemonic":"StackVoltage","CANId":1024,"StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0,"ByteOrder":"MSB","DataType":"DOUBLE","Min":0,"Max":255}');
