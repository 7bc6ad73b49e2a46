CREATE DATABASE [~~##PRTLStarterKitDB##~~]
GO
USE [~~##PRTLStarterKitDB##~~]
GO
CREATE TABLE [Portal_Announcements] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[CreatedByUser] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[Title] nvarchar(150) NULL,
	[MoreLink] nvarchar(150) NULL,
	[MobileMoreLink] nvarchar(150) NULL,
	[ExpireDate] datetime NULL,
	[Description] nvarchar(2000) NULL
);
CREATE TABLE [Portal_Contacts] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[CreatedByUser] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[Name] nvarchar(50) NULL,
	[Role] nvarchar(100) NULL,
	[Email] nvarchar(100) NULL,
	[Contact1] nvarchar(250) NULL,
	[Contact2] nvarchar(250) NULL
);
CREATE TABLE [Portal_Discussion] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[Title] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[Body] nvarchar(3000) NULL,
	[DisplayOrder] nvarchar(750) NULL,
	[CreatedByUser] nvarchar(100) NULL
);
CREATE TABLE [Portal_Documents] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[CreatedByUser] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[FileNameUrl] nvarchar(250) NULL,
	[FileFriendlyName] nvarchar(150) NULL,
	[Category] nvarchar(50) NULL,
	[Content] image NULL,
	[ContentType] nvarchar(50) NULL,
	[ContentSize] int NULL
);
CREATE TABLE [Portal_Events] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[CreatedByUser] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[Title] nvarchar(150) NULL,
	[WhereWhen] nvarchar(150) NULL,
	[Description] nvarchar(2000) NULL,
	[ExpireDate] datetime NULL
);
CREATE TABLE [Portal_HtmlText] (
	[ModuleID] int NOT NULL PRIMARY KEY,
	[DesktopHtml] ntext NULL,
	[MobileSummary] ntext NULL,
	[MobileDetails] ntext NULL
);
CREATE TABLE [Portal_Links] (
	[ItemID] int NOT NULL PRIMARY KEY,
	[ModuleID] int NOT NULL,
	[CreatedByUser] nvarchar(100) NULL,
	[CreatedDate] datetime NULL,
	[Title] nvarchar(100) NULL,
	[Url] nvarchar(250) NULL,
	[MobileUrl] nvarchar(250) NULL,
	[ViewOrder] int NULL,
	[Description] nvarchar(2000) NULL
);
CREATE TABLE [Portal_Roles] (
	[RoleID] int NOT NULL PRIMARY KEY,
	[PortalID] int NOT NULL,
	[RoleName] nvarchar(50) NULL
);
CREATE TABLE [Portal_Users] (
	[UserID] int NOT NULL PRIMARY KEY,
	[Name] nvarchar(50) NULL,
	[Password] nvarchar(20) NULL,
	[Email] nvarchar(100) NULL
);
CREATE TABLE [Portal_UserRoles] (
	[UserID] int NOT NULL REFERENCES [Portal_Users] ([UserID]) ON DELETE CASCADE,
	[RoleID] int NOT NULL REFERENCES [Portal_Roles] ([RoleID]) ON DELETE CASCADE
);
GO
CREATE LOGIN [~~##PRTLStarterKitUser##~~] WITH PASSWORD = '~~##PRTLUserPWD##~~'
GO
CREATE USER [~~##PRTLStarterKitUser##~~] FOR LOGIN [~~##PRTLStarterKitUser##~~]
GO
EXEC sp_addrolemember 'db_owner', '~~##PRTLStarterKitUser##~~'
GO
