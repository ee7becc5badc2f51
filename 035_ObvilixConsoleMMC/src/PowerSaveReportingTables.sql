-- Power Save tables in ObvilixCoreReporting, run by ReportingDatabaseHandler.InitializePowerSaveTables.
-- Workstations are those of tbl_Workstations; durations are stored in ticks.
CREATE TABLE [dbo].[tbl_ps_Policies] (
    [PolicyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PolicyName] nvarchar(256) NOT NULL UNIQUE,
    [PolicySettings] nvarchar(max) NOT NULL)
GO
CREATE TABLE [dbo].[tbl_ps_PowerCosts] (
    [PowerCostId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Cost] real NOT NULL)
GO
CREATE TABLE [dbo].[tbl_ps_ConsumptionProfiles] (
    [ProfileId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ECPId] int NOT NULL UNIQUE,
    [ProfileName] nvarchar(256) NOT NULL,
    [MonitorOnPowerW] real NOT NULL,
    [MonitorStandbyPowerW] real NOT NULL,
    [ComputerOnPowerW] real NOT NULL,
    [ComputerStandbyPowerW] real NOT NULL)
GO
CREATE TABLE [dbo].[tbl_ps_Workstations] (
    [WorkstationId] int NOT NULL PRIMARY KEY,
    [PolicyId] int NOT NULL,
    [ProfileId] int NOT NULL,
    [LastEventId] int NULL,
    [LastEventTime] datetime NULL,
    [FirstEventTime] datetime NULL,
    [LastNativePowerAction] smallint NULL,
    [LastExtraData] nvarchar(max) NULL,
    [PowerCostId] int NULL,
    [MigrationDone] bit NOT NULL DEFAULT 0,
    [LastSavingSummarySentTime] datetime NULL)
GO
CREATE TABLE [dbo].[tbl_ps_Savings] (
    [ItemId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationId] int NOT NULL,
    [SummaryDate] datetime NOT NULL,
    [StartMinutes] smallint NOT NULL,
    [EndMinutes] smallint NOT NULL,
    [MonitorStandby] bigint NOT NULL,
    [ComputerOn] bigint NOT NULL,
    [ComputerOff] bigint NOT NULL,
    [ComputerStandby] bigint NOT NULL,
    [PowerCostId] int NOT NULL,
    [WinSavingId] int NOT NULL,
    [WinMonitorStandby] bigint NOT NULL,
    [WinComputerStandby] bigint NOT NULL,
    [WinComputerOff] bigint NOT NULL,
    [PowerSaveModeId] int NOT NULL,
    [PowerSaved] float NOT NULL,
    [WindowsPowerSaved] float NOT NULL)
GO
CREATE TABLE [dbo].[tbl_ps_Consumption] (
    [ItemId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationId] int NOT NULL,
    [SummaryDate] datetime NOT NULL,
    [StartMinutes] smallint NOT NULL,
    [EndMinutes] smallint NOT NULL,
    [MonitorStandby] bigint NOT NULL,
    [ComputerOn] bigint NOT NULL,
    [ComputerOff] bigint NOT NULL,
    [ComputerStandby] bigint NOT NULL,
    [PowerCostId] int NOT NULL,
    [WinSavingId] int NOT NULL,
    [WinMonitorStandby] bigint NOT NULL,
    [WinComputerStandby] bigint NOT NULL,
    [WinComputerOff] bigint NOT NULL,
    [PowerConsumed] float NOT NULL)
GO
