-- BMS's own system metadata: run into "BMS_Metadata.db" after SystemMetadata.sql, when the file is created.
INSERT INTO Features VALUES ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"DFT_BALANCE","Mnemonic":"DFT_BALANCE"},{"Id":"DFT_BALANCEWITHVTGT","Mnemonic":"DFT_BALANCEWITHVTGT"},
  {"Id":"DFT_CONTACTOROPERATION","Mnemonic":"DFT_CONTACTOROPERATION"},{"Id":"DFT_SOC_RECAL","Mnemonic":"DFT_SOC_RECAL"},{"Id":"DFT_TRANSPORTMODE","Mnemonic":"DFT_TRANSPORTMODE"},
  {"Id":"DFT_HISTOGRAM","Mnemonic":"DFT_HISTOGRAM","FTIS":{}}]}');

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
  ('CRStargetVolt', '{"Id":"CRStargetVolt","NameMnemonic":"CRStargetVolt","DID":"C702","DataType":"STRING"}', 0, 0, NULL),
  ('SOC', '{"Id":"SOC","NameMnemonic":"SOC","DID":"C703","DataType":"STRING"}', 0, 0, NULL),
  ('manipulatedSOC', '{"Id":"manipulatedSOC","NameMnemonic":"manipulatedSOC","DID":"C704","DataType":"STRING"}', 0, 0, NULL),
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
-- The BMS's writable byte of DID F187, written with the session parameter.
INSERT INTO Parameters VALUES ('F187', '{"Id":"F187","NameMnemonic":"F187","DID":"F187","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL);
