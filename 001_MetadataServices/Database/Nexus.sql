-- Nexus's own system metadata: run into "Nexus_Metadata.db" after SystemMetadata.sql, when the file is created.
-- Nexus: the battery dashboard's card of each pack and its state of charge.
INSERT INTO Features VALUES ('BATTERYDASHBOARD', '{"Id":"BATTERYDASHBOARD","Fields":[{"Id":"SOC","Parameter":"F101_SOC"}]}');
INSERT INTO Parameters VALUES ('F101_SOC', '{"Id":"F101_SOC","NameMnemonic":"SOC","DID":"F101","DataType":"UNSIGNED","StartBit":0,"BitLength":8,"ScalarMultiplier":1,"Offset":0}', 0, 0, NULL);
