-- Seed data for the SQL Server stand-in (stubs/SqlServer). Plain T-SQL: batches end at GO
-- lines, statements at ';'. The stand-in runs it only into an empty data folder.
-- Login: sa / Stand1n!Pass (built in; add more with CREATE LOGIN x WITH PASSWORD = '...').

CREATE DATABASE ShoperSecurity
GO
USE ShoperSecurity
GO
-- Companies: Nm is shown by the DataTransfer form, DbName names the company database.
CREATE TABLE vaCompany (
    CompCode      VARCHAR(10)   NOT NULL CONSTRAINT PK_vaCompany PRIMARY KEY,
    Nm            NVARCHAR(100) NOT NULL,
    DbName        NVARCHAR(128) NOT NULL,
    CompanyActive CHAR(1)       NOT NULL CONSTRAINT DF_vaCompany_CompanyActive DEFAULT ('Y'),
    CreatedOn     DATETIME      NULL CONSTRAINT DF_vaCompany_CreatedOn DEFAULT (GETDATE())
);
INSERT INTO vaCompany (CompCode, Nm, DbName, CompanyActive) VALUES ('01', N'Alpha Retail', 'Comp01', 'Y');
INSERT INTO vaCompany (CompCode, Nm, DbName, CompanyActive) VALUES ('02', N'Beta Stores', 'Comp02', 'Y');

