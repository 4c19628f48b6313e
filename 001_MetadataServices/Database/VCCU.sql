-- VCCU's own system metadata: run into "VCCU_Metadata.db" after SystemMetadata.sql, when the file is created.
-- VCCU: the certificate injection of its special features, the DIDs it reads and writes (the certificate time,
-- the module's EVCC id, one status byte a certificate slot) and the routine that derives the EVCC id.
INSERT INTO Features VALUES ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"052f1a34-3c1c-4e9f-85d7-80706b8bfed0","Mnemonic":"CCU"}]}'),
  ('052f1a34-3c1c-4e9f-85d7-80706b8bfed0', '{"Id":"052f1a34-3c1c-4e9f-85d7-80706b8bfed0","Mnemonic":"CCU","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"CCU","Type":"BOSCHCCU"}]}]}');
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'DID', column2, 'DataType', column3, 'StartBit', 0, 'BitLength', column4,
  'ScalarMultiplier', 1, 'Offset', 0, 'ByteOrder', 'MSB', 'Min', 0, 'Max', column5) FROM (VALUES ('R_Cert_UnixTime', 'F1A0', 'UNSIGNED', 32, 4294967295), ('R_Cert_ModuleEvccid', 'F1A1', 'STRING', 56, 0),
  ('S_Cert_ServerCertificate', 'F1A2', 'UNSIGNED', 8, 255), ('S_Cert_IntermediateCertificate1', 'F1A3', 'UNSIGNED', 8, 255),
  ('S_Cert_IntermediateCertificate2', 'F1A4', 'UNSIGNED', 8, 255), ('S_Cert_RootCertificate', 'F1A5', 'UNSIGNED', 8, 255));
INSERT INTO Routines (ID, Metadata) VALUES ('CommsCmd_ECCID_From_EOLRegionInfo', '{"Id":"CommsCmd_ECCID_From_EOLRegionInfo","InputArgs":[{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},
  {"Id":"START","BytePosition":1,"BitLength":8,"CodedValue":1,"Type":"CodedValue"},{"Id":"RID","BytePosition":2,"BitLength":16,"CodedValue":4660,"Type":"CodedValue"}],"OutputArgs":[]}');
