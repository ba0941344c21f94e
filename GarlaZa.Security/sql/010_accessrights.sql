-- Site, module and administrative access rights of users and groups
-- (GarlaZa.Security.Data.SecurityFactory). Arguments come by position, in the order the C# passes
-- them. A rights row is read as: 0 owner id, 1 site id / module / section id, 2 AccessLevel (bits).
DROP PROCEDURE IF EXISTS spGarlaZaGetGroupSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroupModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetGroupSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetUserSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetGroupModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetUserModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroupSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveUserSiteAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroupModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveUserModuleAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetGroupAdministrativeAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaSetUserAdministrativeAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroupAdministrativeAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserAdministrativeAccessRights;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroupAccessRights;
DROP TABLE IF EXISTS tblGarlaZaUserSiteAccessRights;
DROP TABLE IF EXISTS tblGarlaZaGroupSiteAccessRights;
DROP TABLE IF EXISTS tblGarlaZaUserModuleAccessRights;
DROP TABLE IF EXISTS tblGarlaZaGroupModuleAccessRights;
DROP TABLE IF EXISTS tblGarlaZaUserAdministrativeAccessRights;
DROP TABLE IF EXISTS tblGarlaZaGroupAdministrativeAccessRights;

CREATE TABLE tblGarlaZaUserSiteAccessRights (
    UserID INT NOT NULL, SiteID INT NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (UserID, SiteID), KEY (SiteID)
);
CREATE TABLE tblGarlaZaGroupSiteAccessRights (
    GroupID INT NOT NULL, SiteID INT NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (GroupID, SiteID), KEY (SiteID)
);
CREATE TABLE tblGarlaZaUserModuleAccessRights (
    UserID INT NOT NULL, Module VARCHAR(255) NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (UserID, Module), KEY (Module)
);
CREATE TABLE tblGarlaZaGroupModuleAccessRights (
    GroupID INT NOT NULL, Module VARCHAR(255) NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (GroupID, Module), KEY (Module)
);
-- Sections: 1 GarlaZa, 2 SystemSettings, 10 Sites, 11 Security.
CREATE TABLE tblGarlaZaUserAdministrativeAccessRights (
    UserID INT NOT NULL, SectionID INT NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (UserID, SectionID), KEY (SectionID)
);
CREATE TABLE tblGarlaZaGroupAdministrativeAccessRights (
    GroupID INT NOT NULL, SectionID INT NOT NULL, AccessLevel INT NOT NULL,
    PRIMARY KEY (GroupID, SectionID), KEY (SectionID)
);

DELIMITER //
CREATE PROCEDURE spGarlaZaGetGroupSiteAccessRights(IN p_groupID INT, IN p_siteID INT)
BEGIN
    SELECT GroupID, SiteID, AccessLevel FROM tblGarlaZaGroupSiteAccessRights WHERE GroupID = p_groupID AND SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaGetGroupModuleAccessRights(IN p_groupID INT, IN p_module VARCHAR(255))
BEGIN
    SELECT GroupID, Module, AccessLevel FROM tblGarlaZaGroupModuleAccessRights WHERE GroupID = p_groupID AND Module = p_module;
END //

CREATE PROCEDURE spGarlaZaGetUserSiteAccessRights(IN p_userID INT, IN p_siteID INT)
BEGIN
    SELECT UserID, SiteID, AccessLevel FROM tblGarlaZaUserSiteAccessRights WHERE UserID = p_userID AND SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaGetUserModuleAccessRights(IN p_userID INT, IN p_module VARCHAR(255))
BEGIN
    SELECT UserID, Module, AccessLevel FROM tblGarlaZaUserModuleAccessRights WHERE UserID = p_userID AND Module = p_module;
END //

CREATE PROCEDURE spGarlaZaSetGroupSiteAccessRights(IN p_groupID INT, IN p_siteID INT, IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaGroupSiteAccessRights (GroupID, SiteID, AccessLevel) VALUES (p_groupID, p_siteID, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaSetUserSiteAccessRights(IN p_userID INT, IN p_siteID INT, IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaUserSiteAccessRights (UserID, SiteID, AccessLevel) VALUES (p_userID, p_siteID, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaSetGroupModuleAccessRights(IN p_groupID INT, IN p_module VARCHAR(255), IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaGroupModuleAccessRights (GroupID, Module, AccessLevel) VALUES (p_groupID, p_module, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaSetUserModuleAccessRights(IN p_userID INT, IN p_module VARCHAR(255), IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaUserModuleAccessRights (UserID, Module, AccessLevel) VALUES (p_userID, p_module, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaRemoveGroupSiteAccessRights(IN p_groupID INT, IN p_siteID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupSiteAccessRights WHERE GroupID = p_groupID AND SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaRemoveUserSiteAccessRights(IN p_userID INT, IN p_siteID INT)
BEGIN
    DELETE FROM tblGarlaZaUserSiteAccessRights WHERE UserID = p_userID AND SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaRemoveGroupModuleAccessRights(IN p_groupID INT, IN p_module VARCHAR(255))
BEGIN
    DELETE FROM tblGarlaZaGroupModuleAccessRights WHERE GroupID = p_groupID AND Module = p_module;
END //

CREATE PROCEDURE spGarlaZaRemoveUserModuleAccessRights(IN p_userID INT, IN p_module VARCHAR(255))
BEGIN
    DELETE FROM tblGarlaZaUserModuleAccessRights WHERE UserID = p_userID AND Module = p_module;
END //

CREATE PROCEDURE spGarlaZaSetGroupAdministrativeAccessRights(IN p_groupID INT, IN p_sectionID INT, IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaGroupAdministrativeAccessRights (GroupID, SectionID, AccessLevel) VALUES (p_groupID, p_sectionID, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaSetUserAdministrativeAccessRights(IN p_userID INT, IN p_sectionID INT, IN p_accessLevel INT)
BEGIN
    INSERT INTO tblGarlaZaUserAdministrativeAccessRights (UserID, SectionID, AccessLevel) VALUES (p_userID, p_sectionID, p_accessLevel)
        ON DUPLICATE KEY UPDATE AccessLevel = p_accessLevel;
END //

CREATE PROCEDURE spGarlaZaGetGroupAdministrativeAccessRights(IN p_groupID INT)
BEGIN
    SELECT GroupID, SectionID, AccessLevel FROM tblGarlaZaGroupAdministrativeAccessRights WHERE GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaGetUserAdministrativeAccessRights(IN p_userID INT)
BEGIN
    SELECT UserID, SectionID, AccessLevel FROM tblGarlaZaUserAdministrativeAccessRights WHERE UserID = p_userID;
END //

-- Every site, module and administrative right of a group that is being removed.
CREATE PROCEDURE spGarlaZaRemoveGroupAccessRights(IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupSiteAccessRights WHERE GroupID = p_groupID;
    DELETE FROM tblGarlaZaGroupModuleAccessRights WHERE GroupID = p_groupID;
    DELETE FROM tblGarlaZaGroupAdministrativeAccessRights WHERE GroupID = p_groupID;
END //
DELIMITER ;