-- Communication profiles (CommunicationConfig.cs): one row per setting of a profile.
-- ConfigType: FTP, HTTP, SMTP, SMS, ONLINE, BALLOONTIP, MESSAGEBOX, DIRECTCOPY.
CREATE TABLE CommunicationConfig (
    ConfigName   NVARCHAR(100)  NOT NULL,
    ConfigType   VARCHAR(20)    NOT NULL,
    Name         NVARCHAR(100)  NOT NULL,
    Value        NVARCHAR(1000) NULL,
    IsActive     BIT            NOT NULL CONSTRAINT DF_CommunicationConfig_IsActive DEFAULT (1),
    DateModified DATETIME       NOT NULL CONSTRAINT DF_CommunicationConfig_DateModified DEFAULT (GETDATE()),
    CONSTRAINT PK_CommunicationConfig PRIMARY KEY (ConfigName, ConfigType, Name)
);
-- Only active rows (IsActive = 1) are read; the newest DateModified is a type's default profile.
-- Names read per type: FTP Server, Port, UserName, Password, DestinationDir, UsePassive,
-- UseBinary, SecureMode; SMTP Server, Port, UserName, Password, FromAddress, IsHtml, SecureMode;
-- SMS Provider Uri, Proxy Uri, Recipient Tag, Message Tag, and any other name is sent to the
-- gateway as a query parameter.
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'Server', '127.0.0.1', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'Port', '2121', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'UserName', 'shoper', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'Password', 'ftp!pass', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'DestinationDir', 'upload/pos01', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'UsePassive', 'false', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'UseBinary', 'true', 1, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'FTP', 'SecureMode', 'false', 1, '2024-03-01 09:00:00');
-- An old, switched-off FTP profile: not listed and not found by name.
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('OldBackup', 'FTP', 'Server', '127.0.0.2', 0, '2024-04-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('OldBackup', 'FTP', 'Port', '21', 0, '2024-04-01 09:00:00');
-- A switched-off SMTP profile under the name of the active FTP one: only FTP rows belong to it.
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('HeadOffice', 'SMTP', 'Server', '127.0.0.3', 0, '2024-03-01 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Server', '127.0.0.1', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Port', '2525', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'UserName', 'store', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Password', 'mail!pass', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'FromAddress', 'store01@shop.example', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'IsHtml', 'true', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'SecureMode', 'false', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Provider Uri', '127.0.0.1:8090/sms', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Proxy Uri', '', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Recipient Tag', 'to', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Message Tag', 'text', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'user', 'shoper', 1, '2024-03-03 09:00:00');

-- Integration server (SIS) parameters read by SISManager; numeric codes hold numbers.
CREATE TABLE SISSysParam (
    Code  VARCHAR(50)  NOT NULL CONSTRAINT PK_SISSysParam PRIMARY KEY,
    Value NVARCHAR(500) NULL
);
INSERT INTO SISSysParam (Code, Value) VALUES ('SISName', '127.0.0.1');
INSERT INTO SISSysParam (Code, Value) VALUES ('SISPort', '9526');
INSERT INTO SISSysParam (Code, Value) VALUES ('SISSrvcName', 'ShoperSIS');
INSERT INTO SISSysParam (Code, Value) VALUES ('JCThrdSlpTime', '5');
INSERT INTO SISSysParam (Code, Value) VALUES ('JCThrdSlpNetNtAv', '30');
INSERT INTO SISSysParam (Code, Value) VALUES ('MaxThrds', '5');
INSERT INTO SISSysParam (Code, Value) VALUES ('MinThrds', '1');
INSERT INTO SISSysParam (Code, Value) VALUES ('LogFilePath', '/tmp/shoper-sis/log');
INSERT INTO SISSysParam (Code, Value) VALUES ('TruncLogSize', '1048576');
INSERT INTO SISSysParam (Code, Value) VALUES ('ThrdIdleTime', '60');
INSERT INTO SISSysParam (Code, Value) VALUES ('DBCmdTimeOut', '30');
INSERT INTO SISSysParam (Code, Value) VALUES ('PersistPath', '/tmp/shoper-sis/persist');
INSERT INTO SISSysParam (Code, Value) VALUES ('TempPath', '/tmp/shoper-sis/temp');
INSERT INTO SISSysParam (Code, Value) VALUES ('PingInterval', '60');
INSERT INTO SISSysParam (Code, Value) VALUES ('CheckInterval', '300');
INSERT INTO SISSysParam (Code, Value) VALUES ('EnableCheckInterval', 'False');
INSERT INTO SISSysParam (Code, Value) VALUES ('ArchiveInterval', '7');
INSERT INTO SISSysParam (Code, Value) VALUES ('PatchCheckTime', '02:00');
INSERT INTO SISSysParam (Code, Value) VALUES ('ScriptVersion', '9.4');
INSERT INTO SISSysParam (Code, Value) VALUES ('VPNLink', '');
INSERT INTO SISSysParam (Code, Value) VALUES ('VPNClient', '');

-- Jobs sent to SIS; Status is a JobStatus name (NEW, INPROCESS, WAIT, COMPLETED, FAILED, DELETED).
CREATE TABLE SISJobList (
    JobId       VARCHAR(50)   NOT NULL CONSTRAINT PK_SISJobList PRIMARY KEY,
    JobName     NVARCHAR(100) NULL,
    Status      VARCHAR(20)   NOT NULL CONSTRAINT DF_SISJobList_Status DEFAULT ('NEW'),
    CreatedOn   DATETIME      NOT NULL CONSTRAINT DF_SISJobList_CreatedOn DEFAULT (GETDATE()),
    CompletedOn DATETIME      NULL
);
INSERT INTO SISJobList (JobId, JobName, Status, CreatedOn, CompletedOn) VALUES ('JOB-0001', 'Upload sales', 'COMPLETED', '2024-01-01 10:00:00', '2024-01-01 10:05:00');
INSERT INTO SISJobList (JobId, JobName, Status, CreatedOn) VALUES ('JOB-0002', 'Download prices', 'FAILED', '2024-01-02 10:00:00');
GO

-- Two company databases with the same layout and different rows.
CREATE DATABASE Comp01
GO
USE Comp01
GO
CREATE TABLE SysParam (
    Id        VARCHAR(20)  NOT NULL CONSTRAINT PK_SysParam PRIMARY KEY,
    ParamCode VARCHAR(50)  NULL,
    Txt       NVARCHAR(500) NULL
);
INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000001', 'CompanyCode', '01');
INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000458', 'WebServiceLink', 'http://127.0.0.1:8080/Service.asmx');

CREATE TABLE ItemGroup (
    GroupCode VARCHAR(10)  NOT NULL CONSTRAINT PK_ItemGroup PRIMARY KEY,
    GroupName NVARCHAR(50) NOT NULL
);
CREATE TABLE Item (
    ItemCode  VARCHAR(20)   NOT NULL CONSTRAINT PK_Item PRIMARY KEY,
    Descr     NVARCHAR(100) NOT NULL,
    GroupCode VARCHAR(10)   NOT NULL CONSTRAINT FK_Item_ItemGroup FOREIGN KEY REFERENCES ItemGroup (GroupCode),
    Price     DECIMAL(10,2) NOT NULL CONSTRAINT DF_Item_Price DEFAULT (0),
    Active    CHAR(1)       NOT NULL CONSTRAINT DF_Item_Active DEFAULT ('Y')
);
CREATE TABLE SalesBill (
    BillId   INT IDENTITY(1,1) NOT NULL,
    BillNo   VARCHAR(20)   NOT NULL,
    BillDate DATETIME      NOT NULL,
    ItemCode VARCHAR(20)   NOT NULL,
    Qty      INT           NOT NULL,
    Amount   DECIMAL(12,2) NOT NULL,
    CONSTRAINT PK_SalesBill PRIMARY KEY CLUSTERED (BillId ASC),
    CONSTRAINT FK_SalesBill_Item FOREIGN KEY (ItemCode) REFERENCES Item (ItemCode),
    CONSTRAINT CK_SalesBill_Qty CHECK (Qty > 0)
);
CREATE TABLE StockLog (
    LogId    INT IDENTITY(100,10) NOT NULL CONSTRAINT PK_StockLog PRIMARY KEY,
    ItemCode VARCHAR(20) NOT NULL,
    Note     NVARCHAR(MAX) NULL
);
CREATE TABLE TmpStock (ItemCode VARCHAR(20) NULL, Qty INT NULL);
CREATE TABLE bakItem (ItemCode VARCHAR(20) NULL, Descr NVARCHAR(100) NULL);
CREATE TABLE tmppricemaster (ItemCode VARCHAR(20) NOT NULL, Price DECIMAL(10,2) NULL);
CREATE TABLE xtmpImport (Line NVARCHAR(200) NULL);
CREATE TABLE tempCalc (Val INT NULL);

INSERT INTO ItemGroup (GroupCode, GroupName) VALUES ('G1', N'Grocery');
INSERT INTO ItemGroup (GroupCode, GroupName) VALUES ('G2', N'Dairy');
INSERT INTO Item (ItemCode, Descr, GroupCode, Price) VALUES ('I001', N'Rice 1kg', 'G1', 55.50);
INSERT INTO Item (ItemCode, Descr, GroupCode, Price) VALUES ('I002', N'Sugar 1kg', 'G1', 42.00);
INSERT INTO Item (ItemCode, Descr, GroupCode, Price, Active) VALUES ('I003', N'Milk 500ml', 'G2', 24.00, 'N');
INSERT INTO SalesBill (BillNo, BillDate, ItemCode, Qty, Amount) VALUES ('B-0001', '2024-01-05 11:00:00', 'I001', 2, 111.00);
INSERT INTO SalesBill (BillNo, BillDate, ItemCode, Qty, Amount) VALUES ('B-0002', '2024-01-05 12:30:00', 'I002', 1, 42.00);
INSERT INTO SalesBill (BillNo, BillDate, ItemCode, Qty, Amount) VALUES ('B-0003', '2024-01-06 09:15:00', 'I003', 3, 72.00);
INSERT INTO StockLog (ItemCode, Note) VALUES ('I001', N'Opening stock');
INSERT INTO StockLog (ItemCode, Note) VALUES ('I002', N'Opening stock');
INSERT INTO TmpStock (ItemCode, Qty) VALUES ('I001', 10);
INSERT INTO bakItem (ItemCode, Descr) VALUES ('I001', N'Rice 1kg (old)');
INSERT INTO tmppricemaster (ItemCode, Price) VALUES ('I001', 56.00);
GO
CREATE VIEW vwItemPrice
AS
SELECT i.ItemCode, i.Descr, g.GroupName, i.Price
FROM Item i
JOIN ItemGroup g ON g.GroupCode = i.GroupCode
WHERE i.Active = 'Y'
GO
-- Procedures to try SQLConnection.ExecuteStoredProc with and without parameters.
CREATE PROCEDURE AddStock @ItemCode VARCHAR(20), @Qty INT
AS
BEGIN
    INSERT INTO TmpStock (ItemCode, Qty) VALUES (@ItemCode, @Qty);
END
GO
CREATE PROCEDURE ClearStock
AS
DELETE FROM TmpStock
GO

CREATE DATABASE Comp02
GO
USE Comp02
GO
CREATE TABLE SysParam (
    Id        VARCHAR(20)  NOT NULL CONSTRAINT PK_SysParam PRIMARY KEY,
    ParamCode VARCHAR(50)  NULL,
    Txt       NVARCHAR(500) NULL
);
INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000001', 'CompanyCode', '02');
INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000458', 'WebServiceLink', 'http://127.0.0.1:8080/Service.asmx');

CREATE TABLE ItemGroup (
    GroupCode VARCHAR(10)  NOT NULL CONSTRAINT PK_ItemGroup PRIMARY KEY,
    GroupName NVARCHAR(50) NOT NULL
);
CREATE TABLE Item (
    ItemCode  VARCHAR(20)   NOT NULL CONSTRAINT PK_Item PRIMARY KEY,
    Descr     NVARCHAR(100) NOT NULL,
    GroupCode VARCHAR(10)   NOT NULL CONSTRAINT FK_Item_ItemGroup FOREIGN KEY REFERENCES ItemGroup (GroupCode),
    Price     DECIMAL(10,2) NOT NULL CONSTRAINT DF_Item_Price DEFAULT (0),
    Active    CHAR(1)       NOT NULL CONSTRAINT DF_Item_Active DEFAULT ('Y')
);
CREATE TABLE SalesBill (
    BillId   INT IDENTITY(1,1) NOT NULL,
    BillNo   VARCHAR(20)   NOT NULL,
    BillDate DATETIME      NOT NULL,
    ItemCode VARCHAR(20)   NOT NULL,
    Qty      INT           NOT NULL,
    Amount   DECIMAL(12,2) NOT NULL,
    CONSTRAINT PK_SalesBill PRIMARY KEY CLUSTERED (BillId ASC),
    CONSTRAINT FK_SalesBill_Item FOREIGN KEY (ItemCode) REFERENCES Item (ItemCode),
    CONSTRAINT CK_SalesBill_Qty CHECK (Qty > 0)
);
CREATE TABLE TmpStock (ItemCode VARCHAR(20) NULL, Qty INT NULL);
CREATE TABLE bakItem (ItemCode VARCHAR(20) NULL, Descr NVARCHAR(100) NULL);
CREATE TABLE tmppricemaster (ItemCode VARCHAR(20) NOT NULL, Price DECIMAL(10,2) NULL);

INSERT INTO ItemGroup (GroupCode, GroupName) VALUES ('G1', N'Stationery');
INSERT INTO Item (ItemCode, Descr, GroupCode, Price) VALUES ('S001', N'Notebook', 'G1', 30.00);
INSERT INTO Item (ItemCode, Descr, GroupCode, Price) VALUES ('S002', N'Pen', 'G1', 10.00);
INSERT INTO SalesBill (BillNo, BillDate, ItemCode, Qty, Amount) VALUES ('B-1001', '2024-02-01 10:00:00', 'S001', 5, 150.00);
INSERT INTO SalesBill (BillNo, BillDate, ItemCode, Qty, Amount) VALUES ('B-1002', '2024-02-01 10:10:00', 'S002', 4, 40.00);
GO
CREATE VIEW vwItemPrice
AS
SELECT i.ItemCode, i.Descr, g.GroupName, i.Price
FROM Item i
JOIN ItemGroup g ON g.GroupCode = i.GroupCode
WHERE i.Active = 'Y'
GO
