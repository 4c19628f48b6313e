-- Norledor's own system metadata: run into "Norledor_Metadata.db" after SystemMetadata.sql, when the file is created.
-- Norledor: the commissioning tab (the field-write switch and one value), one tab a power-electronics sub-system and the accessories tab,
-- each with one section of one broadcast CAN parameter.
INSERT INTO Features VALUES ('COMMISSIONING', '{"Id":"COMMISSIONING","DisplayOrder":1,"Mnemonic":"COMMISSIONING","Sections":[{"Id":"COMMISSIONING","Rows":[
  {"ParameterId":"FieldWriteEnable_Read","RowType":"Status"},{"ParameterId":"Speed","ValueParameterId":"Speed","RowType":"Value"}]}]}');
INSERT INTO Features SELECT column1, json_object('Id', column1, 'DisplayOrder', column2, 'Mnemonic', column1, 'Sections', json_array(json_object('Id', column1, 'Rows',
  json_array(json_object('ParameterId', column3, 'RowType', 'NameValue'))))) FROM (VALUES ('BMSSYSTEM', 1, 'Soh'), ('BMSPACK1', 2, 'Soh'), ('BMSPACK2', 3, 'Soh'),
  ('DCDCCONVERTER', 4, 'Soh'), ('DCFC', 5, 'Soh'), ('EM2', 6, 'Em2Fault'), ('ONBOARDCHARGER', 7, 'Soh'), ('ACCESSORTINVERTERS', 1, 'Soh'));
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'CANId', column2, 'StartBit', 0, 'BitLength', 8, 'ScalarMultiplier', 1, 'Offset', 0,
  'ByteOrder', 'MSB', 'DataType', 'DOUBLE', 'Min', 0, 'Max', column3) FROM (VALUES ('FieldWriteEnable_Read', 256, 1), ('Speed', 512, 100), ('Soh', 768, 100), ('Em2Fault', 769, 255));
-- The fields of the transmission's heartbeat frame (CAN id 1CFF0E2F): the enable flags the heartbeat sets and its counter.
INSERT INTO Parameters (ID, Metadata) SELECT column1, json_object('Id', column1, 'NameMnemonic', column1, 'CANId', 486477359, 'StartBit', column2, 'BitLength', column3, 'ScalarMultiplier', 1,
  'Offset', 0, 'ByteOrder', 'MSB', 'DataType', 'DOUBLE', 'Min', 0, 'Max', 255) FROM (VALUES ('ParkingBrake_r', 0, 1), ('DumpBrakeProgEngEnable_r', 1, 1), ('HeartbeatCounter', 8, 8));
