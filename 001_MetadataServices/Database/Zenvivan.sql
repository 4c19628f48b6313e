-- Application metadata (the "Zenvivan" database): the product categories, one product per family, and the
-- parameters offered to diagnostic-session OTA uploads. Run once into an empty file on first use.
CREATE TABLE Categories (Id INTEGER PRIMARY KEY, SymbolicName TEXT, Name TEXT, QualifierW TEXT, ConnectionType TEXT, Protocol TEXT);
CREATE TABLE Products (ID TEXT PRIMARY KEY, Metadata TEXT);
CREATE TABLE SupportedDiagSessionOTAParameters (Id TEXT PRIMARY KEY, OrderNumber INTEGER);

-- Family: category name (the system type the comm factory switches on) and system type (the system factory's key).
-- Product type: the connection screen's filter option where the family's own code names its kind (fuel-cell screens, eAxle tests).
CREATE TEMP TABLE Family (Category TEXT, SystemType TEXT, Protocol TEXT);
INSERT INTO Family VALUES
  ('TELMERIO', 'Telmerio DCP/SCP', 'UDS'), ('Norledor', 'ADOBE-M2', 'UDS'), ('Galrotec', 'ADOBE-M3', 'UDS'),
  ('BMS', 'BMS', 'UDS'), ('MSCM', 'MSCM', 'UDS'), ('CYLADOR', 'CYLADOR1', 'UDS'), ('GEN45', 'Tesla GEN4.5', 'UDS'),
  ('ZENVAZA', 'ADUCMTG', 'UDS'), ('ELFA3', 'Tesla AM03', 'UDS'), ('CANY2', 'Can2.0B', 'UDS'), ('BP 74E', 'E2EVA 2.0', 'CAN'),
  ('VCCU', 'VCCU', 'UDS'), ('CCU2', 'CMU Invertor', 'UDS'), ('CCU1 (ZENVAZA)', 'CCU1', 'UDS'), ('GTIS5', 'GTIS 5.0', 'UDS'),
  ('Coolant Heater (PWM)', 'CoolantHeater', 'UDS'), ('Nexus', 'Nexus', 'UDS');

INSERT INTO Categories (SymbolicName, Name, QualifierW, ConnectionType, Protocol)
  SELECT upper(replace(Category, ' ', '_')), Category, '', 'CAN', Protocol FROM Family;

-- A UDS controller's connection tester pings it with tester present (3E 00); the answer has 7E at byte 0.
-- TELMERIO, GEN45 and GTIS5 LORNETIA are identified (on connecting and after a reflash) by their answer to a read of the ECU serial number (DID F18C).
INSERT INTO Products SELECT Category, json_object('Id', Category, 'TitleMnemonic', upper(replace(Category, ' ', '_')) || '_TITLE',
  'SubTitleMnemonic', upper(replace(Category, ' ', '_')) || '_SUBTITLE', 'SystemType', SystemType, 'SystemCategories', json_array(Category), 'ProductCategory', Category,
  'ProductId', Category, 'ProductType', CASE Category WHEN 'Galrotec' THEN 'Fuel Cell Products' WHEN 'GEN45' THEN 'Electric Axles' ELSE 'ECU' END, 'SupportsSimulator', 'true', 'IsHidden', 'false',
  'ECU', json_object('SourceAddress', '0', 'CANNetwork', 'CAN1', 'BaudRate', '250000', 'Protocol', 'CAN', 'RequestCANID', 2016, 'ResponseCANID', 2024,
    'PingRequest', CASE Protocol WHEN 'UDS' THEN '3E00' END, 'PingResponse', CASE Protocol WHEN 'UDS' THEN '{0}7E' END,
    'Identifications', CASE WHEN Category IN ('TELMERIO', 'GEN45') THEN json_object('Condition', 'RESPONDPIDS', 'Identifiers', json_array(json_object('Id', 'F18C'))) END),
  'IsSystemRecoverySupported', 'false') FROM Family;

INSERT INTO SupportedDiagSessionOTAParameters VALUES ('ENGINE_HOURS', 1), ('COOLANT_TEMP', 2), ('VEHICLE_DISTANCE', 3);
DROP TABLE Family;

-- Products listed under the system ids that the code keys on: ELFA3 V3.1 ("3.1", the ELFA3 system service's and comm factory's
-- key), the MSCM's flashing system (category MSCMFLASHING, which the reflash screen looks for) and GTIS5 LORNETIA (whose id the
-- main window's tabs follow).
INSERT INTO Products SELECT column1, json_object('Id', column1, 'TitleMnemonic', column2 || '_TITLE', 'SubTitleMnemonic', column2 || '_SUBTITLE',
  'SystemType', column3, 'SystemCategories', json_array(column4), 'ProductCategory', column4, 'ProductId', column1, 'ProductType', 'ECU', 'SupportsSimulator', 'true', 'IsHidden', 'false',
  'ECU', json_object('SourceAddress', '0', 'CANNetwork', 'CAN1', 'BaudRate', '250000', 'Protocol', 'CAN', 'RequestCANID', 2016, 'ResponseCANID', 2024,
    'PingRequest', '3E00', 'PingResponse', '{0}7E',
    'Identifications', CASE column1 WHEN 'GTIS5_LORNETIA' THEN json_object('Condition', 'RESPONDPIDS', 'Identifiers', json_array(json_object('Id', 'F18C'))) END),
  'IsSystemRecoverySupported', 'false') FROM (VALUES ('3.1', 'ELFA3_V3_1', 'Tesla AM03', 'ELFA3'), ('MSCMFLASHING', 'MSCMFLASHING', 'MSCM', 'MSCMFLASHING'),
  ('GTIS5_LORNETIA', 'GTIS5_LORNETIA', 'GTIS 5.0', 'GTIS5'));
