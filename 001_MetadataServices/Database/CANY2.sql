-- CANY2's own system metadata: run into "CANY2_Metadata.db" after SystemMetadata.sql, when the file is created.
-- CAN Y2: the parameter grid of its special features and the broadcast values of the grid's three rows.
INSERT INTO Features VALUES ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"PE_MA20G_F","Mnemonic":"PE_MA20G_F"}]}'),
  ('PE_MA20G_F', '{"Id":"PE_MA20G_F","Mnemonic":"PE_MA20G_F","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"GRID","Type":"GRID","Columns":[
    {"Mnemonic":"PE_parameterGridCustom_GP_runRange_NA","Type":"LABEL"},{"Mnemonic":"PE_parameterCustomGrid_GP_current_NA","Type":"LABEL"}]}]}]}');
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'CANId', 512, 'StartBit', column2, 'BitLength', 8, 'ScalarMultiplier', 0.5,
  'Offset', -40, 'ByteOrder', 'MSB', 'DataType', 'DOUBLE') FROM (VALUES ('PE_parameterCustomGrid_GP_param1_VAR', 0), ('PE_parameterCustomGrid_GP_param1_I_fixed_range', 8),
  ('PE_parameterCustomGrid_GP_param2_VAR', 0), ('PE_parameterCustomGrid_GP_param2_I_fixed_range', 8), ('PE_parameterCustomGrid_GP_param3_VAR', 0), ('PE_parameterCustomGrid_GP_param3_I_fixed_range', 8));
