-- Communication profiles read by JalvaLor.Lib.Configuration.CommunicationConfig: one row per
-- setting of a profile, in the security database. Plain T-SQL (batches end at GO lines).
-- ConfigType: FTP, HTTP, SMTP, SMS, ONLINE, BALLOONTIP, MESSAGEBOX, DIRECTCOPY; only active
-- rows (IsActive = 1) are read, and the newest DateModified is the default profile of a type.
-- Names read per type: FTP Server, Port, UserName, Password, DestinationDir, UsePassive,
-- UseBinary, SecureMode; SMTP Server, Port, UserName, Password, FromAddress, IsHtml, SecureMode;
-- SMS Provider Uri, Proxy Uri, Recipient Tag, Message Tag, and any other name is sent to the
-- gateway as a query parameter.
USE ShoperSecurity
GO
CREATE TABLE CommunicationConfig (
    ConfigName   NVARCHAR(100)  NOT NULL,
    ConfigType   VARCHAR(20)    NOT NULL,
    Name         NVARCHAR(100)  NOT NULL,
    Value        NVARCHAR(1000) NULL,
    IsActive     BIT            NOT NULL CONSTRAINT DF_CommunicationConfig_IsActive DEFAULT (1),
    DateModified DATETIME       NOT NULL CONSTRAINT DF_CommunicationConfig_DateModified DEFAULT (GETDATE()),
    CONSTRAINT PK_CommunicationConfig PRIMARY KEY (ConfigName, ConfigType, Name)
);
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
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Server', '127.0.0.1', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Port', '2525', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'UserName', 'store', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'Password', 'mail!pass', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'FromAddress', 'store01@shop.example', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'IsHtml', 'true', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('StoreMail', 'SMTP', 'SecureMode', 'false', 1, '2024-03-02 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Provider Uri', '127.0.0.1:8080/sms', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Proxy Uri', '', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Recipient Tag', 'to', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'Message Tag', 'text', 1, '2024-03-03 09:00:00');
INSERT INTO CommunicationConfig (ConfigName, ConfigType, Name, Value, IsActive, DateModified) VALUES ('Gateway', 'SMS', 'user', 'shoper', 1, '2024-03-03 09:00:00');
GO
