-- DALIBuildings database: creates every table the LINQ to SQL model maps, and the view PointInfo.
-- Plain SQL Server syntax; batches are separated by GO.

CREATE TABLE [dbo].[ActionInfo] (
    [ActionId] INT NOT NULL,
    [Description] NVARCHAR(200),
    CONSTRAINT [PK_ActionInfo] PRIMARY KEY ([ActionId])
)
GO

CREATE TABLE [dbo].[ActionList] (
    [ActionListId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Id] INT NOT NULL,
    [Code] NVARCHAR(10),
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Flags] SMALLINT NOT NULL,
    [Length] SMALLINT NOT NULL,
    [Actions] NVARCHAR(MAX),
    CONSTRAINT [PK_ActionList] PRIMARY KEY ([ActionListId])
)
GO

CREATE TABLE [dbo].[Category] (
    [CategoryId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Name] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Parent] SMALLINT NOT NULL,
    [IconIndex] SMALLINT NOT NULL,
    [Background] NVARCHAR(200),
    [Display] SMALLINT NOT NULL,
    [Password] NVARCHAR(50),
    [PosX] INT NOT NULL,
    [PosY] INT NOT NULL,
    [Alignment] INT NOT NULL,
    CONSTRAINT [PK_Category] PRIMARY KEY ([CategoryId])
)
GO

CREATE TABLE [dbo].[ControllerInfo] (
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Description] NVARCHAR(200),
    [Address] NVARCHAR(200),
    [BuildingLevel] INT,
    [Location] NVARCHAR(200),
    [IPAddress] NVARCHAR(50),
    [SubnetMask] NVARCHAR(50),
    [Gateway] NVARCHAR(50),
    [Port] NVARCHAR(50),
    [MACAddress] NVARCHAR(50),
    [Model] NVARCHAR(50),
    [Version] INT NOT NULL,
    [Status] INT NOT NULL,
    [ErrorCount] INT NOT NULL,
    [Delay] INT NOT NULL,
    [NVDelay] INT NOT NULL,
    [DataCollection] NVARCHAR(50),
    [IsBroadcast] BIT NOT NULL,
    [IsBroadcastRepeat] BIT NOT NULL,
    [IsPowerRestoreEnabled] BIT NOT NULL,
    [ShouldRefreshProfile] BIT NOT NULL,
    [ShouldRefreshSensor] BIT NOT NULL,
    [SelectorDefault] SMALLINT NOT NULL,
    [IsOffline] BIT NOT NULL,
    [Mode] INT NOT NULL,
    [TraceStatus] INT NOT NULL,
    [LineA] NVARCHAR(200),
    [LineB] NVARCHAR(200),
    [Latitude] FLOAT,
    [Longitude] FLOAT,
    [TimeBias] INT,
    [StandardText] NVARCHAR(200),
    [SummerText] NVARCHAR(200),
    [Controllerdb] NVARCHAR(260),
    [DeviceDataFileA] NVARCHAR(260),
    [DeviceDataFileB] NVARCHAR(260),
    CONSTRAINT [PK_ControllerInfo] PRIMARY KEY ([SiteId], [ControllerId])
)
GO

CREATE TABLE [dbo].[CustomZone] (
    [ID] INT NOT NULL IDENTITY(1,1),
    [SiteID] INT,
    [Name] NVARCHAR(200),
    [List] NVARCHAR(MAX),
    CONSTRAINT [PK_CustomZone] PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CustomZoneGroup] (
    [CustomZoneId] INT NOT NULL,
    [GroupId] INT NOT NULL,
    CONSTRAINT [PK_CustomZoneGroup] PRIMARY KEY ([CustomZoneId], [GroupId])
)
GO

CREATE TABLE [dbo].[DeviceSensor] (
    [DeviceId] INT NOT NULL,
    [SensorId] INT NOT NULL,
    CONSTRAINT [PK_DeviceSensor] PRIMARY KEY ([DeviceId], [SensorId])
)
GO

