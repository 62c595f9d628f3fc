-- WebAdmin database of the back office, as far as the eDIS revoke page uses it.
-- MariaDB stands in for SQL Server; procedures take their parameters by position, in the page's order.
CREATE DATABASE IF NOT EXISTS WebAdmin;
CREATE USER IF NOT EXISTS 'webadmin'@'localhost' IDENTIFIED BY 'webadmin';
GRANT ALL PRIVILEGES ON WebAdmin.* TO 'webadmin'@'localhost';
USE WebAdmin;

-- The brokers' eDIS settings, per depository and manager ('' is the default manager).
-- The page reads columns 0, 1 and 4 by index: keep their order.
CREATE TABLE IF NOT EXISTS tbl_WAEDISDetails (
    sRequestorId VARCHAR(20) NOT NULL,
    sRequestorName VARCHAR(100) NOT NULL,
    sDepository VARCHAR(4) NOT NULL,
    sManagerId VARCHAR(50) NOT NULL DEFAULT '',
    sReturnURL VARCHAR(255) NOT NULL DEFAULT '',
    sPrefExchange VARCHAR(10) NOT NULL DEFAULT '',
    sDPId VARCHAR(20) NOT NULL,
    sEncryptionKey VARCHAR(255) NOT NULL DEFAULT '', -- CDSL key, encrypted with ConfigManager.AESEncodeDecode
    PRIMARY KEY (sDepository, sManagerId)
);

-- eDIS requests sent to the depositories, one row per broker order number.
CREATE TABLE IF NOT EXISTS tbl_WAEDISRequest (
    nId INT AUTO_INCREMENT PRIMARY KEY,
    sDepository VARCHAR(4), sDPId VARCHAR(20), sClientId VARCHAR(20), sTransactionType VARCHAR(10),
    sRequestType VARCHAR(20), sRequestor VARCHAR(100), sRequestorId VARCHAR(20),
    sBrokerOrdrNo VARCHAR(50) NOT NULL UNIQUE, nScripCount INT, sChannel VARCHAR(20), sRequestTime VARCHAR(30),
    sOrdrDtls TEXT, sDigSign TEXT, sStatus VARCHAR(20), sProductCode VARCHAR(20), sUserCode VARCHAR(50),
    sScripXml TEXT, sUserIP VARCHAR(50), sUserId VARCHAR(50), sGroupId VARCHAR(50), sExchangeCd VARCHAR(10),
    dRequestDate DATETIME, sReqId VARCHAR(50), sURI VARCHAR(255)
);

-- Transactions the investor authorised through eDIS; the approval flow outside this project fills it.
CREATE TABLE IF NOT EXISTS tbl_WAEDISAuthorisedTxn (
    sTransactionRefNo VARCHAR(50) PRIMARY KEY,
    sEDISTxnNo VARCHAR(50) NOT NULL,
    sUserId VARCHAR(50) NOT NULL,
    sGroupId VARCHAR(50) NOT NULL,
    sDepository VARCHAR(4) NOT NULL,
    sISIN VARCHAR(12) NOT NULL
);

DELIMITER //

CREATE OR REPLACE PROCEDURE stp_WAGetEDISDetails(IN p_sManagerId VARCHAR(50))
BEGIN
    SELECT * FROM tbl_WAEDISDetails WHERE sManagerId = p_sManagerId OR sManagerId = '';
END //

