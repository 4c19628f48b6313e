-- MSCM's own system metadata: run into "MSCM_Metadata.db" after SystemMetadata.sql, when the file is created.
-- The tests screen's list with the SCM override (the container's id for it), its grid and send button, the override
-- fields it reads under DID 4910, the fault record's time stamp, the immobilizer and the routine run after each write;
-- the identity its calibration check reads (ECUID), the hardware part number it checks on a write, and its FnP with the VIN.
INSERT INTO Features VALUES
  ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"SelreBex.Services.Features.DTSF.SolmezaSCMOverride","Mnemonic":"SCM_OVERRIDE"}]}'),
  ('SelreBex.Services.Features.DTSF.SolmezaSCMOverride', '{"Id":"SelreBex.Services.Features.DTSF.SolmezaSCMOverride","Mnemonic":"SCM_OVERRIDE","SectionInfo":[{"Type":"Inputs","Inputs":[
    {"Id":"GRID","Type":"GRID","Columns":[{"DisplayOrder":1,"Type":"LABEL","Mnemonic":"NAME"}]},{"Id":"BUTTONS","Type":"ARRAY","Inputs":[{"Id":"SEND_TO_SCM_BUTTON","Type":"BUTTON"}]}]}]}');
INSERT OR REPLACE INTO Features VALUES ('FNP', '{"Id":"FNP","Elements":[{"DID":"VIN","Feature":false,"DisplayValue":true},
  {"DID":"MAX_SPEED","Feature":false,"DisplayValue":true,"Adjustable":true}],"Parameters":["VIN","MAX_SPEED"]}');
INSERT INTO Parameters VALUES
  ('S4910-01', '{"Id":"S4910-01","NameMnemonic":"S4910-01","DID":"4910","DataType":"UNSIGNED","BitLength":8,"ScalarMultiplier":1,"Max":255}', 0, 0, NULL),
  ('S4910-01.1.1', '{"Id":"S4910-01.1.1","NameMnemonic":"COOLANT_OVERRIDE","DID":"4910","DataType":"UINT8","BitLength":8,"ScalarMultiplier":1,"Min":0,"Max":255}', 0, 0, NULL),
  ('TimeStamp', '{"Id":"TimeStamp","NameMnemonic":"TimeStamp","DataType":"STRING"}', 0, 0, NULL),
  ('Immobilizer', '{"Id":"Immobilizer","NameMnemonic":"Immobilizer","DataType":"ENUM","BitLength":8,"Max":1,"Enumerations":[{"Key":0,"Mnemonic":"IMMO_OFF"},{"Key":1,"Mnemonic":"IMMO_ON"}]}', 0, 0, NULL),
  ('ECUID', '{"Id":"ECUID","NameMnemonic":"ECUID","DataType":"STRING"}', 0, 0, NULL),
  ('HardwarePartNumber', '{"Id":"HardwarePartNumber","NameMnemonic":"HardwarePartNumber","DataType":"STRING","BitLength":80}', 0, 0, NULL),
  ('VIN', '{"Id":"VIN","NameMnemonic":"VIN","DataType":"STRING"}', 0, 0, 'FNP');
-- The routine run after the writes: a routine request (SID 0x31) of id 0x000100.
INSERT INTO Routines (ID, Name, Metadata) VALUES ('WriteDataValue', 'WriteDataValue', '{"Id":"WriteDataValue","Name":"WriteDataValue","InputArgs":[
  {"Id":"SID","Name":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},{"Id":"RID","Name":"RID","BytePosition":1,"BitLength":24,"CodedValue":256,"Type":"CodedValue"}]}');