CREATE TABLE [dbo].[DeviceSwitch] (
    [DeviceId] INT NOT NULL,
    [SwitchId] INT NOT NULL,
    CONSTRAINT [PK_DeviceSwitch] PRIMARY KEY ([DeviceId], [SwitchId])
)
GO

CREATE TABLE [dbo].[DeviceType] (
    [DeviceTypeId] INT NOT NULL,
    [Description] NVARCHAR(200),
    CONSTRAINT [PK_DeviceType] PRIMARY KEY ([DeviceTypeId])
)
GO

CREATE TABLE [dbo].[ECDSensor] (
    [SensorId] INT NOT NULL IDENTITY(1,1),
    [SensorTargetRatios] INT NOT NULL,
    [SensorComfortTargets] INT NOT NULL,
    [MotionOn] INT NOT NULL,
    [TriggeredByOthers] INT NOT NULL,
    [LastOn] INT NOT NULL,
    [PEOffOnScene] INT NOT NULL,
    [LuxFollowing] INT NOT NULL,
    [TwilightEnabled] SMALLINT,
    [Ping] SMALLINT NOT NULL,
    [PermissionMode] SMALLINT NOT NULL,
    [PowerOnMode] SMALLINT NOT NULL,
    [IsLegacyMode] BIT NOT NULL,
    [IsLuxLevelPolled] BIT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSensor] PRIMARY KEY ([SensorId])
)
GO

CREATE TABLE [dbo].[ECDSensorAction] (
    [ActionId] INT NOT NULL,
    [SensorId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSensorAction] PRIMARY KEY ([ActionId], [SensorId])
)
GO

CREATE TABLE [dbo].[ECDSensorProfile] (
    [SensorProfileId] INT NOT NULL IDENTITY(1,1),
    [AdvancedFunction] INT NOT NULL,
    [OverrideTime] INT NOT NULL,
    [PowerOnMode] INT NOT NULL,
    [IdleOffTime] INT NOT NULL,
    [OffMode] INT NOT NULL,
    [OnMode] INT NOT NULL,
    [OnLevel] INT NOT NULL,
    [Mode] INT NOT NULL,
    [ListenOnMode] INT NOT NULL,
    [ListenOffMode] INT NOT NULL,
    [PIRSensitivity] INT NOT NULL,
    [TargetLuxHighBytes] FLOAT NOT NULL,
    [TargetLuxLowBytes] INT NOT NULL,
    [LuxTolerance] INT NOT NULL,
    [LightActionTime] INT NOT NULL,
    [LightStepTime] INT NOT NULL,
    [QueryStatus] INT NOT NULL,
    [ComfortLevel] INT NOT NULL,
    [SensorRange] INT NOT NULL,
    [SensorId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [WarnMode] SMALLINT NOT NULL,
    CONSTRAINT [PK_ECDSensorProfile] PRIMARY KEY ([SensorProfileId])
)
GO

CREATE TABLE [dbo].[ECDSensorProfilePE] (
    [PESettingsId] INT NOT NULL IDENTITY(1,1),
    [SensorProfileId] INT NOT NULL,
    [RatioTarget1] SMALLINT NOT NULL,
    [RatioTarget2] SMALLINT NOT NULL,
    [RatioTarget3] SMALLINT NOT NULL,
    [RatioTarget4] SMALLINT NOT NULL,
    [PEStep] SMALLINT NOT NULL,
    [Tolerance] SMALLINT NOT NULL,
    [ActionTime] SMALLINT NOT NULL,
    [TwilightOff] INT NOT NULL,
    [TwilightOn] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [TwilightUsePir] BIT NOT NULL,
    CONSTRAINT [PK_ECDSensorProfilePE] PRIMARY KEY ([PESettingsId])
)
GO

CREATE TABLE [dbo].[ECDSensorTarget] (
    [SensorTargetId] INT NOT NULL IDENTITY(1,1),
    [TargetId] INT NOT NULL,
    [SensorProfileId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSensorTarget] PRIMARY KEY ([SensorTargetId])
)
GO

CREATE TABLE [dbo].[ECDSequence] (
    [SequenceId] INT NOT NULL IDENTITY(1,1),
    [ActionId1] INT NOT NULL,
    [Delay1] INT NOT NULL,
    [ActionId2] INT NOT NULL,
    [Delay2] INT NOT NULL,
    [ActionId3] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSequence] PRIMARY KEY ([SequenceId])
)
GO

