-- Settings of GarlaZa.Core.Settings (GetSetting, SetSetting, RemoveSetting).
DROP PROCEDURE IF EXISTS spGarlaZaGetSetting;
DROP PROCEDURE IF EXISTS spGarlaZaSetSetting;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveSetting;
DROP TABLE IF EXISTS tblGarlaZaSetting;
CREATE TABLE tblGarlaZaSetting (
    SettingKey VARCHAR(255) NOT NULL PRIMARY KEY,
    SettingValue TEXT NOT NULL
);

DELIMITER //
CREATE PROCEDURE spGarlaZaGetSetting(IN p_key VARCHAR(255))
BEGIN
    SELECT SettingValue FROM tblGarlaZaSetting WHERE SettingKey = p_key;
END //

CREATE PROCEDURE spGarlaZaSetSetting(IN p_key VARCHAR(255), IN p_value TEXT)
BEGIN
    INSERT INTO tblGarlaZaSetting (SettingKey, SettingValue) VALUES (p_key, p_value)
        ON DUPLICATE KEY UPDATE SettingValue = p_value;
END //

CREATE PROCEDURE spGarlaZaRemoveSetting(IN p_key VARCHAR(255))
BEGIN
    DELETE FROM tblGarlaZaSetting WHERE SettingKey = p_key;
END //
DELIMITER ;
