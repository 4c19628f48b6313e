-- ELFA3's own system metadata: run into "ELFA3_Metadata.db" after SystemMetadata.sql, when the file is created (ELFA3 V3.1,
-- product "3.1", shares it). The V3.1 special features (the ids its DTSF container serves), the work order's identity
-- under DID F18C, the controller state under F186 and the routines the tests run.
INSERT INTO Features VALUES
  ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"DT_Restore_Electric_Motor_Datalogger","Mnemonic":"DT_Restore_Electric_Motor_Datalogger"},
    {"Id":"DT_Reset_Inverter_Datalogger","Mnemonic":"DT_Reset_Inverter_Datalogger"},{"Id":"DT_HVDC_Short_Circuit_Test","Mnemonic":"DT_HVDC_Short_Circuit_Test"},{"Id":"SF_Histograms","Mnemonic":"SF_Histograms"}]}'),
  ('DT_Reset_Inverter_Datalogger', '{"Id":"DT_Reset_Inverter_Datalogger","Mnemonic":"DT_Reset_Inverter_Datalogger","SectionInfo":[{"Type":"Status"},{"Type":"Common","StatusInfo":[{"Key":5,"Mnemonic":"DT_STATUS_HV_ACTIVE"}]}]}'),
  ('DT_Restore_Electric_Motor_Datalogger', '{"Id":"DT_Restore_Electric_Motor_Datalogger","Mnemonic":"DT_Restore_Electric_Motor_Datalogger","SectionInfo":[{"Type":"Status"}]}'),
  ('DT_HVDC_Short_Circuit_Test', '{"Id":"DT_HVDC_Short_Circuit_Test","Mnemonic":"DT_HVDC_Short_Circuit_Test","SectionInfo":[{"Type":"Status","StatusInfo":[{"Key":34,"Mnemonic":"DT_STATUS_KEY_ON"}]}]}'),
  ('SF_Histograms', '{"Id":"SF_Histograms","Mnemonic":"SF_Histograms","SectionInfo":[{"Type":"Status"}]}');
INSERT INTO Parameters VALUES
  ('ECMSN_WorkOrder', '{"Id":"ECMSN_WorkOrder","NameMnemonic":"ECMSN_WorkOrder","DID":"F18C","DataType":"STRING"}', 0, 0, NULL),
  ('ProductID_WorkOrder', '{"Id":"ProductID_WorkOrder","NameMnemonic":"ProductID_WorkOrder","DID":"F18C","DataType":"STRING"}', 0, 0, NULL),
  ('ECUState', '{"Id":"ECUState","NameMnemonic":"ECUState","DID":"F186","DataType":"STRING"}', 0, 0, NULL);
-- The code runs these with no arguments; their request bytes are not in the code.
INSERT INTO Routines (ID, Name, Metadata) SELECT column1, column1, json_object('Id', column1, 'Name', column1) FROM (VALUES
  ('rd_Reset_Datalogger'), ('wr_Reset_Datalogger'), ('FTIS_HVDCShortCircuitTest'));
-- ELFA3 V3.1 is connected as product "3.1" of this category: it lists the features of ELFA3.
INSERT INTO Products SELECT '3.1', json_set(Metadata, '$.Id', '3.1') FROM Products WHERE ID = 'ELFA3';
