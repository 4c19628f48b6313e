-- Coolant Heater (PWM)'s own system metadata: run into "Coolant Heater (PWM)_Metadata.db" after SystemMetadata.sql, when the file is created.
INSERT INTO Features VALUES ('SPECIALFEATURES', '{"Id":"SPECIALFEATURES","SupportedDTSFs":[{"Id":"MODINEHEATEROVERHEATRESET","Mnemonic":"MODINEHEATEROVERHEATRESET"}]}');
-- Coolant heater: the overheat reset of its special features.
INSERT INTO Features VALUES ('MODINEHEATEROVERHEATRESET', '{"Id":"MODINEHEATEROVERHEATRESET","Mnemonic":"MODINEHEATEROVERHEATRESET","SectionInfo":[{"Type":"Status"},{"Type":"Footer","Items":[{"Id":"ID_BUTTON_STARTSTOP","Action":"RESET"}]}]}');
