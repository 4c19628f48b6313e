-- BP 74E's own system metadata: run into "BP 74E_Metadata.db" after SystemMetadata.sql, when the file is created.
-- BP 74E: the pack's DL3 network, its nodes (the BMS node 5, the PMU 28, the BMC 100 and the J1939 address 243) and the tabs it serves;
-- the log graph's parameters by node (the "BP74_HMI_Beta_0.2" entry its service reads).
UPDATE Products SET Metadata = json_set(Metadata, '$.Channels', json('[{"Id":"DL3","Nodes":[{"Id":5,"MustPresent":true},{"Id":28},{"Id":100},{"Id":243}],
  "SupportedFeatures":["BP74E_PACK","BP74E_DL3DTC_SVC","BP74E_DL5INFO_SVC","BP74E_FWUpdate_SVC","BP74E_BLUpdate_SVC","BP74E_LOGGRAPH_SVC"]}]')) WHERE ID = 'BP 74E';
INSERT INTO Products VALUES ('BP74_HMI_Beta_0.2', '{"Id":"BP74_HMI_Beta_0.2","Channels":[{"Id":"DL3","Nodes":[{"Id":5,"ParameterIds":["SOC"]}]}]}');

-- The pack panel (the state of charge of each node), the J1939 faults, the library information (the serial number) and the update and log tabs.
INSERT INTO Features VALUES
  ('BP74E_PACK', '{"Id":"BP74E_PACK","Mnemonic":"BP74E_PACK","Sections":[{"Id":"PACK","Mnemonic":"PACK","Rows":[{"RowType":"IBP74EFeatureRow","Row":"{\"ParameterId\":\"SOC\",\"NodeId\":5}"},
    {"RowType":"IBP74EFeatureRow","Row":"{\"ParameterId\":\"SOC\",\"NodeId\":28}"},{"RowType":"IBP74EFeatureRow","Row":"{\"ParameterId\":\"SOC\",\"NodeId\":243}"}]}]}'),
  ('BP74E_DL3DTC_SVC', '{"Id":"BP74E_DL3DTC_SVC","Mnemonic":"BP74E_DL3DTC_SVC","DTCs":[{"Id":"P0520","SPN":520,"FMI":3,"DescMnemonic":"P0520"}]}'),
  ('BP74E_DL5INFO_SVC', '{"Id":"BP74E_DL5INFO_SVC","Mnemonic":"BP74E_DL5INFO_SVC","Sections":[{"Id":"INFO","Mnemonic":"INFO","Rows":[{"RowType":"IBP74EFeatureRow","Row":"{\"ParameterId\":\"RF_ID_SERIAL_NUMBERTAG\",\"NodeId\":5}"}]}]}'),
  ('BP74E_FWUpdate_SVC', '{"Id":"BP74E_FWUpdate_SVC","Mnemonic":"BP74E_FWUpdate_SVC"}'), ('BP74E_BLUpdate_SVC', '{"Id":"BP74E_BLUpdate_SVC","Mnemonic":"BP74E_BLUpdate_SVC"}'),
  ('BP74E_LOGGRAPH_SVC', '{"Id":"BP74E_LOGGRAPH_SVC","Mnemonic":"BP74E_LOGGRAPH_SVC"}');

-- The state of charge (a CANopen object, and a J1939 PGN), the assembly and serial numbers and the pack-data metadata version (CANopen objects).
INSERT INTO Parameters (ID, Metadata, Pgn) VALUES
  ('SOC', '{"Id":"SOC","NameMnemonic":"SOC","DataType":"UINT16","BitLength":16,"ScalarMultiplier":1,"RequestType":"SDO","ObjectIndex":8192,"SubIndex":1,"PGN":61184}', 61184),
  ('DL5AssyNumberId', '{"Id":"DL5AssyNumberId","NameMnemonic":"DL5AssyNumberId","DataType":"UINT16","BitLength":16,"ScalarMultiplier":1,"RequestType":"SDO","ObjectIndex":8449,"SubIndex":1}', NULL),
  ('RF_ID_SERIAL_NUMBERTAG', '{"Id":"RF_ID_SERIAL_NUMBERTAG","NameMnemonic":"RF_ID_SERIAL_NUMBERTAG","DataType":"UINT16","BitLength":16,"ScalarMultiplier":1,"RequestType":"SDO","ObjectIndex":8450,"SubIndex":1}', NULL),
  ('SidebandMetadataVersion', '{"Id":"SidebandMetadataVersion","NameMnemonic":"SidebandMetadataVersion","DataType":"STRING","DisplayFormat":"","BitLength":32,"RequestType":"SDO","ObjectIndex":8451,"SubIndex":1}', NULL);
