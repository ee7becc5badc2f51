-- 4.50 keeps its version in tbl_DBVersion; the upgrade writes the version row after this script.
USE [ObvilixCore]
GO
IF OBJECT_ID(N'[dbo].[tbl_DBVersion]', N'U') IS NULL
    CREATE TABLE [dbo].[tbl_DBVersion] ([ObvilixCoreDBVersion] nvarchar(16) NULL)
GO
