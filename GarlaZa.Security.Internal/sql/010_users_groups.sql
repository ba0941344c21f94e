-- Users, groups and their memberships (GarlaZa.Security.Internal.Data.SecurityFactory). Arguments
-- come by position, in the order the C# passes them. A user row is read as: 0 UserID, 1 UserName,
-- 2 Password, 3 PasswordProviderID, 4 GivenName, 5 SurName, 6 EMail, 7 BirthDate, 8 CultureName,
-- 9 Removed, 10 RemoveDate, 11 CreateDate, 12 Alias; a group row as: 0 GroupID, 1 Name.
-- The password providers and the rights tables joined below are created by GarlaZa.Security/sql.
DROP PROCEDURE IF EXISTS spGarlaZaGetUserCount;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserByUserName;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserExist;
DROP PROCEDURE IF EXISTS spGarlaZaGetUser;
DROP PROCEDURE IF EXISTS spGarlaZaGetUsers;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserByEMail;
DROP PROCEDURE IF EXISTS spGarlaZaGetUsersByAlias;
DROP PROCEDURE IF EXISTS spGarlaZaFindUser;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroup;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroupByName;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroups;
DROP PROCEDURE IF EXISTS spGarlaZaFindGroup;
DROP PROCEDURE IF EXISTS spGarlaZaGetGroupUsers;
DROP PROCEDURE IF EXISTS spGarlaZaGetUserGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetParentGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetChildGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetModuleGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetModuleUsers;
DROP PROCEDURE IF EXISTS spGarlaZaGetSiteGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetSiteUsers;
DROP PROCEDURE IF EXISTS spGarlaZaGetAdministrativeAccessRightGroups;
DROP PROCEDURE IF EXISTS spGarlaZaGetAdministrativeAccessRightUsers;
DROP PROCEDURE IF EXISTS spGarlaZaAddGroup;
DROP PROCEDURE IF EXISTS spGarlaZaUpdateGroup;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroup;
DROP PROCEDURE IF EXISTS spGarlaZaAddChildGroup;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveParentGroups;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveChildGroups;
DROP PROCEDURE IF EXISTS spGarlaZaAddGroupUsers;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroupUsers;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveUserGroups;
DROP PROCEDURE IF EXISTS spGarlaZaAddUser;
DROP PROCEDURE IF EXISTS spGarlaZaUpdateUser;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveUser;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveGroupAdministrativeAccessRightSection;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveUserAdministrativeAccessRightSection;
DROP TABLE IF EXISTS tblGarlaZaGroupUser;
DROP TABLE IF EXISTS tblGarlaZaGroupGroup;
DROP TABLE IF EXISTS tblGarlaZaGroup;
DROP TABLE IF EXISTS tblGarlaZaUser;

-- A soft-removed user keeps its row (Removed = 1), so a user name is not unique.
CREATE TABLE tblGarlaZaUser (
    UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserName VARCHAR(255) NOT NULL,
    Password VARBINARY(1024) NULL,
    PasswordProviderID INT NULL,
    GivenName VARCHAR(255) NULL,
    SurName VARCHAR(255) NULL,
    EMail VARCHAR(255) NOT NULL,
    BirthDate DATETIME NOT NULL,
    CultureName VARCHAR(20) NULL,
    Removed BOOLEAN NOT NULL DEFAULT 0,
    RemoveDate DATETIME NULL,
    CreateDate DATETIME NOT NULL,
    Alias VARCHAR(255) NOT NULL,
    KEY (UserName), KEY (EMail), KEY (Alias)
);

CREATE TABLE tblGarlaZaGroup (
    GroupID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(255) NOT NULL
);

CREATE TABLE tblGarlaZaGroupUser (
    GroupID INT NOT NULL,
    UserID INT NOT NULL,
    PRIMARY KEY (GroupID, UserID),
    KEY (UserID)
);

CREATE TABLE tblGarlaZaGroupGroup (
    ParentGroupID INT NOT NULL,
    ChildGroupID INT NOT NULL,
    PRIMARY KEY (ParentGroupID, ChildGroupID),
    KEY (ChildGroupID)
);

