-- GTIS5's own system metadata: run into "GTIS5_Metadata.db" after SystemMetadata.sql, when the file is created.
-- GTIS 5.0: its special features (the monitor and the section monitor, under the ids its router compares, which are hidden
-- strings: here the keys' placeholders), its audit trail, the identity its work order reads (ECM serial and product id, also
-- hidden strings) and the session status (DID F186) that tells its bootloader from its application.
INSERT INTO Features VALUES
  ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"3584","Mnemonic":"3584"},{"Id":"3624","Mnemonic":"3624"}]}'),
  ('3584', '{"Id":"3584","Mnemonic":"3584","SectionInfo":[{"Type":"Monitors","Monitors":["COOLANT_TEMP"]},{"Type":"Logs","Logs":["COOLANT_TEMP"]},
    {"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Action":"DT_INPUT_BTNSTART"}]}]}'),
  ('3624', '{"Id":"3624","Mnemonic":"3624","SectionInfo":[{"Type":"Monitors","Monitors":["COOLANT_TEMP"]}]}'),
  ('AUDITTRAIL', '{"Id":"AUDITTRAIL","ReadService":"AUDIT_TRAIL"}');
INSERT INTO Parameters VALUES
  ('AUDIT_TRAIL', '{"Id":"AUDIT_TRAIL","NameMnemonic":"AUDIT_TRAIL","DataType":"Collection"}', 0, 0, 'AUDITTRAIL'),
  ('3782', '{"Id":"3782","NameMnemonic":"3782","DataType":"STRING"}', 0, 0, NULL),
  ('1574', '{"Id":"1574","NameMnemonic":"1574","DataType":"STRING"}', 0, 0, NULL),
  ('ActiveDiagnosticSessionStatus', '{"Id":"ActiveDiagnosticSessionStatus","NameMnemonic":"ActiveDiagnosticSessionStatus","DID":"F186","StartBit":0,"BitLength":32,"ScalarMultiplier":1,"DataType":"UNSIGNED","Max":4294967295}', 0, 0, NULL);
-- GTIS5 LORNETIA is connected as product "GTIS5_LORNETIA" of this category: it lists the features of GTIS5.
INSERT INTO Products SELECT 'GTIS5_LORNETIA', json_set(Metadata, '$.Id', 'GTIS5_LORNETIA') FROM Products WHERE ID = 'GTIS5';
