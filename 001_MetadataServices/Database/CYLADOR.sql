-- CYLADOR's own system metadata: run into "CYLADOR_Metadata.db" after SystemMetadata.sql, when the file is created.
-- CYLADOR1 (MPCM): the diagnostic tests and special features its container serves by service name, and the build version (DID F1B0) that
-- locks its preset FnP parameters on a restricted build.
INSERT INTO Features VALUES ('DIAGNOSTICSTESTS', '{"Id":"DIAGNOSTICSTESTS","SupportedDTSFs":[{"Id":"RetrieveControllerParamatersSettingError","Mnemonic":"RetrieveControllerParamatersSettingError"},
  {"Id":"SetControllerInformationService","Mnemonic":"SetControllerInformationService"},{"Id":"SetFDBAIParametersService","Mnemonic":"SetFDBAIParametersService"},
  {"Id":"WriteSetParameters","Mnemonic":"WriteSetParameters"}]}');
INSERT INTO Features SELECT 'SPECIALFEATURES', replace(Metadata, 'DIAGNOSTICSTESTS', 'SPECIALFEATURES') FROM Features WHERE ID = 'DIAGNOSTICSTESTS';
INSERT INTO Features SELECT column1, json_object('Id', column1, 'Mnemonic', column1, 'SectionInfo', json('[{"Type":"Status"}]')) FROM (VALUES
  ('RetrieveControllerParamatersSettingError'), ('SetControllerInformationService'), ('SetFDBAIParametersService'), ('WriteSetParameters'));
INSERT INTO Parameters VALUES ('PCM_BUILD_VERSION', '{"Id":"PCM_BUILD_VERSION","NameMnemonic":"PCM_BUILD_VERSION","DID":"F1B0","DataType":"STRING","BitLength":24}', 0, 0, NULL);
