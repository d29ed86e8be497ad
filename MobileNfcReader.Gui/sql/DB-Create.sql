-- Creates a new installation database, version 1.11.
CREATE TABLE [Settings] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Key] TEXT NOT NULL UNIQUE,
    [Value] TEXT
);
INSERT INTO [Settings] ([Key], [Value]) VALUES ('Version', '1.11');

CREATE TABLE [Lock] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Uid] TEXT,
    [Name] TEXT,
    [DeviceType] TEXT,
    [DeviceNumber] TEXT,
    [EngineRunningDirection] TEXT,
    [EngineRunningTime] TEXT,
    [Variant] TEXT,
    [RelayTime] TEXT,
    [Password] TEXT,
    [StatusField] TEXT,
    [AutomaticOpeningFunction] TEXT,
    [AutomaticOpeningTime] TEXT,
    [AutomaticOpeningDelay] TEXT,
    [ActivateOfficeFunction] TEXT,
    [ActivateSound] TEXT,
    [LowBatteryFunction] TEXT,
    [ExternalInputFunction] TEXT,
    [ExternalOutputFunction] TEXT,
    [AlarmReactionTime] TEXT,
    [AlarmResetFunction] TEXT,
    [Parameter6] TEXT,
    [Parameter7] TEXT,
    [Parameter8] TEXT,
    [Parameter9] TEXT,
    [Parameter10] TEXT,
    [BatteryVoltage] TEXT
);

CREATE TABLE [Permission] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Uid] TEXT,
    [FirstName] TEXT,
    [LastName] TEXT,
    [IsVirgin] TEXT
);

CREATE TABLE [Category] (
    [Id] INTEGER PRIMARY KEY,
    [Name] TEXT
);
INSERT INTO [Category] ([Id], [Name]) VALUES (0, 'Category 1'), (1, 'Category 2'), (2, 'Category 3');

CREATE TABLE [Attribute] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CategoryId] INTEGER REFERENCES [Category] ([Id]) ON DELETE CASCADE,
    [Value] TEXT
);

CREATE TABLE [PredefinedName] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT
);

CREATE TABLE [Group] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT,
    [ParentId] INTEGER REFERENCES [Group] ([Id]) ON DELETE CASCADE
);
INSERT INTO [Group] ([Name], [ParentId]) VALUES ('All locks', NULL);

CREATE TABLE [Lock_Log] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [LockId] INTEGER REFERENCES [Lock] ([Id]) ON DELETE CASCADE,
    [RecordIndex] TEXT,
    [TimeStamp] TEXT,
    [Action] TEXT,
    [PermissionUid] TEXT
);

CREATE TABLE [Lock_Permission] (
    [LockId] INTEGER NOT NULL REFERENCES [Lock] ([Id]) ON DELETE CASCADE,
    [PermissionId] INTEGER NOT NULL REFERENCES [Permission] ([Id]) ON DELETE CASCADE,
    PRIMARY KEY ([LockId], [PermissionId])
);

CREATE TABLE [Permission_Attribute] (
    [PermissionId] INTEGER NOT NULL REFERENCES [Permission] ([Id]) ON DELETE CASCADE,
    [AttributeId] INTEGER NOT NULL REFERENCES [Attribute] ([Id]) ON DELETE CASCADE,
    PRIMARY KEY ([PermissionId], [AttributeId])
);

CREATE TABLE [Group_Lock] (
    [GroupId] INTEGER NOT NULL REFERENCES [Group] ([Id]) ON DELETE CASCADE,
    [LockId] INTEGER NOT NULL REFERENCES [Lock] ([Id]) ON DELETE CASCADE,
    PRIMARY KEY ([GroupId], [LockId])
);

CREATE TABLE [Group_Permission] (
    [GroupId] INTEGER NOT NULL REFERENCES [Group] ([Id]) ON DELETE CASCADE,
    [PermissionId] INTEGER NOT NULL REFERENCES [Permission] ([Id]) ON DELETE CASCADE,
    PRIMARY KEY ([GroupId], [PermissionId])
);
