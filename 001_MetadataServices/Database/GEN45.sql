-- GEN45's own system metadata: run into "GEN45_Metadata.db" after SystemMetadata.sql, when the file is created.
-- GEN4.5 eAxle: its diagnostic tests (installation angle calibration, shift actuator test) and its special feature
-- (adaptive shift learning reset), the parameters they read and the routines they run.
INSERT INTO Features VALUES
  ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"DT_Installation_Angle_Calibration","Mnemonic":"DT_Installation_Angle_Calibration"},
    {"Id":"DT_eAxle_Shift_Actuator_Test","Mnemonic":"DT_eAxle_Shift_Actuator_Test"}]}'),
  ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"SF_Transmission_Adaptive_Shift_Learning_Reset","Mnemonic":"SF_Transmission_Adaptive_Shift_Learning_Reset"}]}'),
  ('DT_Installation_Angle_Calibration', '{"Id":"DT_Installation_Angle_Calibration","Mnemonic":"DT_Installation_Angle_Calibration","SectionInfo":[{"Type":"Status"},
    {"Type":"Inputs","Inputs":[{"Type":"ARRAY","Inputs":[{"Id":"ODS","Type":"BUTTON"}]}]}]}'),
  ('DT_eAxle_Shift_Actuator_Test', '{"Id":"DT_eAxle_Shift_Actuator_Test","Mnemonic":"DT_eAxle_Shift_Actuator_Test","OperationParameterId":"SHIFT","SectionInfo":[
    {"Type":"Inputs","Inputs":[{"Id":"POS","Type":"DROPDOWN","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"P"}]}]},
    {"Type":"Outputs","Outputs":[{"Id":"RESULTS","Type":"GRID","Inputs":[{"Id":"BIT0"}],"Columns":[{"Mnemonic":"TEXT_LBL_BIT"}]}]}]}'),
  ('SF_Transmission_Adaptive_Shift_Learning_Reset', '{"Id":"SF_Transmission_Adaptive_Shift_Learning_Reset","Mnemonic":"SF_Transmission_Adaptive_Shift_Learning_Reset",
    "SectionInfo":[{"Type":"Status"},{"Type":"Inputs","Inputs":[{"Id":"EAxleDropdown","Type":"DROPDOWN","DefaultValue":"0","Options":[{"Index":0,"Mnemonic":"EAxle1"}]}]},
    {"Type":"Footer","Items":[{"Id":"RunButton","Type":"BUTTON"}]}]}');
-- The fields of DID F190, the standstill state the calibration reads, the part number that identifies the unit (DID F187)
-- the two values of each freeze-frame record, the DID argument of the calibration's write routine and the eAxle argument of the reset.
INSERT INTO Parameters SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'DID', column2, 'StartBit', column3, 'BitLength', 8, 'ScalarMultiplier', 1,
  'DataType', 'UNSIGNED', 'Max', 255), 0, 0, NULL FROM (VALUES ('F190_A', 'F190', 0), ('F190_B', 'F190', 8), ('PCMActiveSpeedState', 'F190', 0), ('PART_NUMBER', 'F187', 0),
  ('AftProbe1_AE_B1_PlausibilityROS', NULL, 0), ('AftProbe1_AE_B1_AsicWarningStatusROS', NULL, 0), ('DID', NULL, 0), ('&EAxle_Pos', NULL, 0));
-- The product id that a work order and its images carry.
INSERT INTO Parameters VALUES
  ('ProductId', '{"Id":"ProductId","NameMnemonic":"ProductId","DataType":"STRING"}', 0, 0, NULL);
-- A routine's request: SID 0x31, start (1), stop (2) or results (3), the routine id, then its input arguments.
INSERT INTO Routines (ID, Metadata) SELECT column1, json_object('Id', column1, 'InputArgs', json('[' || json_object('Id', 'SID', 'BytePosition', 0, 'BitLength', 8, 'CodedValue', 49, 'Type', 'CodedValue')
  || ',' || json_object('Id', 'START', 'BytePosition', 1, 'BitLength', 8, 'CodedValue', column2, 'Type', 'CodedValue')
  || ',' || json_object('Id', 'RID', 'BytePosition', 2, 'BitLength', 16, 'CodedValue', column3, 'Type', 'CodedValue') || column4 || ']'), 'OutputArgs', json(column5)) FROM (VALUES
  ('WriteDID10DA', 1, 4314, ',{"Id":"DID","Name":"DID","BytePosition":4,"Type":"Value","Properties":{"Id":"DID","BitLength":16,"DataType":"Long","Scalar":1}}', '[]'),
  ('TSD_DTSF_LP_ENTRY_SHIFT', 1, 256, '', '[]'),
  ('TSD_DTSF_LP_EXIT_SHIFT', 2, 256, '', '[]'),
  ('TSD_DTSF_LP_RESULT_SHIFT', 3, 256, '', '[{"Id":"RSID","BytePosition":0,"BitLength":32,"Type":"CodedValue"},
    {"Id":"_14D9F4F6","Name":"_14D9F4F6","BytePosition":4,"Type":"Value","Properties":{"Id":"_14D9F4F6","BitLength":8,"DataType":"Long","Scalar":1}},
    {"Id":"BIT0","Name":"BIT0","BytePosition":5,"Type":"Value","Properties":{"Id":"BIT0","BitLength":8,"DataType":"Long","Scalar":1}}]'));
-- The adaptive shift learning reset of the front eAxle and the read of its results; their request bytes are not in the code.
INSERT INTO Routines (ID, Name, Metadata) SELECT column1, column1, json_object('Id', column1, 'Name', column1) FROM (VALUES ('AdaptiveShiftLearningReset'), ('AdaptiveShiftLearningRead'));
