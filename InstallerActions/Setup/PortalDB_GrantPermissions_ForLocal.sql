USE [Portal];
GO
EXEC sp_grantlogin N'ID_TOKEN';
GO
EXEC sp_grantdbaccess N'ID_TOKEN';
GO
EXEC sp_addrolemember N'db_owner', N'ID_TOKEN';
GO
