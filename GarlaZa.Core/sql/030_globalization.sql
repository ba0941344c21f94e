-- Translations of GarlaZa.Core.Globalization.GlobalizationHandler: one text per key and culture.
DROP PROCEDURE IF EXISTS spGarlaZaGlobalizationGetAllTranslations;
DROP PROCEDURE IF EXISTS spGarlaZaGlobalizationGetTranslation;
DROP PROCEDURE IF EXISTS spGarlaZaGlobalizationFindTranslation;
DROP PROCEDURE IF EXISTS spGarlaZaGlobalizationSetTranslation;
DROP PROCEDURE IF EXISTS spGarlaZaGlobalizationRemoveTranslation;
DROP TABLE IF EXISTS tblGarlaZaTranslation;

CREATE TABLE tblGarlaZaTranslation (
    TranslationKey VARCHAR(255) NOT NULL,
    CultureName VARCHAR(20) NOT NULL,
    Translation TEXT NOT NULL,
    PRIMARY KEY (TranslationKey, CultureName)
);

DELIMITER //
CREATE PROCEDURE spGarlaZaGlobalizationGetAllTranslations()
BEGIN
    SELECT TranslationKey, CultureName, Translation FROM tblGarlaZaTranslation;
END //

-- A NULL culture gives the key in every culture.
CREATE PROCEDURE spGarlaZaGlobalizationGetTranslation(IN p_key VARCHAR(255), IN p_cultureName VARCHAR(20))
BEGIN
    SELECT TranslationKey, CultureName, Translation FROM tblGarlaZaTranslation
        WHERE TranslationKey = p_key AND (p_cultureName IS NULL OR CultureName = p_cultureName);
END //

-- The pattern ("%text%") is matched against both the keys and the texts.
CREATE PROCEDURE spGarlaZaGlobalizationFindTranslation(IN p_pattern TEXT)
BEGIN
    SELECT DISTINCT TranslationKey FROM tblGarlaZaTranslation
        WHERE TranslationKey LIKE p_pattern OR Translation LIKE p_pattern ORDER BY TranslationKey;
END //

CREATE PROCEDURE spGarlaZaGlobalizationSetTranslation(IN p_key VARCHAR(255), IN p_cultureName VARCHAR(20), IN p_text TEXT)
BEGIN
    INSERT INTO tblGarlaZaTranslation (TranslationKey, CultureName, Translation) VALUES (p_key, p_cultureName, p_text)
        ON DUPLICATE KEY UPDATE Translation = p_text;
END //

-- A NULL culture removes the whole key.
CREATE PROCEDURE spGarlaZaGlobalizationRemoveTranslation(IN p_key VARCHAR(255), IN p_cultureName VARCHAR(20))
BEGIN
    DELETE FROM tblGarlaZaTranslation
        WHERE TranslationKey = p_key AND (p_cultureName IS NULL OR CultureName = p_cultureName);
END //
DELIMITER ;
