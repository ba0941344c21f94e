-- EPiServer Mail 4.3.0.0 (MariaDB): the message table, and the version the installer's MainStep reads
-- through the wizard host's settings (tblInstallSetting).
DROP TABLE IF EXISTS tblEPiServerMailMessage;
CREATE TABLE tblEPiServerMailMessage (
    pkID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FromAddress VARCHAR(255) NOT NULL,
    Subject VARCHAR(255) NOT NULL,
    Body LONGTEXT NOT NULL,
    Created DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS tblInstallSetting (
    Name VARCHAR(100) NOT NULL PRIMARY KEY,
    Value VARCHAR(255) NULL
);
REPLACE INTO tblInstallSetting (Name, Value) VALUES ('episervermail_version', '4.3.0.0');