DELIMITER //
-- The licence counts the users that are not removed.
CREATE PROCEDURE spGarlaZaGetUserCount()
BEGIN
    SELECT COUNT(*) FROM tblGarlaZaUser WHERE Removed = 0;
END //

-- Removed users are found too; an active user of that name comes first.
CREATE PROCEDURE spGarlaZaGetUserByUserName(IN p_userName VARCHAR(255))
BEGIN
    SELECT UserID FROM tblGarlaZaUser WHERE UserName = p_userName ORDER BY Removed, UserID DESC;
END //

CREATE PROCEDURE spGarlaZaGetUserExist(IN p_userID INT)
BEGIN
    SELECT EXISTS (SELECT 1 FROM tblGarlaZaUser WHERE UserID = p_userID);
END //

CREATE PROCEDURE spGarlaZaGetUser(IN p_userID INT)
BEGIN
    SELECT UserID, UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias
    FROM tblGarlaZaUser WHERE UserID = p_userID;
END //

CREATE PROCEDURE spGarlaZaGetUsers()
BEGIN
    SELECT UserID, UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias
    FROM tblGarlaZaUser ORDER BY UserName;
END //

CREATE PROCEDURE spGarlaZaGetUserByEMail(IN p_email VARCHAR(255))
BEGIN
    SELECT UserID, UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias
    FROM tblGarlaZaUser WHERE EMail = p_email ORDER BY UserName;
END //

CREATE PROCEDURE spGarlaZaGetUsersByAlias(IN p_alias VARCHAR(255))
BEGIN
    SELECT UserID, UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias
    FROM tblGarlaZaUser WHERE Alias = p_alias ORDER BY UserName;
END //

-- The pattern arrives as "text%": users whose user name, given name or surname starts with text.
-- Soft-removed users are no active accounts and are left out.
CREATE PROCEDURE spGarlaZaFindUser(IN p_pattern VARCHAR(255))
BEGIN
    SELECT UserID, UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias
    FROM tblGarlaZaUser
    WHERE Removed = 0 AND (UserName LIKE p_pattern OR GivenName LIKE p_pattern OR SurName LIKE p_pattern) ORDER BY UserName;
END //

CREATE PROCEDURE spGarlaZaGetGroup(IN p_groupID INT)
BEGIN
    SELECT GroupID, Name FROM tblGarlaZaGroup WHERE GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaGetGroupByName(IN p_name VARCHAR(255))
BEGIN
    SELECT GroupID, Name FROM tblGarlaZaGroup WHERE Name = p_name ORDER BY GroupID;
END //

CREATE PROCEDURE spGarlaZaGetGroups()
BEGIN
    SELECT GroupID, Name FROM tblGarlaZaGroup ORDER BY Name;
END //

CREATE PROCEDURE spGarlaZaFindGroup(IN p_pattern VARCHAR(255))
BEGIN
    SELECT GroupID, Name FROM tblGarlaZaGroup WHERE Name LIKE p_pattern ORDER BY Name;
END //

CREATE PROCEDURE spGarlaZaGetGroupUsers(IN p_groupID INT)
BEGIN
    SELECT u.UserID, u.UserName, u.Password, u.PasswordProviderID, u.GivenName, u.SurName, u.EMail, u.BirthDate,
        u.CultureName, u.Removed, u.RemoveDate, u.CreateDate, u.Alias
    FROM tblGarlaZaUser u JOIN tblGarlaZaGroupUser gu ON gu.UserID = u.UserID
    WHERE gu.GroupID = p_groupID ORDER BY u.UserName;
END //

CREATE PROCEDURE spGarlaZaGetUserGroups(IN p_userID INT)
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g JOIN tblGarlaZaGroupUser gu ON gu.GroupID = g.GroupID
    WHERE gu.UserID = p_userID ORDER BY g.Name;
END //

-- Direct parents and children only: the code walks the tree itself.
CREATE PROCEDURE spGarlaZaGetParentGroups(IN p_groupID INT)
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g JOIN tblGarlaZaGroupGroup gg ON gg.ParentGroupID = g.GroupID
    WHERE gg.ChildGroupID = p_groupID ORDER BY g.Name;
END //