CREATE TABLE [dbo].[ECDSwitch] (
    [SwitchId] INT NOT NULL IDENTITY(1,1),
    [SensorTargetRatios] INT NOT NULL,
    [SensorComfortTargets] INT NOT NULL,
    [OverrideSequence] INT NOT NULL,
    [SequenceTrigger] INT NOT NULL,
    [EnableOnAndUp] INT NOT NULL,
    [EnhancedToggleReset] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [SensorMode] SMALLINT NOT NULL,
    [SlaveType] SMALLINT NOT NULL,
    [LEDColor] SMALLINT NOT NULL,
    [PowerOnMode] SMALLINT NOT NULL,
    CONSTRAINT [PK_ECDSwitch] PRIMARY KEY ([SwitchId])
)
GO

CREATE TABLE [dbo].[ECDSwitchProfile] (
    [SwitchProfileId] INT NOT NULL IDENTITY(1,1),
    [FunctionType] INT NOT NULL,
    [LEDBrightness] INT NOT NULL,
    [LEDMode] INT NOT NULL,
    [AdvancedFunction] INT NOT NULL,
    [SequenceOverrideTime] INT NOT NULL,
    [SequenceOverrideMode] INT NOT NULL,
    [InvertedSensor] INT NOT NULL,
    [ProfileSequenceId] INT NOT NULL,
    [IsPresenceSensor] BIT NOT NULL,
    [IsInverted] BIT NOT NULL,
    [SwitchId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSwitchProfile] PRIMARY KEY ([SwitchProfileId])
)
GO

CREATE TABLE [dbo].[ECDSwitchProfileAction] (
    [SwitchProfileActionId] INT NOT NULL IDENTITY(1,1),
    [SwitchProfileId] INT NOT NULL,
    [Action] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSwitchProfileAction] PRIMARY KEY ([SwitchProfileActionId])
)
GO

CREATE TABLE [dbo].[ECDSwitchProfileTarget] (
    [SwitchProfileTargetId] INT NOT NULL IDENTITY(1,1),
    [SwitchProfileId] INT NOT NULL,
    [Target] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_ECDSwitchProfileTarget] PRIMARY KEY ([SwitchProfileTargetId])
)
GO

CREATE TABLE [dbo].[ECDSwitchTiming] (
    [SwitchTimingId] INT NOT NULL IDENTITY(1,1),
    [SwitchId] INT NOT NULL,
    [Debounce] INT NOT NULL,
    [ShortPress] INT NOT NULL,
    [LongPressStart] INT NOT NULL,
    [LongPressRepeat] INT NOT NULL,
    [ReleaseDebounce] INT NOT NULL,
    [ShortCircuitTime] INT NOT NULL,
    CONSTRAINT [PK_ECDSwitchTiming] PRIMARY KEY ([SwitchTimingId])
)
GO

CREATE TABLE [dbo].[ECDSwitchUserSequence] (
    [SwitchId] INT NOT NULL,
    [SequenceId] INT NOT NULL,
    CONSTRAINT [PK_ECDSwitchUserSequence] PRIMARY KEY ([SwitchId], [SequenceId])
)
GO

