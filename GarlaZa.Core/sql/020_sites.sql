-- Sites and their aliases (GarlaZa.Core.Data.SiteFactory). Aliases arrive lower-cased, as they
-- are matched against HTTP_HOST ("host" or "host:port").
DROP PROCEDURE IF EXISTS spGarlaZaGetSite;
DROP PROCEDURE IF EXISTS spGarlaZaGetSiteList;
DROP PROCEDURE IF EXISTS spGarlaZaGetSiteAliasList;
DROP PROCEDURE IF EXISTS spGarlaZaResolveSite;
DROP PROCEDURE IF EXISTS spGarlaZaAddSite;
DROP PROCEDURE IF EXISTS spGarlaZaAddSiteAlias;
DROP PROCEDURE IF EXISTS spGarlaZaUpdateSite;
DROP PROCEDURE IF EXISTS spGarlaZaClearSiteAlias;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveSite;
DROP TABLE IF EXISTS tblGarlaZaSiteAlias;
DROP TABLE IF EXISTS tblGarlaZaSite;

CREATE TABLE tblGarlaZaSite (
    SiteID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(255) NOT NULL,
    CultureName VARCHAR(20) NOT NULL
);

CREATE TABLE tblGarlaZaSiteAlias (
    SiteAliasID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SiteID INT NOT NULL,
    DomainAddress VARCHAR(255) NOT NULL,
    INDEX (DomainAddress),
    FOREIGN KEY (SiteID) REFERENCES tblGarlaZaSite (SiteID) ON DELETE CASCADE
);

DELIMITER //
CREATE PROCEDURE spGarlaZaGetSite(IN p_siteID INT)
BEGIN
    SELECT SiteID, Name, CultureName FROM tblGarlaZaSite WHERE SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaGetSiteList()
BEGIN
    SELECT SiteID, Name, CultureName FROM tblGarlaZaSite ORDER BY SiteID;
END //

CREATE PROCEDURE spGarlaZaGetSiteAliasList(IN p_siteID INT)
BEGIN
    SELECT SiteAliasID, SiteID, DomainAddress FROM tblGarlaZaSiteAlias WHERE SiteID = p_siteID ORDER BY SiteAliasID;
END //

CREATE PROCEDURE spGarlaZaResolveSite(IN p_alias VARCHAR(255))
BEGIN
    SELECT SiteID FROM tblGarlaZaSiteAlias WHERE DomainAddress = p_alias ORDER BY SiteAliasID LIMIT 1;
END //

CREATE PROCEDURE spGarlaZaAddSite(IN p_name VARCHAR(255), IN p_cultureName VARCHAR(20))
BEGIN
    INSERT INTO tblGarlaZaSite (Name, CultureName) VALUES (p_name, p_cultureName);
    SELECT LAST_INSERT_ID();
END //

CREATE PROCEDURE spGarlaZaAddSiteAlias(IN p_siteID INT, IN p_domainAddress VARCHAR(255))
BEGIN
    INSERT INTO tblGarlaZaSiteAlias (SiteID, DomainAddress) VALUES (p_siteID, p_domainAddress);
END //

CREATE PROCEDURE spGarlaZaUpdateSite(IN p_siteID INT, IN p_name VARCHAR(255), IN p_cultureName VARCHAR(20))
BEGIN
    UPDATE tblGarlaZaSite SET Name = p_name, CultureName = p_cultureName WHERE SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaClearSiteAlias(IN p_siteID INT)
BEGIN
    DELETE FROM tblGarlaZaSiteAlias WHERE SiteID = p_siteID;
END //

CREATE PROCEDURE spGarlaZaRemoveSite(IN p_siteID INT)
BEGIN
    DELETE FROM tblGarlaZaSite WHERE SiteID = p_siteID;
END //
DELIMITER ;
