-- Stand-in for DNN's own tables on MariaDB: only the tables and columns that the stand-in, the host and the
-- parts' SQL use. Run by the host's install (and the tests) through DataProvider.ExecuteScript.

CREATE TABLE {databaseOwner}{objectQualifier}HostSettings (
    SettingName VARCHAR(50) NOT NULL PRIMARY KEY,
    SettingValue VARCHAR(256) NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Portals (
    PortalID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalName VARCHAR(128) NOT NULL,
    HomeDirectory VARCHAR(100) NOT NULL,
    AdministratorId INT NULL,
    AdministratorRoleId INT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}PortalSettings (
    PortalID INT NOT NULL,
    SettingName VARCHAR(50) NOT NULL,
    SettingValue VARCHAR(2000) NULL,
    PRIMARY KEY (PortalID, SettingName)
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}PortalAlias (
    PortalAliasID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalID INT NOT NULL,
    HTTPAlias VARCHAR(200) NOT NULL UNIQUE
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Users (
    UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Username VARCHAR(100) NOT NULL UNIQUE,
    DisplayName VARCHAR(128) NOT NULL,
    Email VARCHAR(256) NOT NULL,
    IsSuperUser BIT NOT NULL DEFAULT 0,
    AffiliateId INT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}UserPortals (
    UserId INT NOT NULL,
    PortalId INT NOT NULL,
    PRIMARY KEY (UserId, PortalId)
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Roles (
    RoleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalID INT NOT NULL,
    RoleName VARCHAR(50) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}UserRoles (
    UserRoleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    RoleID INT NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Tabs (
    TabID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalID INT NOT NULL,
    TabName VARCHAR(200) NOT NULL,
    Title VARCHAR(200) NULL,
    ParentId INT NOT NULL DEFAULT -1,
    Level INT NOT NULL DEFAULT 0,
    TabOrder INT NOT NULL DEFAULT 0,
    TabPath VARCHAR(255) NOT NULL DEFAULT '',
    IsVisible BIT NOT NULL DEFAULT 1,
    IsDeleted BIT NOT NULL DEFAULT 0,
    DisableLink BIT NOT NULL DEFAULT 0,
    Description VARCHAR(500) NOT NULL DEFAULT '',
    StartDate DATETIME NULL,
    EndDate DATETIME NULL,
    CultureCode VARCHAR(10) NULL,
    KeyWords VARCHAR(500) NULL,
    SiteMapPriority FLOAT NOT NULL DEFAULT 0.5
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}TabPermission (
    TabPermissionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TabID INT NOT NULL,
    RoleID INT NOT NULL,
    PermissionKey VARCHAR(50) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}DesktopModules (
    DesktopModuleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ModuleName VARCHAR(128) NOT NULL UNIQUE,
    FriendlyName VARCHAR(128) NOT NULL,
    FolderName VARCHAR(128) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}ModuleDefinitions (
    ModuleDefID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DesktopModuleID INT NOT NULL,
    FriendlyName VARCHAR(128) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}ModuleControls (
    ModuleControlID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ModuleDefID INT NOT NULL,
    ControlKey VARCHAR(50) NULL,
    ControlSrc VARCHAR(256) NOT NULL,
    ControlTitle VARCHAR(50) NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Modules (
    ModuleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ModuleDefID INT NOT NULL,
    PortalID INT NOT NULL,
    IsDeleted BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}TabModules (
    TabModuleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TabID INT NOT NULL,
    ModuleID INT NOT NULL,
    ModuleTitle VARCHAR(256) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}ModuleSettings (
    ModuleID INT NOT NULL,
    SettingName VARCHAR(50) NOT NULL,
    SettingValue TEXT NULL,
    PRIMARY KEY (ModuleID, SettingName)
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}TabModuleSettings (
    TabModuleID INT NOT NULL,
    SettingName VARCHAR(50) NOT NULL,
    SettingValue TEXT NULL,
    PRIMARY KEY (TabModuleID, SettingName)
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Files (
    FileId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalId INT NOT NULL,
    Folder VARCHAR(246) NOT NULL DEFAULT '',
    FileName VARCHAR(246) NOT NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}Schedule (
    ScheduleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TypeFullName VARCHAR(200) NOT NULL,
    TimeLapse INT NOT NULL DEFAULT 0,
    TimeLapseMeasurement VARCHAR(2) NOT NULL DEFAULT 's',
    RetryTimeLapse INT NOT NULL DEFAULT 0,
    RetryTimeLapseMeasurement VARCHAR(2) NOT NULL DEFAULT 's',
    RetainHistoryNum INT NOT NULL DEFAULT 0,
    AttachToEvent VARCHAR(50) NOT NULL DEFAULT '',
    Enabled BIT NOT NULL DEFAULT 1,
    FriendlyName VARCHAR(200) NOT NULL DEFAULT '',
    Servers VARCHAR(2000) NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}ScheduleHistory (
    ScheduleHistoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ScheduleID INT NOT NULL,
    StartDate DATETIME NOT NULL,
    EndDate DATETIME NULL,
    Succeeded BIT NULL,
    LogNotes TEXT NULL
)
GO

ALTER TABLE {databaseOwner}{objectQualifier}Users
    ADD FirstName VARCHAR(50) NULL,
    ADD LastName VARCHAR(50) NULL,
    ADD Password VARCHAR(128) NULL,
    ADD Approved BIT NOT NULL DEFAULT 1,
    ADD IsDeleted BIT NOT NULL DEFAULT 0,
    ADD PasswordResetToken VARCHAR(36) NULL,
    ADD PasswordResetExpiration DATETIME NULL,
    ADD CreatedOnDate DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
    ADD LastModifiedOnDate DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
    ADD LastLoginDate DATETIME NULL,
    ADD LastPasswordChangeDate DATETIME NULL
GO

CREATE TABLE {databaseOwner}{objectQualifier}ProfilePropertyDefinition (
    PropertyDefinitionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalID INT NOT NULL,
    PropertyCategory VARCHAR(50) NOT NULL,
    PropertyName VARCHAR(50) NOT NULL,
    Required BIT NOT NULL DEFAULT 0,
    ViewOrder INT NOT NULL DEFAULT 0,
    Deleted BIT NOT NULL DEFAULT 0,
    DataType INT NOT NULL DEFAULT 0,
    DefaultValue TEXT NULL,
    Length INT NOT NULL DEFAULT 0,
    Visible BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}UserProfile (
    ProfileID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    PropertyDefinitionID INT NOT NULL,
    PropertyValue VARCHAR(3750) NULL
)
GO

CREATE TABLE {databaseOwner}{objectQualifier}ScheduleItemSettings (
    ScheduleID INT NOT NULL,
    SettingName VARCHAR(50) NOT NULL,
    SettingValue TEXT NULL,
    PRIMARY KEY (ScheduleID, SettingName)
)
GO

-- Users' membership state, profiles and role details (part 005).
ALTER TABLE {databaseOwner}{objectQualifier}Users
    ADD COLUMN IF NOT EXISTS FirstName VARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS LastName VARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS Password VARCHAR(128) NULL,
    ADD COLUMN IF NOT EXISTS PasswordQuestion VARCHAR(256) NULL,
    ADD COLUMN IF NOT EXISTS PasswordAnswer VARCHAR(128) NULL,
    ADD COLUMN IF NOT EXISTS LockedOut BIT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS UpdatePassword BIT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CreatedOnDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS LastLoginDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS LastModifiedOnDate DATETIME NULL
GO

ALTER TABLE {databaseOwner}{objectQualifier}ProfilePropertyDefinition
    ADD COLUMN IF NOT EXISTS DataType INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DefaultValue TEXT NULL,
    ADD COLUMN IF NOT EXISTS Visible BIT NOT NULL DEFAULT 1,
    ADD COLUMN IF NOT EXISTS Deleted BIT NOT NULL DEFAULT 0
GO

ALTER TABLE {databaseOwner}{objectQualifier}UserProfile
    ADD COLUMN IF NOT EXISTS Visibility INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ExtendedVisibility VARCHAR(400) NULL,
    ADD COLUMN IF NOT EXISTS LastUpdatedDate DATETIME NULL
GO

CREATE TABLE {databaseOwner}{objectQualifier}Lists (
    EntryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ListName VARCHAR(50) NOT NULL,
    Value VARCHAR(100) NOT NULL,
    Text VARCHAR(150) NOT NULL,
    ParentID INT NOT NULL DEFAULT 0,
    SortOrder INT NOT NULL DEFAULT 0
)
GO

INSERT INTO {databaseOwner}{objectQualifier}Lists (ListName, Value, Text, SortOrder) VALUES
    ('Frequency', 'N', 'None', 0), ('Frequency', 'O', 'One time fee', 1), ('Frequency', 'D', 'Day(s)', 2),
    ('Frequency', 'W', 'Week(s)', 3), ('Frequency', 'M', 'Month(s)', 4), ('Frequency', 'Y', 'Year(s)', 5)
GO

CREATE TABLE IF NOT EXISTS {databaseOwner}{objectQualifier}RoleGroups (
    RoleGroupID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PortalID INT NOT NULL,
    RoleGroupName VARCHAR(50) NOT NULL,
    Description VARCHAR(1000) NULL
)
GO

ALTER TABLE {databaseOwner}{objectQualifier}Roles
    ADD COLUMN IF NOT EXISTS Description VARCHAR(1000) NULL,
    ADD COLUMN IF NOT EXISTS RoleGroupID INT NULL,
    ADD COLUMN IF NOT EXISTS IsPublic BIT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS AutoAssignment BIT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ServiceFee DECIMAL(10, 2) NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS BillingFrequency CHAR(1) NOT NULL DEFAULT 'N',
    ADD COLUMN IF NOT EXISTS BillingPeriod INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TrialFee DECIMAL(10, 2) NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TrialPeriod INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TrialFrequency CHAR(1) NOT NULL DEFAULT 'N',
    ADD COLUMN IF NOT EXISTS IconFile VARCHAR(100) NULL,
    ADD COLUMN IF NOT EXISTS RSVPCode VARCHAR(50) NULL,
    ADD COLUMN IF NOT EXISTS SecurityMode INT NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS Status INT NOT NULL DEFAULT 1
GO

ALTER TABLE {databaseOwner}{objectQualifier}UserRoles
    ADD COLUMN IF NOT EXISTS ExpiryDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS EffectiveDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS IsTrialUsed BIT NOT NULL DEFAULT 0
GO

-- DNN's data types of profile properties.
INSERT INTO {databaseOwner}{objectQualifier}Lists (ListName, Value, Text) VALUES
    ('DataType', 'Text', 'DotNetNuke.UI.WebControls.TextEditControl, DotNetNuke'),
    ('DataType', 'Country', 'DotNetNuke.UI.WebControls.DNNCountryEditControl, DotNetNuke'),
    ('DataType', 'Region', 'DotNetNuke.UI.WebControls.DNNRegionEditControl, DotNetNuke'),
    ('DataType', 'Image', 'DotNetNuke.UI.WebControls.DNNImageEditControl, DotNetNuke'),
    ('DataType', 'TimeZoneInfo', 'DotNetNuke.UI.WebControls.DnnTimeZoneEditControl, DotNetNuke')
GO

-- The portals' names per language (DNN keeps them apart from Portals; here the one language's are the portals' own).
CREATE VIEW {databaseOwner}{objectQualifier}PortalLocalization AS
    SELECT p.PortalID, 'en-US' AS CultureCode, p.PortalName FROM {databaseOwner}{objectQualifier}Portals p
GO

-- Users' membership state (DNN keeps it in its membership tables), the state and dates of a user's role, a role's
-- group and description, the primary alias and profile properties' columns, as part 002 reads them.
ALTER TABLE {databaseOwner}{objectQualifier}Users
    ADD COLUMN IF NOT EXISTS LastLockoutDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS LastActivityDate DATETIME NULL
GO

ALTER TABLE {databaseOwner}{objectQualifier}UserRoles
    ADD COLUMN IF NOT EXISTS Status INT NOT NULL DEFAULT 1,
    ADD COLUMN IF NOT EXISTS EffectiveDate DATETIME NULL,
    ADD COLUMN IF NOT EXISTS ExpiryDate DATETIME NULL
GO

ALTER TABLE {databaseOwner}{objectQualifier}Roles
    ADD COLUMN IF NOT EXISTS RoleGroupID INT NULL,
    ADD COLUMN IF NOT EXISTS Description VARCHAR(1000) NULL
GO

ALTER TABLE {databaseOwner}{objectQualifier}PortalAlias
    ADD COLUMN IF NOT EXISTS IsPrimary BIT NOT NULL DEFAULT 1
GO

ALTER TABLE {databaseOwner}{objectQualifier}ProfilePropertyDefinition
    ADD COLUMN IF NOT EXISTS ModuleDefId INT NOT NULL DEFAULT -1,
    ADD COLUMN IF NOT EXISTS ValidationExpression VARCHAR(2000) NULL,
    ADD COLUMN IF NOT EXISTS DefaultVisibility INT NOT NULL DEFAULT 0
GO