CREATE TABLE [dbo].[ECGSettings] (
    [ECGSettingsId] INT NOT NULL IDENTITY(1,1),
    [PointId] INT NOT NULL,
    [VersionNo] SMALLINT NOT NULL,
    [DeviceType] SMALLINT NOT NULL,
    [PhysicalMinLevel] SMALLINT NOT NULL,
    [ActualLevel] SMALLINT NOT NULL,
    [MaxLevel] SMALLINT NOT NULL,
    [MinLevel] SMALLINT NOT NULL,
    [PowerOnLevel] SMALLINT NOT NULL,
    [SystemFailure] SMALLINT NOT NULL,
    [FadeTime] SMALLINT NOT NULL,
    [FadeRate] SMALLINT NOT NULL,
    [Group1To7] SMALLINT NOT NULL,
    [Group8To15] SMALLINT NOT NULL,
    [Scene1] SMALLINT NOT NULL,
    [Scene2] SMALLINT NOT NULL,
    [Scene3] SMALLINT NOT NULL,
    [Scene4] SMALLINT NOT NULL,
    [Scene5] SMALLINT NOT NULL,
    [Scene6] SMALLINT NOT NULL,
    [Scene7] SMALLINT NOT NULL,
    [Scene8] SMALLINT NOT NULL,
    [Scene9] SMALLINT NOT NULL,
    [Scene10] SMALLINT NOT NULL,
    [Scene11] SMALLINT NOT NULL,
    [Scene12] SMALLINT NOT NULL,
    [Scene13] SMALLINT NOT NULL,
    [Scene14] SMALLINT NOT NULL,
    [Scene15] SMALLINT NOT NULL,
    [Scene16] SMALLINT NOT NULL,
    [OriginalMaxLevel] SMALLINT,
    [OriginalMinLevel] SMALLINT,
    CONSTRAINT [PK_ECGSettings] PRIMARY KEY ([ECGSettingsId])
)
GO

