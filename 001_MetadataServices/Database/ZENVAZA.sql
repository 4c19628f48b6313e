-- ZENVAZA's own system metadata: run into "ZENVAZA_Metadata.db" after SystemMetadata.sql, when the file is created.
-- ZENVAZA (PDDI traction inverter): the application id its calibration checks (DID F1A0) and the application version
-- (DID F1A1, least significant byte first) that tells its bootloader (below 1000) from its application.
INSERT INTO Parameters VALUES
  ('APPID', '{"Id":"APPID","NameMnemonic":"APPID","DID":"F1A0","DataType":"STRING","BitLength":40}', 0, 0, NULL),
  ('APPVerInfo', '{"Id":"APPVerInfo","NameMnemonic":"APPVerInfo","DID":"F1A1","DataType":"UNSIGNED","BitLength":16,"ScalarMultiplier":1,"Max":65535}', 0, 0, NULL);
