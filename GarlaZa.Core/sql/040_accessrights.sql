-- Per-object access rights of GarlaZa.Core.Modules.Security.SecurityHandler (AccessRightFactory).
-- The table is named by the caller (one for users, one for groups per rights type); each such
-- table has the columns ObjectID INT, OwnerID INT, AccessLevel INT with PRIMARY KEY (ObjectID,
-- OwnerID). The name goes into the statement as a quoted identifier, the values as parameters.
DROP PROCEDURE IF EXISTS spGarlaZaGetAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveAllAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetAccessOwnersForObject;

DELIMITER //
CREATE PROCEDURE spGarlaZaGetAccessRights(IN p_tableName VARCHAR(64), IN p_objectID INT, IN p_ownerID INT)
BEGIN
    PREPARE stmt FROM CONCAT('SELECT AccessLevel FROM `', REPLACE(p_tableName, '`', '``'), '` WHERE ObjectID = ? AND OwnerID = ?');
    EXECUTE stmt USING p_objectID, p_ownerID;
    DEALLOCATE PREPARE stmt;
END //

CREATE PROCEDURE spGarlaZaSetAccessRights(IN p_tableName VARCHAR(64), IN p_objectID INT, IN p_ownerID INT, IN p_accessLevel INT)
BEGIN
    PREPARE stmt FROM CONCAT('INSERT INTO `', REPLACE(p_tableName, '`', '``'), '` (ObjectID, OwnerID, AccessLevel) VALUES (?, ?, ?) ',
        'ON DUPLICATE KEY UPDATE AccessLevel = VALUES(AccessLevel)');
    EXECUTE stmt USING p_objectID, p_ownerID, p_accessLevel;
    DEALLOCATE PREPARE stmt;
END //

CREATE PROCEDURE spGarlaZaRemoveAccessRights(IN p_tableName VARCHAR(64), IN p_objectID INT, IN p_ownerID INT)
BEGIN
    PREPARE stmt FROM CONCAT('DELETE FROM `', REPLACE(p_tableName, '`', '``'), '` WHERE ObjectID = ? AND OwnerID = ?');
    EXECUTE stmt USING p_objectID, p_ownerID;
    DEALLOCATE PREPARE stmt;
END //

CREATE PROCEDURE spGarlaZaRemoveAllAccessRights(IN p_userTableName VARCHAR(64), IN p_groupTableName VARCHAR(64), IN p_objectID INT)
BEGIN
    PREPARE stmt FROM CONCAT('DELETE FROM `', REPLACE(p_userTableName, '`', '``'), '` WHERE ObjectID = ?');
    EXECUTE stmt USING p_objectID;
    DEALLOCATE PREPARE stmt;
    PREPARE stmt FROM CONCAT('DELETE FROM `', REPLACE(p_groupTableName, '`', '``'), '` WHERE ObjectID = ?');
    EXECUTE stmt USING p_objectID;
    DEALLOCATE PREPARE stmt;
END //

CREATE PROCEDURE spGarlaZaGetAccessOwnersForObject(IN p_tableName VARCHAR(64), IN p_objectID INT)
BEGIN
    PREPARE stmt FROM CONCAT('SELECT OwnerID FROM `', REPLACE(p_tableName, '`', '``'), '` WHERE ObjectID = ?');
    EXECUTE stmt USING p_objectID;
    DEALLOCATE PREPARE stmt;
END //
DELIMITER ;