CREATE TABLE [dbo].[GraphicsCache] (
    [ID] INT NOT NULL IDENTITY(1,1),
    [NodeType] INT,
    [SiteID] INT,
    [BuildingLevel] INT,
    [ControllerID] INT,
    [GroupID] INT,
    [GraphicsFile] NVARCHAR(250),
    [Timestamp] ROWVERSION NOT NULL,
    [Address] NVARCHAR(128),
    CONSTRAINT [PK_GraphicsCache] PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[Group] (
    [GroupId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Id] INT,
    [Code] NVARCHAR(20),
    [Description] NVARCHAR(128),
    [CategoryId] INT,
    [Inputs] NVARCHAR(8),
    [Outputs] NVARCHAR(4),
    [Points] NVARCHAR(64),
    [Schedule] NVARCHAR(200),
    [ScheduleFlags] NVARCHAR(200),
    [NVs] NVARCHAR(8),
    [Notes] TEXT,
    [SelectorId] INT,
    [Graphics] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [IsOn] BIT NOT NULL,
    [IsOverriden] BIT NOT NULL,
    [IsOccupied] BIT NOT NULL,
    [TimerElapsed] SMALLINT NOT NULL,
    [LastUpdateTime] DATETIME,
    [Status] INT,
    [TimerValue] INT,
    [LastSynced] DATETIME,
    [ShouldReadSelector] BIT NOT NULL,
    CONSTRAINT [PK_Group] PRIMARY KEY ([GroupId])
)
GO

CREATE TABLE [dbo].[GroupDevice] (
    [GroupId] INT NOT NULL,
    [DeviceId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_GroupDevice] PRIMARY KEY ([GroupId], [DeviceId])
)
GO

CREATE TABLE [dbo].[GroupInput] (
    [GroupId] INT NOT NULL,
    [InputId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_GroupInput] PRIMARY KEY ([GroupId], [InputId])
)
GO

CREATE TABLE [dbo].[GroupNetworkValue] (
    [GroupId] INT NOT NULL,
    [NetworkValueId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_GroupNetworkValue] PRIMARY KEY ([GroupId], [NetworkValueId])
)
GO

CREATE TABLE [dbo].[GroupOutput] (
    [GroupId] INT NOT NULL,
    [OutputId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_GroupOutput] PRIMARY KEY ([GroupId], [OutputId])
)
GO

CREATE TABLE [dbo].[GroupTimer] (
    [GroupId] INT NOT NULL,
    [TimerId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [Mask] NVARCHAR(4),
    CONSTRAINT [PK_GroupTimer] PRIMARY KEY ([GroupId], [TimerId])
)
GO

CREATE TABLE [dbo].[Holiday] (
    [HolidayId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Id] INT,
    [Code] NVARCHAR(10),
    [Description] NVARCHAR(20),
    [Enabled] BIT NOT NULL,
    [StartDate] DATETIME,
    [Duration] INT,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_Holiday] PRIMARY KEY ([HolidayId])
)
GO

CREATE TABLE [dbo].[IndirectCommands] (
    [ID] INT,
    [Description] NVARCHAR(20),
    [Timestamp] ROWVERSION NOT NULL
)
GO

CREATE TABLE [dbo].[Input] (
    [InputId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [InputNo] SMALLINT NOT NULL,
    [Description] NVARCHAR(200),
    [Location] NVARCHAR(200) NOT NULL,
    [Enabled] BIT NOT NULL,
    [Inverted] BIT NOT NULL,
    CONSTRAINT [PK_Input] PRIMARY KEY ([InputId])
)
GO

CREATE TABLE [dbo].[InputProfile] (
    [InputId] INT NOT NULL,
    [ProfileId] INT NOT NULL,
    [Enabled] BIT NOT NULL,
    [InputType] SMALLINT NOT NULL,
    [Param1] FLOAT NOT NULL,
    [Param2] FLOAT NOT NULL,
    [Param3] FLOAT NOT NULL,
    [Param4] FLOAT NOT NULL,
    [Param5] FLOAT NOT NULL,
    [Param6] FLOAT NOT NULL,
    [Param7] FLOAT NOT NULL,
    [Param8] FLOAT NOT NULL,
    CONSTRAINT [PK_InputProfile] PRIMARY KEY ([InputId], [ProfileId])
)
GO

CREATE TABLE [dbo].[InputType] (
    [InputTypeId] INT NOT NULL IDENTITY(1,1),
    [Description] NVARCHAR(200) NOT NULL,
    [Enabled] BIT NOT NULL,
    [Notes] NVARCHAR(MAX),
    [ParamCount] SMALLINT NOT NULL,
    [ParamText] NVARCHAR(200) NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_InputType] PRIMARY KEY ([InputTypeId])
)
GO

CREATE TABLE [dbo].[Location] (
    [LocationId] INT NOT NULL IDENTITY(1,1),
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Country] NVARCHAR(100) NOT NULL,
    [Latitude] FLOAT NOT NULL,
    [Longitude] FLOAT NOT NULL,
    [TimeBias] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_Location] PRIMARY KEY ([LocationId])
)
GO

