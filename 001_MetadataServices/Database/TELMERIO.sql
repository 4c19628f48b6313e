-- TELMERIO's own system metadata: run into "TELMERIO_Metadata.db" after SystemMetadata.sql, when the file is created.
-- TELMERIO, CYLADOR, MSCM, GEN45, GTIS5, ELFA3 and ZENVAZA: the audit trail that TELMERIO's audit-trail service reads
-- (its records as one collection).
INSERT INTO Features VALUES ('AuditTrail', '{"Id":"AuditTrail","ReadService":"AUDIT_TRAIL"}');
INSERT INTO Parameters VALUES
  ('AUDIT_TRAIL', '{"Id":"AUDIT_TRAIL","NameMnemonic":"AUDIT_TRAIL","DataType":"Collection"}', 0, 0, 'AuditTrail');
