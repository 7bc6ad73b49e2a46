IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = N'Portal')
	DROP DATABASE [Portal];
GO
