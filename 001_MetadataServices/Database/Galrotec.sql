-- Galrotec's own system metadata: run into "Galrotec_Metadata.db" after SystemMetadata.sql, when the file is created.
-- Galrotec: one tab a dashboard screen, each with one section of one standard row on the stack voltage.
INSERT INTO Features SELECT column1, json_object('Id', column1, 'DisplayOrder', column2, 'Mnemonic', column1, 'Sections', json_array(json_object('Id', column1, 'Mnemonic', column1, 'Rows',
  json_array(json_object('RowType', 'Std', 'Row', '{"ParameterID":"StackVoltage","ValueParamID":"StackVoltage","RowType":"Std"}')))))
  FROM (VALUES ('TEMPERATUREMONITOR', 1), ('FCCSTARTUP', 2), ('SERVICE', 3), ('ERROR', 4), ('SSAGRAPH', 5), ('SSBGRAPH', 6), ('OCB', 7), ('FCCCONFIGURATION', 8), ('SSA', 9),
  ('SSB', 10), ('FCCSYSTEM', 11), ('FCPMDIAGNOSTICS', 12), ('SYSTEMDIAGNOSTICS', 13), ('FCVM', 14), ('DATALOGGING', 15));
INSERT INTO Parameters (ID, Metadata) VALUES ('StackVoltage', '{"Id":"StackVoltage","NameMnemonic":"StackVoltage","CANId":1024,"StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0,"ByteOrder":"MSB","DataType":"DOUBLE","Min":0,"Max":255}');
