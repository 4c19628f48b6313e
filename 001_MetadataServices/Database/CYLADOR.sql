-- CYLADOR's own system metadata: run into "CYLADOR_Metadata.db" after SystemMetadata.sql, when the file is created.
-- The tests and special-features screens' lists: the steps the DTSF container serves by id.
INSERT INTO Features SELECT column1, json_object('Id', column1, 'SupportedDTSFs', json('[{"Id":"SetControllerInformationService","Mnemonic":"SetControllerInformationService"},
  {"Id":"RetrieveControllerParamatersSettingError","Mnemonic":"RetrieveControllerParamatersSettingError"},{"Id":"SetFDBAIParametersService","Mnemonic":"SetFDBAIParametersService"},
  {"Id":"WriteSetParameters","Mnemonic":"WriteSetParameters"}]')) FROM (VALUES ('DIAGNOSTICSTESTS'), ('SPECIALFEATURES'));
