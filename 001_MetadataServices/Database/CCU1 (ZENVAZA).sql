-- CCU1 (ZENVAZA)'s own system metadata: run into "CCU1 (ZENVAZA)_Metadata.db" after SystemMetadata.sql, when the file is created.
-- CCU1: the EVCC id of its diagnostic tests and the part number (DID F18C) it reads.
INSERT INTO Features VALUES ('DTSF_DatalogFileIDServiceImpl', '{"Id":"DTSF_DatalogFileIDServiceImpl","Mnemonic":"DTSF_DatalogFileIDServiceImpl","SectionInfo":[{"Type":"Inputs","Inputs":[{"Id":"EVCCID","Type":"EVCCID"}]}]}');
INSERT INTO Parameters VALUES ('MCPBaseECUPartNumber', '{"Id":"MCPBaseECUPartNumber","NameMnemonic":"MCPBaseECUPartNumber","DID":"F18C","DataType":"STRING","BitLength":56}', 0, 0, NULL);