CREATE PROCEDURE spGarlaZaGetChildGroups(IN p_groupID INT)
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g JOIN tblGarlaZaGroupGroup gg ON gg.ChildGroupID = g.GroupID
    WHERE gg.ParentGroupID = p_groupID ORDER BY g.Name;
END //

CREATE PROCEDURE spGarlaZaGetModuleGroups(IN p_module VARCHAR(255))
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g JOIN tblGarlaZaGroupModuleAccessRights r ON r.GroupID = g.GroupID
    WHERE r.Module = p_module ORDER BY g.Name;
END //

CREATE PROCEDURE spGarlaZaGetModuleUsers(IN p_module VARCHAR(255))
BEGIN
    SELECT u.UserID, u.UserName, u.Password, u.PasswordProviderID, u.GivenName, u.SurName, u.EMail, u.BirthDate,
        u.CultureName, u.Removed, u.RemoveDate, u.CreateDate, u.Alias
    FROM tblGarlaZaUser u JOIN tblGarlaZaUserModuleAccessRights r ON r.UserID = u.UserID
    WHERE r.Module = p_module ORDER BY u.UserName;
END //

CREATE PROCEDURE spGarlaZaGetSiteGroups(IN p_siteID INT)
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g JOIN tblGarlaZaGroupSiteAccessRights r ON r.GroupID = g.GroupID
    WHERE r.SiteID = p_siteID ORDER BY g.Name;
END //

CREATE PROCEDURE spGarlaZaGetSiteUsers(IN p_siteID INT)
BEGIN
    SELECT u.UserID, u.UserName, u.Password, u.PasswordProviderID, u.GivenName, u.SurName, u.EMail, u.BirthDate,
        u.CultureName, u.Removed, u.RemoveDate, u.CreateDate, u.Alias
    FROM tblGarlaZaUser u JOIN tblGarlaZaUserSiteAccessRights r ON r.UserID = u.UserID
    WHERE r.SiteID = p_siteID ORDER BY u.UserName;
END //

CREATE PROCEDURE spGarlaZaGetAdministrativeAccessRightGroups(IN p_sectionID INT)
BEGIN
    SELECT g.GroupID, g.Name FROM tblGarlaZaGroup g
        JOIN tblGarlaZaGroupAdministrativeAccessRights r ON r.GroupID = g.GroupID
    WHERE r.SectionID = p_sectionID ORDER BY g.Name;
END //

CREATE PROCEDURE spGarlaZaGetAdministrativeAccessRightUsers(IN p_sectionID INT)
BEGIN
    SELECT u.UserID, u.UserName, u.Password, u.PasswordProviderID, u.GivenName, u.SurName, u.EMail, u.BirthDate,
        u.CultureName, u.Removed, u.RemoveDate, u.CreateDate, u.Alias
    FROM tblGarlaZaUser u JOIN tblGarlaZaUserAdministrativeAccessRights r ON r.UserID = u.UserID
    WHERE r.SectionID = p_sectionID ORDER BY u.UserName;
END //

CREATE PROCEDURE spGarlaZaAddGroup(IN p_name VARCHAR(255))
BEGIN
    INSERT INTO tblGarlaZaGroup (Name) VALUES (p_name);
    SELECT LAST_INSERT_ID();
END //

