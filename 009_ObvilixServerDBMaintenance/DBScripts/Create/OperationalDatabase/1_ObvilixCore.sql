-- ObvilixCore: the tables the data access code and StoredProcedures.dll read and write.
-- The database itself is created by DatabaseManager before this script runs. Product status
-- tables (tbl<product guid>_Status) are created at run time by CreateProductTable.
USE [ObvilixCore]
GO
CREATE TABLE [dbo].[tbl_DBVersion] (
    [ObvilixCoreDBVersion] nvarchar(16) NULL)
GO
CREATE TABLE [dbo].[tbl_Products] (
    [ProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductGuid] nvarchar(38) NOT NULL UNIQUE)
GO
CREATE TABLE [dbo].[tbl_Owners] (
    [ProductId] nvarchar(38) NOT NULL PRIMARY KEY,
    [ProductVersion] nvarchar(50) NULL,
    [ProductTableName] nvarchar(255) NOT NULL)
GO
CREATE TABLE [dbo].[tbl_Map] (
    [ProductId] nvarchar(38) NOT NULL,
    [LogEventsColumnName] nvarchar(128) NOT NULL,
    [ProductAlias] nvarchar(128) NOT NULL)
GO
CREATE TABLE [dbo].[tbl_LogEvents] (
    [LogEventId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MachineId] uniqueidentifier NOT NULL,
    [ActionEventId] int NOT NULL,
    [ProductNumberId] int NOT NULL,
    [LogTime] datetime NOT NULL,
    [ProductSequenceNumber] int NULL,
    [ServerLogTime] datetime NULL,
    [TmpStmp] rowversion NOT NULL)
GO
CREATE UNIQUE INDEX [IX_tbl_LogEvents_Event] ON [dbo].[tbl_LogEvents] ([MachineId], [ProductNumberId], [ActionEventId], [LogTime], [ProductSequenceNumber])
GO
CREATE TABLE [dbo].[tbl_LogExtraData] (
    [LogEventId] bigint NOT NULL PRIMARY KEY,
    [XMLData] xml NULL)
GO
CREATE TABLE [dbo].[tbl_EventsToBeDeleted] (
    [LogEventId] bigint NOT NULL PRIMARY KEY,
    [TransferDate] datetime NULL)
GO
CREATE TABLE [dbo].[tbl_LKSWatchStatusItems] (
    [StatusItemId] nvarchar(128) NOT NULL,
    [ServerId] nvarchar(38) NOT NULL,
    [StatusChangeTime] datetime NULL,
    [TmpStmp] rowversion NOT NULL)
GO
CREATE TABLE [dbo].[tbl_LKSWatchEventItems] (
    [StatusItemId] nvarchar(128) NOT NULL,
    [ServerId] nvarchar(38) NOT NULL,
    [LogEventsChangeTime] datetime NULL,
    [TmpStmp] rowversion NOT NULL)
GO
CREATE TABLE [dbo].[tbl_WksTransitionLog] (
    [TmpStmp] timestamp NOT NULL PRIMARY KEY,
    [ActivityType] nvarchar(1) NOT NULL,
    [OldId] nvarchar(38) NULL,
    [NewId] nvarchar(128) NOT NULL,
    [LogTime] datetime NOT NULL)
GO
CREATE INDEX [IX_tbl_WksTransitionLog_NewId] ON [dbo].[tbl_WksTransitionLog] ([NewId])
GO
CREATE TABLE [dbo].[tbl_Filters] (
    [FilterId] int IDENTITY(1,1) NOT NULL PRIMARY KEY)
GO
CREATE TABLE [dbo].[tbl_FilterClauses] (
    [FilterClauseId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FilterId] int NOT NULL,
    [ClauseId] int NOT NULL,
    [ActionEventId] int NOT NULL,
    [ProductNumberId] int NULL)
GO
CREATE TABLE [dbo].[tbl_FilterClauseWorkstations] (
    [FilterClauseId] int NOT NULL,
    [MachineId] uniqueidentifier NOT NULL)
GO
CREATE TABLE [dbo].[tbl_MatchedEvents] (
    [FilterId] int NOT NULL,
    [LogEventId] bigint NOT NULL,
    [MatchedDateTime] datetime NULL)
GO
CREATE TABLE [dbo].[tbl_AlertDefinitions] (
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
CREATE TABLE [dbo].[tbl_AlertDefinitionsHistory] (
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
CREATE TABLE [dbo].[tbl_AlertDefinitionsActionsDestination] (
    [ActionDestinationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionDestinationDescription] nvarchar(max) NULL)
GO
CREATE TABLE [dbo].[tbl_AlertDefinitionsActions] (
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [AlertActionTypeId] int NOT NULL,
    [ActionDestinationId] int NULL)
GO
CREATE TABLE [dbo].[tbl_Alerts] (
    [AlertId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AlertDefinitionId] int NOT NULL,
    [AlertStatusId] int NOT NULL,
    [LogTime] datetime NOT NULL,
    [AlertDescription] nvarchar(max) NULL)
GO
CREATE TABLE [dbo].[tbl_AlertMachines] (
    [AlertId] bigint NOT NULL,
    [MachineId] uniqueidentifier NOT NULL)
GO
CREATE TABLE [dbo].[tbl_TaskActionInfo] (
    [TaskActionInfoId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionId] nvarchar(256) NULL,
    [ProductId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [RetryTime] int NULL,
    [TimeLimit] int NULL,
    [RecommendedParallelWorkstations] int NULL,
    [Attributes] int NULL,
    [EditableAttributes] int NULL,
    [VisibleAttributes] int NULL)
GO
CREATE TABLE [dbo].[tbl_Tasks] (
    [TaskId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskGuid] uniqueidentifier NOT NULL UNIQUE,
    [TaskActionInfoId] int NULL,
    [CreatedTime] datetime NULL,
    [Name] nvarchar(256) NULL,
    [IsScheduled] bit NULL,
    [Owner] nvarchar(256) NULL,
    [DisplayOptions] int NULL,
    [GroupName] nvarchar(256) NULL,
    [ActionData] xml NULL,
    [BehaviourRetryTime] int NULL,
    [BehaviourTimeLimit] int NULL,
    [BehaviourParallelWorkstations] int NULL,
    [BehaviourAttributes] int NULL,
    [ProcessingAttributes] int NULL,
    [Tense] int NULL)
GO
CREATE TABLE [dbo].[tbl_Workstations] (
    [WorkstationId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MachineId] uniqueidentifier NOT NULL,
    [Name] nvarchar(256) NULL)
GO
CREATE TABLE [dbo].[tbl_TaskScheduledWorkstations] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL)
GO
CREATE TABLE [dbo].[tbl_TaskQueue] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL)
GO
CREATE TABLE [dbo].[tbl_TaskActionLog] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL,
    [ActionTime] datetime NULL,
    [ActionType] int NULL,
    [ResultCode] int NULL,
    [ActionData] xml NULL)
GO
CREATE TABLE [dbo].[tbl_TaskActionResult] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL,
    [StartTime] datetime NULL,
    [FinishTime] datetime NULL,
    [ActionType] int NULL,
    [ResultCode] int NULL,
    [ActionData] xml NULL)
GO