-- Records the request of a known broker (or updates the row of its broker order number);
-- answers the row, then its BrkrOrdrno: both empty when nothing was recorded.
CREATE OR REPLACE PROCEDURE stp_WAInsertAndUpdateEDISReq(
    IN p_sDepository VARCHAR(4), IN p_sDPId VARCHAR(20), IN p_sClientId VARCHAR(20), IN p_sInitCompany VARCHAR(50),
    IN p_sTransactionType VARCHAR(10), IN p_sRequestType VARCHAR(20), IN p_sRequestor VARCHAR(100),
    IN p_sRequestorId VARCHAR(20), IN p_sBrokerOrdrNo VARCHAR(50), IN p_nScripCount INT, IN p_sChannel VARCHAR(20),
    IN p_sRequestTime VARCHAR(30), IN p_sOrdrDtls TEXT, IN p_sDigSign TEXT, IN p_sStatus VARCHAR(20),
    IN p_sProductCode VARCHAR(20), IN p_sUserCode VARCHAR(50), IN p_sScripXml TEXT, IN p_sUserIP VARCHAR(50),
    IN p_sUserId VARCHAR(50), IN p_sGroupId VARCHAR(50), IN p_sBrRefOrdNo VARCHAR(50), IN p_sExchangeCd VARCHAR(10),
    IN p_dRequestDate DATETIME, IN p_sConnection VARCHAR(50), IN p_sReqId VARCHAR(50), IN p_sCallBackUrl VARCHAR(255),
    IN p_sURI VARCHAR(255), IN p_sResponseDtTm VARCHAR(30), IN p_nBankId VARCHAR(10))
BEGIN
    IF EXISTS (SELECT 1 FROM tbl_WAEDISDetails WHERE sRequestorId = p_sRequestorId AND sDepository = p_sDepository) THEN
        INSERT INTO tbl_WAEDISRequest (sDepository, sDPId, sClientId, sTransactionType, sRequestType, sRequestor,
            sRequestorId, sBrokerOrdrNo, nScripCount, sChannel, sRequestTime, sOrdrDtls, sDigSign, sStatus, sProductCode,
            sUserCode, sScripXml, sUserIP, sUserId, sGroupId, sExchangeCd, dRequestDate, sReqId, sURI)
        VALUES (p_sDepository, p_sDPId, p_sClientId, p_sTransactionType, p_sRequestType, p_sRequestor,
            p_sRequestorId, p_sBrokerOrdrNo, p_nScripCount, p_sChannel, p_sRequestTime, p_sOrdrDtls, p_sDigSign, p_sStatus,
            p_sProductCode, p_sUserCode, p_sScripXml, p_sUserIP, p_sUserId, p_sGroupId, p_sExchangeCd, p_dRequestDate,
            p_sReqId, p_sURI)
        ON DUPLICATE KEY UPDATE sRequestTime = p_sRequestTime, sOrdrDtls = p_sOrdrDtls, sDigSign = p_sDigSign,
            sStatus = p_sStatus, sScripXml = p_sScripXml, dRequestDate = p_dRequestDate, sURI = p_sURI;
    END IF;
    SELECT * FROM tbl_WAEDISRequest WHERE sBrokerOrdrNo = p_sBrokerOrdrNo AND sRequestorId = p_sRequestorId;
    SELECT sBrokerOrdrNo AS BrkrOrdrno FROM tbl_WAEDISRequest
        WHERE sBrokerOrdrNo = p_sBrokerOrdrNo AND sRequestorId = p_sRequestorId;
END //

-- The user's authorised transactions of the depository for the ISINs of the scrip XML
-- (<Scrips><Scrip><ISIN>...</ISIN>...</Scrip></Scrips>), then the number of eDIS requests recorded.
CREATE OR REPLACE PROCEDURE stp_WAEDISRevokeDetails(IN p_sUserId VARCHAR(50), IN p_sGroupId VARCHAR(50),
    IN p_sDepository VARCHAR(4), IN p_sScripXml TEXT)
BEGIN
    SELECT sTransactionRefNo, sEDISTxnNo, sISIN FROM tbl_WAEDISAuthorisedTxn
        WHERE sUserId = p_sUserId AND sGroupId = p_sGroupId AND sDepository = p_sDepository
        AND FIND_IN_SET(sISIN, REPLACE(ExtractValue(p_sScripXml, '//ISIN'), ' ', ',')) > 0;
    SELECT COUNT(*) AS nRecordCount FROM tbl_WAEDISRequest;
END //

DELIMITER ;