CREATE TABLE [dbo].[LocationSettings] (
    [LocationSettingsId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [Location] NVARCHAR(128) NOT NULL,
    [Longitude] FLOAT,
    [Latitude] FLOAT,
    [TimeBias] INT,
    [StandardText] NVARCHAR(50),
    [SummerText] NVARCHAR(50),
    CONSTRAINT [PK_LocationSettings] PRIMARY KEY ([LocationSettingsId])
)
GO

CREATE TABLE [dbo].[NetworkValue] (
    [NetworkValueId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [NetworkValueNo] INT NOT NULL,
    [Description] NVARCHAR(200),
    [Location] NVARCHAR(100) NOT NULL,
    [Enabled] BIT NOT NULL,
    [Number] INT NOT NULL,
    [Type] SMALLINT NOT NULL,
    [SourceId] INT NOT NULL,
    [Param1] INT NOT NULL,
    [Param2] INT NOT NULL,
    [Flags] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [Mask] NVARCHAR(128),
    CONSTRAINT [PK_NetworkValue] PRIMARY KEY ([NetworkValueId])
)
GO

CREATE TABLE [dbo].[Output] (
    [OutputId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [OutputNo] SMALLINT NOT NULL,
    [Description] NVARCHAR(200),
    [Location] NVARCHAR(100) NOT NULL,
    [Enabled] BIT NOT NULL,
    [Flags] SMALLINT NOT NULL,
    [RestoreOption] SMALLINT NOT NULL,
    CONSTRAINT [PK_Output] PRIMARY KEY ([OutputId])
)
GO

CREATE TABLE [dbo].[Point] (
    [PointId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Address] SMALLINT NOT NULL,
    [Line] SMALLINT NOT NULL,
    [DeviceType] INT NOT NULL,
    [DeviceTypeId] INT,
    [Description] NVARCHAR(200),
    [Location] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [IsExtended] BIT NOT NULL,
    [Extended] NVARCHAR(50),
    [IsOffline] BIT NOT NULL,
    [DALIStatus] SMALLINT,
    [DeviceStatus] TINYINT NOT NULL,
    [PollStatus] BIT NOT NULL,
    [PollLevel] BIT NOT NULL,
    [Priority] BIT NOT NULL,
    [Settings] NVARCHAR(200),
    [Scene] NVARCHAR(200),
    [FirmwareRevision] INT NOT NULL,
    [VersionExtended] SMALLINT,
    [SwitchCount] SMALLINT NOT NULL,
    [SlaveType] SMALLINT NOT NULL,
    [Version] SMALLINT NOT NULL,
    [Groups] INT NOT NULL,
    [gtin] INT,
    [SerialNumber] BIGINT NOT NULL,
    [Level] TINYINT,
    [RunHours] INT,
    [LastUpdateTime] DATETIME,
    [LastSynced] DATETIME,
    [LastUpdateSource] INT NOT NULL,
    CONSTRAINT [PK_Point] PRIMARY KEY ([PointId])
)
GO

CREATE TABLE [dbo].[PointDevice] (
    [PointDeviceId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [DeviceId] INT NOT NULL,
    [Code] NVARCHAR(20) NOT NULL,
    [Enabled] BIT NOT NULL,
    [DeviceType] INT NOT NULL,
    [Manufacturer] NVARCHAR(10) NOT NULL,
    [ActuatorType] SMALLINT NOT NULL,
    [LampType] SMALLINT NOT NULL,
    [LampCount] SMALLINT NOT NULL,
    [SavingsId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    [Datasheet] TEXT,
    [Description] NVARCHAR(200),
    CONSTRAINT [PK_PointDevice] PRIMARY KEY ([PointDeviceId])
)
GO

CREATE TABLE [dbo].[Profile] (
    [ProfileId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [TimerId] INT NOT NULL,
    [Timestamp] ROWVERSION NOT NULL,
    CONSTRAINT [PK_Profile] PRIMARY KEY ([ProfileId])
)
GO

CREATE TABLE [dbo].[Schedule] (
    [ScheduleId] INT NOT NULL IDENTITY(1,1),
    [SchName] NVARCHAR(200),
    [SchDescription] NVARCHAR(MAX),
    [SchList] NVARCHAR(MAX),
    [SchType] INT NOT NULL,
    [TriggerTime] DATETIME NOT NULL,
    [Id] INT NOT NULL,
    [Code] NVARCHAR(10),
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Suspended] BIT NOT NULL,
    [StartDate] DATETIME,
    [Duration] INT NOT NULL,
    [Frequency] TINYINT NOT NULL,
    [Mask] INT NOT NULL,
    [Style] INT NOT NULL,
    [StartTime] INT NOT NULL,
    [EndTime] INT NOT NULL,
    [Interval] INT NOT NULL,
    [Data] NVARCHAR(MAX),
    [Done] BIT NOT NULL,
    [Failed] BIT NOT NULL,
    CONSTRAINT [PK_Schedule] PRIMARY KEY ([ScheduleId])
)
GO

CREATE TABLE [dbo].[Sequence] (
    [SequenceId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Id] INT NOT NULL,
    [Code] NVARCHAR(10),
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Steps] NVARCHAR(MAX),
    CONSTRAINT [PK_Sequence] PRIMARY KEY ([SequenceId])
)
GO

CREATE TABLE [dbo].[StatusCallback] (
    [IP_Dest] NCHAR(15) NOT NULL,
    [CollectionID] INT NOT NULL,
    [SiteID] INT NOT NULL,
    [ControllerID] INT NOT NULL,
    [RequestType] SMALLINT NOT NULL,
    [Addr] SMALLINT NOT NULL
)
GO

CREATE TABLE [dbo].[StatusCallbacks] (
    [IP_Dest] NCHAR(15) NOT NULL,
    [CollectionID] INT NOT NULL,
    [SiteID] INT NOT NULL,
    [ControllerID] INT NOT NULL,
    [InfoType] SMALLINT NOT NULL,
    [Addr] SMALLINT NOT NULL
)
GO

CREATE TABLE [dbo].[Timer] (
    [TimerId] INT NOT NULL IDENTITY(1,1),
    [SiteId] INT NOT NULL,
    [ControllerId] INT NOT NULL,
    [Id] INT,
    [Code] NVARCHAR(10),
    [Description] NVARCHAR(200),
    [Enabled] BIT NOT NULL,
    [Suspended] BIT NOT NULL,
    [StartDate] DATETIME,
    [Duration] SMALLINT NOT NULL,
    [Frequency] TINYINT,
    [Mask] SMALLINT NOT NULL,
    [Style] SMALLINT NOT NULL,
    [StartTime] INT NOT NULL,
    [EndTime] INT NOT NULL,
    [Interval] INT NOT NULL,
    CONSTRAINT [PK_Timer] PRIMARY KEY ([TimerId])
)
GO

CREATE TABLE [dbo].[TraceHistory] (
    [ID] INT NOT NULL IDENTITY(1,1),
    [TraceTimeStamp] DATETIME NOT NULL,
    [EntryTimeStamp] DATETIME NOT NULL,
    [PanelID] INT NOT NULL,
    [TransactionID] INT NOT NULL,
    [TraceType] INT NOT NULL,
    [Param1] INT,
    [Param2] INT,
    [Param3] INT,
    [Param4] INT,
    [Param5] INT,
    [Param6] INT,
    [Param7] INT,
    [Notes] NCHAR(50),
    CONSTRAINT [PK_TraceHistory] PRIMARY KEY ([ID])
)
GO

CREATE VIEW [dbo].[PointInfo] AS
SELECT p.[PointId], p.[SiteId], p.[ControllerId], p.[Address], p.[Line], p.[DeviceType], p.[DeviceTypeId],
    p.[Description], p.[Location], p.[Enabled], p.[IsExtended], p.[DALIStatus], p.[PollStatus], p.[PollLevel],
    p.[Priority], p.[Settings], p.[Scene], p.[FirmwareRevision], p.[SwitchCount], p.[Version], p.[Groups],
    d.[Manufacturer], d.[ActuatorType], d.[LampType]
FROM [dbo].[Point] p
LEFT JOIN [dbo].[PointDevice] d ON d.[SiteId] = p.[SiteId] AND d.[ControllerId] = p.[ControllerId] AND d.[DeviceId] = p.[DeviceTypeId]
GO

-- The database version: the Version of install.xml; an upgrade step's scripts set the version they upgrade to.
CREATE TABLE [dbo].[DatabaseVersion] (
    [Version] NVARCHAR(50) NOT NULL
)
GO

INSERT INTO [dbo].[DatabaseVersion] ([Version]) VALUES (N'1.0.0')
GO
