-- CCU2's own system metadata: run into "CCU2_Metadata.db" after SystemMetadata.sql, when the file is created.
INSERT INTO Features VALUES ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"SF_FAN","Mnemonic":"SF_FAN"}]}');
-- Accessory inverter (CCU2): the fan of its special features, run by routine 0x0201.
INSERT INTO Features VALUES ('SF_FAN', '{"Id":"SF_FAN","Mnemonic":"SF_FAN","OperationParameterId":"0201","SectionInfo":[{"Type":"Footer","Items":[{"Id":"DT_INPUT_BTNSTARTSTOP","Action":"DT_INPUT_BTNSTART"}]}]}');
INSERT INTO Routines (ID, Metadata) VALUES ('RID_0201', '{"Id":"RID_0201","InputArgs":[{"Id":"SID","BytePosition":0,"BitLength":8,"CodedValue":49,"Type":"CodedValue"},
  {"Id":"START","BytePosition":1,"BitLength":8,"CodedValue":1,"Type":"CodedValue"},{"Id":"RID","BytePosition":2,"BitLength":16,"CodedValue":513,"Type":"CodedValue"}],"OutputArgs":[]}');
