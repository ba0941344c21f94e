-- The first administrator, so the admin site can be entered: user "admin", password
-- "admin-password" (stored through the Cleartext provider: UTF-16LE bytes), with every
-- administrative right (1 GarlaZa, 2 SystemSettings, 10 Sites, 11 Security). Loads after the
-- user table (GarlaZa.Security.Internal/sql) and adds nothing when an active "admin" exists.
INSERT IGNORE INTO tblGarlaZaPasswordProvider (TypeName) VALUES ('GarlaZa.Security.CleartextPasswordProvider, GarlaZa.Security');

INSERT INTO tblGarlaZaUser (UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
    Removed, RemoveDate, CreateDate, Alias)
SELECT 'admin', CAST(CONVERT('admin-password' USING utf16le) AS BINARY), PasswordProviderID, 'Administrator', '',
    'admin@localhost', '1970-01-01', 'en-US', 0, NULL, NOW(), ''
FROM tblGarlaZaPasswordProvider
WHERE TypeName = 'GarlaZa.Security.CleartextPasswordProvider, GarlaZa.Security'
    AND NOT EXISTS (SELECT 1 FROM tblGarlaZaUser WHERE UserName = 'admin' AND Removed = 0);

INSERT INTO tblGarlaZaUserAdministrativeAccessRights (UserID, SectionID, AccessLevel)
SELECT u.UserID, s.SectionID, s.AccessLevel
FROM tblGarlaZaUser u, (SELECT 1 AS SectionID, 1 AS AccessLevel UNION ALL SELECT 2, 3 UNION ALL SELECT 10, 31 UNION ALL SELECT 11, 15) s
WHERE u.UserName = 'admin' AND u.Removed = 0
ON DUPLICATE KEY UPDATE AccessLevel = s.AccessLevel;
