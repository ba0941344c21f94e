-- Web service sessions (GarlaZa.Core.Web.Services.Data.IntegrationFactory). The key is a Guid kept as
-- CHAR(36), which MySqlConnector reads back as System.Guid. A user may hold several sessions; each
-- ends on its own (LogOffUser).
DROP PROCEDURE IF EXISTS spGarlaZaAddWebServiceSession;
DROP PROCEDURE IF EXISTS spGarlaZaGetWebServiceSessionUser;
DROP PROCEDURE IF EXISTS spGarlaZaGetWebServiceUserSession;
DROP PROCEDURE IF EXISTS spGarlaZaRemoveWebServiceSession;
DROP TABLE IF EXISTS tblGarlaZaWebServiceSession;

CREATE TABLE tblGarlaZaWebServiceSession (
    SessionKey CHAR(36) NOT NULL PRIMARY KEY,
    UserID INT NOT NULL,
    CreateDate DATETIME(6) NOT NULL,
    KEY (UserID)
);

DELIMITER //
CREATE PROCEDURE spGarlaZaAddWebServiceSession(IN p_userID INT)
BEGIN
    DECLARE v_sessionKey CHAR(36) DEFAULT UUID();
    INSERT INTO tblGarlaZaWebServiceSession (SessionKey, UserID, CreateDate) VALUES (v_sessionKey, p_userID, NOW(6));
    SELECT v_sessionKey;
END //

-- No row for an unknown key: the caller then finds no user.
CREATE PROCEDURE spGarlaZaGetWebServiceSessionUser(IN p_sessionKey CHAR(36))
BEGIN
    SELECT UserID FROM tblGarlaZaWebServiceSession WHERE SessionKey = p_sessionKey;
END //

-- The user's latest session.
CREATE PROCEDURE spGarlaZaGetWebServiceUserSession(IN p_userID INT)
BEGIN
    SELECT SessionKey FROM tblGarlaZaWebServiceSession WHERE UserID = p_userID ORDER BY CreateDate DESC, SessionKey LIMIT 1;
END //

CREATE PROCEDURE spGarlaZaRemoveWebServiceSession(IN p_sessionKey CHAR(36))
BEGIN
    DELETE FROM tblGarlaZaWebServiceSession WHERE SessionKey = p_sessionKey;
END //
DELIMITER ;
