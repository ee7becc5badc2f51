-- ObvilixCoreReporting: the tables RDBStoredProcedures.dll reads and writes. Loadins add their
-- own reporting tables.
CREATE DATABASE [ObvilixCoreReporting]
GO
USE [ObvilixCoreReporting]
GO
CREATE TABLE [dbo].[tbl_Products] (
    [ProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductGuid] nvarchar(38) NOT NULL UNIQUE,
    [ProductCode] nvarchar(50) NULL,
    [ProductName] nvarchar(256) NULL,
    [LoadinVersion] nvarchar(50) NULL,
    [SchemaVersion] nvarchar(50) NULL,
    [SchemaDeploymentDate] datetime NULL)
GO
CREATE TABLE [dbo].[tbl_CoreServers] (
    [ServerId] uniqueidentifier NOT NULL PRIMARY KEY,
    [ServerName] nvarchar(256) NULL)
GO
CREATE TABLE [dbo].[tbl_Workstations] (
    [WorkstationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationGuid] uniqueidentifier NOT NULL UNIQUE,
    [WorkstationName] nvarchar(256) NULL,
    [ServerId] uniqueidentifier NULL,
    [OsInfo] nvarchar(256) NULL,
    [OsName] nvarchar(256) NULL,
    [DomainDns] nvarchar(256) NULL)
GO
CREATE TABLE [dbo].[tbl_MacAddresses] (
    [MacAddressId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationId] int NOT NULL,
    [MacAddress] nvarchar(50) NULL)
GO
CREATE TABLE [dbo].[tbl_IpAdapters] (
    [MacAddressId] int NOT NULL,
    [IpAddress] nvarchar(50) NULL,
    [SubnetMask] nvarchar(50) NULL)
GO
CREATE TABLE [dbo].[tbl_fcc_AlertDefinitions] (
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [OwnerTypeId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [UserName] nvarchar(256) NULL,
    [AlertSeverityId] int NULL,
    [AlertDefinitionShortName] nvarchar(256) NULL,
    [AlertDefinitionDescription] nvarchar(max) NULL,
    PRIMARY KEY ([ProductId], [ProductAlertId]))
GO
CREATE TABLE [dbo].[tbl_fcc_AlertDefinitionsHistory] (
    [AlertDefinitionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [DateModified] datetime NULL,
    [OwnerTypeId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [UserName] nvarchar(256) NULL,
    [AlertSeverityId] int NULL,
    [AlertDefinitionShortName] nvarchar(256) NULL,
    [AlertDefinitionDescription] nvarchar(max) NULL)
GO
CREATE TABLE [dbo].[tbl_fcc_AlertDefinitionsActionsDestination] (
    [ActionDestinationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionDestinationDescription] nvarchar(max) NULL)
GO
CREATE TABLE [dbo].[tbl_fcc_AlertDefinitionsActions] (
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [AlertActionTypeId] int NOT NULL,
    [ActionDestinationId] int NULL)
GO
CREATE TABLE [dbo].[tbl_fcc_Alerts] (
    [AlertId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AlertDefinitionId] int NOT NULL,
    [AlertStatusId] int NOT NULL,
    [LogTime] datetime NOT NULL,
    [AlertDescription] nvarchar(max) NULL)
GO
CREATE TABLE [dbo].[tbl_fcc_AlertMachines] (
    [AlertId] bigint NOT NULL,
    [WorkstationId] int NOT NULL)
GO