CREATE PROCEDURE spGarlaZaUpdateGroup(IN p_groupID INT, IN p_name VARCHAR(255))
BEGIN
    UPDATE tblGarlaZaGroup SET Name = p_name WHERE GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaRemoveGroup(IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroup WHERE GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaAddChildGroup(IN p_parentGroupID INT, IN p_childGroupID INT)
BEGIN
    INSERT IGNORE INTO tblGarlaZaGroupGroup (ParentGroupID, ChildGroupID) VALUES (p_parentGroupID, p_childGroupID);
END //

-- Deletes the links in which the group is the child.
CREATE PROCEDURE spGarlaZaRemoveParentGroups(IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupGroup WHERE ChildGroupID = p_groupID;
END //

-- Deletes the links in which the group is the parent.
CREATE PROCEDURE spGarlaZaRemoveChildGroups(IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupGroup WHERE ParentGroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaAddGroupUsers(IN p_groupID INT, IN p_userID INT)
BEGIN
    INSERT IGNORE INTO tblGarlaZaGroupUser (GroupID, UserID) VALUES (p_groupID, p_userID);
END //

CREATE PROCEDURE spGarlaZaRemoveGroupUsers(IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupUser WHERE GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaRemoveUserGroups(IN p_userID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupUser WHERE UserID = p_userID;
END //

-- birthDate comes before email here, after it in spGarlaZaUpdateUser (as the callers pass them).
-- The password provider arrives as its type name and is stored as the id it is registered under.
CREATE PROCEDURE spGarlaZaAddUser(IN p_givenName VARCHAR(255), IN p_surName VARCHAR(255), IN p_birthDate DATETIME,
    IN p_email VARCHAR(255), IN p_cultureName VARCHAR(20), IN p_userName VARCHAR(255), IN p_password VARBINARY(1024),
    IN p_passwordProviderTypeName VARCHAR(255), IN p_alias VARCHAR(255))
BEGIN
    INSERT INTO tblGarlaZaUser (UserName, Password, PasswordProviderID, GivenName, SurName, EMail, BirthDate, CultureName,
        Removed, RemoveDate, CreateDate, Alias)
    VALUES (p_userName, p_password,
        (SELECT PasswordProviderID FROM tblGarlaZaPasswordProvider WHERE TypeName = p_passwordProviderTypeName),
        p_givenName, p_surName, p_email, p_birthDate, p_cultureName, 0, NULL, NOW(), p_alias);
    SELECT LAST_INSERT_ID();
END //

-- Setting removed back to 0 restores the user and clears its remove date.
CREATE PROCEDURE spGarlaZaUpdateUser(IN p_userID INT, IN p_givenName VARCHAR(255), IN p_surName VARCHAR(255),
    IN p_email VARCHAR(255), IN p_birthDate DATETIME, IN p_cultureName VARCHAR(20), IN p_userName VARCHAR(255),
    IN p_password VARBINARY(1024), IN p_passwordProviderTypeName VARCHAR(255), IN p_removed BOOLEAN, IN p_alias VARCHAR(255))
BEGIN
    UPDATE tblGarlaZaUser SET GivenName = p_givenName, SurName = p_surName, EMail = p_email, BirthDate = p_birthDate,
        CultureName = p_cultureName, UserName = p_userName, Password = p_password,
        PasswordProviderID = (SELECT PasswordProviderID FROM tblGarlaZaPasswordProvider WHERE TypeName = p_passwordProviderTypeName),
        RemoveDate = IF(p_removed, COALESCE(RemoveDate, NOW()), NULL), Removed = p_removed, Alias = p_alias
    WHERE UserID = p_userID;
END //

-- Soft: the user is marked removed. Permanent: the row goes, with the user's rights
-- (its group links are deleted by spGarlaZaRemoveUserGroups).
CREATE PROCEDURE spGarlaZaRemoveUser(IN p_userID INT, IN p_permanent BOOLEAN)
BEGIN
    IF p_permanent THEN
        DELETE FROM tblGarlaZaUserSiteAccessRights WHERE UserID = p_userID;
        DELETE FROM tblGarlaZaUserModuleAccessRights WHERE UserID = p_userID;
        DELETE FROM tblGarlaZaUserAdministrativeAccessRights WHERE UserID = p_userID;
        DELETE FROM tblGarlaZaUser WHERE UserID = p_userID;
    ELSE
        UPDATE tblGarlaZaUser SET Removed = 1, RemoveDate = NOW() WHERE UserID = p_userID;
    END IF;
END //

CREATE PROCEDURE spGarlaZaRemoveGroupAdministrativeAccessRightSection(IN p_sectionID INT, IN p_groupID INT)
BEGIN
    DELETE FROM tblGarlaZaGroupAdministrativeAccessRights WHERE SectionID = p_sectionID AND GroupID = p_groupID;
END //

CREATE PROCEDURE spGarlaZaRemoveUserAdministrativeAccessRightSection(IN p_sectionID INT, IN p_userID INT)
BEGIN
    DELETE FROM tblGarlaZaUserAdministrativeAccessRights WHERE SectionID = p_sectionID AND UserID = p_userID;
END //
DELIMITER ;
