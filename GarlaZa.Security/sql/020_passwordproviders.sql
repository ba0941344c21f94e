-- Password providers (GarlaZa.Security.PasswordProviderHandler): each provider type is registered
-- once under its name "Full.Type.Name, AssemblyName"; users store the id.
DROP PROCEDURE IF EXISTS spGarlaZaGetPasswordProviders;
DROP PROCEDURE IF EXISTS spGarlaZaAddPasswordProvider;
DROP TABLE IF EXISTS tblGarlaZaPasswordProvider;

CREATE TABLE tblGarlaZaPasswordProvider (
    PasswordProviderID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TypeName VARCHAR(255) NOT NULL UNIQUE
);

DELIMITER //
CREATE PROCEDURE spGarlaZaGetPasswordProviders()
BEGIN
    SELECT PasswordProviderID, TypeName FROM tblGarlaZaPasswordProvider;
END //

-- Registers the type if it is new, and returns its id either way.
CREATE PROCEDURE spGarlaZaAddPasswordProvider(IN p_typeName VARCHAR(255))
BEGIN
    INSERT IGNORE INTO tblGarlaZaPasswordProvider (TypeName) VALUES (p_typeName);
    SELECT PasswordProviderID FROM tblGarlaZaPasswordProvider WHERE TypeName = p_typeName;
END //
DELIMITER ;
