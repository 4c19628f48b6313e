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
  ('ECMSN', '{"Id":"ECMSN","NameMnemonic":"ECMSN","DID":"F18C","DataType":"STRING","BitLength":56}', 0, 0, 'DATAPLATE'),
  ('MAX_SPEED', '{"Id":"MAX_SPEED","NameMnemonic":"MAX_SPEED","DID":"F108","DataType":"UINT8","BitLength":8,"Min":0,"Max":255,"ScalarMultiplier":1,"IncludeInTemplate":true}', 0, 0, 'FNP');

-- A rule's Metadata names its type and holds the rule itself as JSON text. The coolant's range is checked at its high limit; its low end
-- (-40) is the least value the parameter reads (its offset).
INSERT INTO Rules (ID, Metadata, Name, Enabled) VALUES ('COOLANT_TEMP_RANGE', json_object('Id', 'COOLANT_TEMP_RANGE', 'Type', 'LimitRule',
  'Rule', '{"Id":"COOLANT_TEMP_RANGE","Type":"LimitRule","RuleAccessType":"ALWAYS","LimitType":"High","OperandType":"Constant","Operand":"150"}'), 'COOLANT_TEMP_RANGE', 1);

INSERT INTO UnitFamilies VALUES (1, 'TEMPERATURE', 'degF', 'degC', 'degC', 'degC'), (2, 'DISTANCE', 'mi', 'mi', 'km', 'km'), (3, 'TIME', 'h', 'h', 'h', 'h');
INSERT INTO Units VALUES (1, 'degC', 'UNIT_DEGC', 1, 0, 1), (2, 'degF', 'UNIT_DEGF', 1.8, 32, 1), (3, 'km', 'UNIT_KM', 1, 0, 2), (4, 'mi', 'UNIT_MI', 0.621371192, 0, 2), (5, 'h', 'UNIT_HOUR', 1, 0, 3);
INSERT INTO UOMConversions VALUES (1, 'degC', 'degF', 1.8, 32), (2, 'degF', 'degC', 0.5555555556, -17.7777777778), (3, 'km', 'mi', 0.621371192, 0), (4, 'mi', 'km', 1.609344, 0);

-- A routine's Metadata is its properties: the input arguments make the request bytes in byte order, the output arguments read the response.
INSERT INTO Routines (ID, Name, Metadata) VALUES ('StartRoutine', 'StartRoutine', '{"Id":"StartRoutine","Name":"StartRoutine","InputArgs":[
  {"Id":"RID","BytePosition":2,"BitLength":16,"CodedValue":515,"Type":"CodedValue"},{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},
  {"Id":"START","BytePosition":1,"BitLength":8,"CodedValue":1,"Type":"CodedValue"}],
  "OutputArgs":[{"Id":"ECHO","BytePosition":0,"BitLength":32,"Type":"CodedValue"},{"Id":"STATUS","BytePosition":4,"Type":"Value","Properties":{"Id":"STATUS","BitLength":8,"DataType":"Long"}}]}');

-- Each product's SupportedFeatures gains the features its screens list (appended to the list above); the features, with the
-- parameters and routines they read, are in the family's own script ("<category>.sql").
WITH Added(ProductId, Features) AS (VALUES ('BMS', '["DIAGNOSTICSTESTS"]'), ('Nexus', '["BATTERYDASHBOARD"]'), ('Coolant Heater (PWM)', '["SPECIALFEATURES"]'),
  ('CCU2', '["SPECIALFEATURES"]'), ('GEN45', '["DIAGNOSTICSTESTS","SPECIALFEATURES"]'), ('GTIS5', '["SPECIALFEATURES","AUDITTRAIL"]'),
  ('CYLADOR', '["DIAGNOSTICSTESTS","SPECIALFEATURES"]'), ('VCCU', '["SPECIALFEATURES"]'), ('CANY2', '["SPECIALFEATURES"]'),
  ('TELMERIO', '["DIAGNOSTICSTESTS","SPECIALFEATURES","CONTROLLERHEALTHMONITOR"]'), ('MSCM', '["DIAGNOSTICSTESTS"]'), ('ELFA3', '["SPECIALFEATURES"]'),
  ('Norledor', '["COMMISSIONING","BMSSYSTEM","BMSPACK1","BMSPACK2","DCDCCONVERTER","DCFC","EM2","ONBOARDCHARGER","ACCESSORTINVERTERS"]'),
  ('Galrotec', '["TEMPERATUREMONITOR","FCCSTARTUP","SERVICE","ERROR","SSAGRAPH","SSBGRAPH","OCB","FCCCONFIGURATION","SSA","SSB","FCCSYSTEM","FCPMDIAGNOSTICS","SYSTEMDIAGNOSTICS","FCVM","DATALOGGING"]'))
UPDATE Products SET Metadata = json_set(Metadata, '$.SupportedFeatures', (SELECT json_group_array(value) FROM (SELECT value FROM json_each(Products.Metadata, '$.SupportedFeatures')
  UNION ALL SELECT value FROM json_each((SELECT Features FROM Added WHERE ProductId = Products.ID))))) WHERE ID IN (SELECT ProductId FROM Added);
