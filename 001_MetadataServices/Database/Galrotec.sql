-- Galrotec's own system metadata: run into "Galrotec_Metadata.db" after SystemMetadata.sql, when the file is created.
-- Galrotec: one tab a dashboard screen, with the sections its service reads (the cell-voltage stacks A1 to B3, the logged system,
-- sub-system and OCB sections); each section has one standard row, or none where only its place is read.
CREATE TEMP TABLE Tab (Feature TEXT, DisplayOrder INTEGER, Section TEXT);
CREATE TEMP TABLE TabRow (Section TEXT, Parameter TEXT);
INSERT INTO Tab VALUES ('TEMPERATUREMONITOR', 1, 'TEMPERATUREMONITOR'), ('FCCSTARTUP', 2, 'FCCSTARTUP'), ('SERVICE', 3, 'SERVICE'), ('ERROR', 4, 'ERROR'),
  ('SSAGRAPH', 5, 'SSAGRAPH'), ('SSBGRAPH', 6, 'SSBGRAPH'), ('OCB', 7, 'SSAOCBSTATUSSTRINGENABLE'), ('OCB', 7, 'SSAOCBSTATUSBATTARYENABLE'),
  ('OCB', 7, 'SSBOCBSTATUSSTRINGENABLE'), ('OCB', 7, 'SSBOCBSTATUSBATTARYENABLE'), ('FCCCONFIGURATION', 8, 'FCCCONFIGURATION'),
  ('SSA', 9, 'SSAFCPMA1'), ('SSA', 9, 'SSAFCPMA1STATUS'), ('SSA', 9, 'SSAFCPMA2'), ('SSA', 9, 'SSAFCPMA2STATUS'), ('SSA', 9, 'SSAFCPMA3'), ('SSA', 9, 'SSAFCPMA3STATUS'),
  ('SSB', 10, 'SSBFCPMB1'), ('SSB', 10, 'SSBFCPMB1STATUS'), ('SSB', 10, 'SSBFCPMB2'), ('SSB', 10, 'SSBFCPMB2STATUS'), ('SSB', 10, 'SSBFCPMB3'), ('SSB', 10, 'SSBFCPMB3STATUS'),
  ('FCCSYSTEM', 11, 'FCC'), ('FCCSYSTEM', 11, 'FCCINFO'), ('FCCSYSTEM', 11, 'FCCSSA'), ('FCCSYSTEM', 11, 'FCCSSB'),
  ('FCPMDIAGNOSTICS', 12, 'FCPMDIAGNOSTICS'), ('SYSTEMDIAGNOSTICS', 13, 'SYSTEMDIAGNOSTICS'),
  ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESA1'), ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESA2'), ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESA3'), ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESB1'),
  ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESB2'), ('FCVM', 14, 'EFCVMCELLVOTAGEVALUESB3'), ('FCVM', 14, 'EFCVMCELLVOLTAGESRESPONSEA1A2A3'), ('FCVM', 14, 'EFCVMCELLVOLTAGESRESPONSEB1B2B3'),
  ('FCVM', 14, 'EFCVMFINGERSTATUSRESPONSEA1A2A3'), ('FCVM', 14, 'EFCVMFINGERSTATUSRESPONSEB1B2B3'), ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEA1'), ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEA2'),
  ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEA3'), ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEB1'), ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEB2'), ('FCVM', 14, 'EFCVMFINGERSTATUSWRITEB3'),
  ('DATALOGGING', 15, 'DATALOGGING');
INSERT INTO TabRow SELECT Section, 'StackVoltage' FROM Tab WHERE Feature IN ('TEMPERATUREMONITOR', 'FCCSTARTUP', 'SERVICE', 'SSAGRAPH', 'SSBGRAPH', 'DATALOGGING')
  OR Section IN ('FCC', 'SSAFCPMA1', 'SSBFCPMB1', 'SSAOCBSTATUSSTRINGENABLE');
INSERT INTO TabRow SELECT Section, 'CellVoltage' FROM Tab WHERE Section LIKE 'EFCVMCELLVO%';
INSERT INTO TabRow SELECT Section, 'FingerStatus' FROM Tab WHERE Section LIKE 'EFCVMFINGERSTATUSRESPONSE%';
INSERT INTO TabRow SELECT Section, column1 FROM Tab, (VALUES ('FingerWrite1'), ('FingerWrite2')) WHERE Section LIKE 'EFCVMFINGERSTATUSWRITE%';
INSERT INTO TabRow SELECT Section, column1 FROM Tab, (VALUES ('Setpoint1'), ('Setpoint2')) WHERE Section LIKE '%DIAGNOSTICS';
INSERT INTO TabRow VALUES ('ERROR', 'FccFault'), ('FCCCONFIGURATION', 'FccGain');
INSERT INTO Features SELECT Feature, json_object('Id', Feature, 'DisplayOrder', DisplayOrder, 'Mnemonic', Feature, 'Sections', json_group_array(json_object('Id', Section, 'Mnemonic', Section,
  'Rows', json((SELECT json_group_array(json_object('RowType', 'Std', 'Row', '{"ParameterID":"' || Parameter || '","ValueParamID":"' || Parameter || '","RowType":"Std"}'))
  FROM TabRow WHERE TabRow.Section = Tab.Section))))) FROM Tab GROUP BY Feature;
DROP TABLE Tab;
DROP TABLE TabRow;
-- The broadcast values (a byte each); the radio's configuration value by its mux (byte 1); the transmitted set points share one frame and mux (byte 0).
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'CANId', column2, 'StartBit', column3, 'BitLength', 8, 'ScalarMultiplier', 1,
  'Offset', 0, 'ByteOrder', 'MSB', 'DataType', 'DOUBLE', 'Min', 0, 'Max', 255, 'Mux', json(column4)) FROM (VALUES ('StackVoltage', 1024, 0, '[]'), ('FccFault', 1025, 0, '[]'),
  ('CellVoltage', 1040, 0, '[]'), ('FingerStatus', 1041, 0, '[]'), ('FingerWrite1', 1280, 56, '[]'), ('FingerWrite2', 1280, 48, '[]'), ('FccGain', 240, 16, '[{"Index":1,"Value":7}]'),
  ('Setpoint1', 768, 48, '[{"Index":0,"Value":32}]'), ('Setpoint2', 768, 40, '[{"Index":0,"Value":32}]'));
