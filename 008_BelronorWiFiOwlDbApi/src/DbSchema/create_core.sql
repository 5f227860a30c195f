-- Core tables of the Wi-Fi Owl database (Database.createStaticSchema runs it; batches are separated by GO).
-- drwifi_db_schema is created by the code itself. Class tables come from the model (model2hierarchy.xsl, hierarchy2sql.xsl).
CREATE TABLE [drwifi_db_object] (
	[name] varchar(128) NOT NULL,
	[type] char(1) NOT NULL,
	[version] varchar(50) NOT NULL
)
GO
CREATE TABLE [drwifi_model] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[product] varchar(50) NOT NULL,
	[version] varchar(50) NOT NULL,
	[active] bit NOT NULL
)
GO
CREATE TABLE [drwifi_class] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[modelId] int NOT NULL REFERENCES [drwifi_model]([id]) ON DELETE CASCADE,
	[name] varchar(128) NOT NULL,
	[tableName] varchar(128) NULL,
	[roleTableName] varchar(128) NULL,
	[inheritanceLevel] int NOT NULL
)
GO
CREATE TABLE [drwifi_member] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[ownerClassId] int NOT NULL REFERENCES [drwifi_class]([id]) ON DELETE CASCADE,
	[name] varchar(128) NOT NULL
)
GO
CREATE TABLE [drwifi_attribute] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[ownerClassId] int NOT NULL REFERENCES [drwifi_class]([id]) ON DELETE CASCADE,
	[name] varchar(128) NOT NULL
)
GO
CREATE TABLE [drwifi_instance] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[classId] int NOT NULL,
	[memberId] int NULL,
	[ownerId] int NULL,
	[guid] uniqueidentifier NOT NULL,
	[agential] bit NOT NULL,
	[rowversion] rowversion
)
GO
CREATE INDEX [X_drwifi_instance_owner] ON [drwifi_instance]([ownerId], [memberId])
GO
CREATE TABLE [drwifi_reference] (
	[instanceId] int NOT NULL,
	[ownerId] int NOT NULL,
	[memberId] int NOT NULL
)
GO
CREATE VIEW [drwifi_referent] AS
	SELECT i.[id], i.[classId], r.[memberId], r.[ownerId], i.[guid], i.[agential], i.[rowversion]
		FROM [drwifi_reference] r JOIN [drwifi_instance] i ON i.[id] = r.[instanceId]
GO
CREATE TABLE [drwifi_agent] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[instanceId] int NOT NULL
)
GO
CREATE TABLE [drwifi_agent_task] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[actionId] int NOT NULL,
	[agentId] int NOT NULL,
	[mode] varchar(50) NOT NULL,
	[body] ntext NOT NULL,
	[status] tinyint NOT NULL DEFAULT 0
)
GO
CREATE TABLE [drwifi_agent_task_result] (
	[af_jobId] varchar(100) NOT NULL,
	[af_time] datetime NOT NULL,
	[afpoll_offset] bigint NOT NULL,
	[positionInPackage] int NOT NULL,
	[agentTaskId] int NOT NULL
)
GO
CREATE TABLE [drwifi_task_action] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[ownerId] int NULL,
	[name] nvarchar(255) NOT NULL,
	[details] ntext NULL,
	[status] tinyint NOT NULL,
	[startTime] datetime NOT NULL,
	[finishTime] datetime NULL,
	[reportType] nvarchar(50) NULL,
	-- an empty report (with the parameters that a cancelled task's report copies) until the task writes its own
	[reportData] ntext NULL DEFAULT '<report-data><parameters/></report-data>'
)
GO
CREATE TABLE [drwifi_task_event] (
	[id] int IDENTITY(1,1) PRIMARY KEY,
	[actionId] int NOT NULL,
	[name] nvarchar(255) NOT NULL,
	[details] ntext NULL,
	[type] tinyint NOT NULL,
	[time] datetime NOT NULL
)
GO
CREATE TABLE [drwifi_users] (
	[name] nvarchar(255) NOT NULL,
	[longname] nvarchar(255) NULL,
	[accessLevel] smallint NOT NULL,
	[password] nvarchar(255) NULL,
	[allowChgPassword] bit NOT NULL
)
GO
CREATE TABLE [drwifi_winusers] (
	[name] nvarchar(255) NOT NULL,
	[longname] nvarchar(255) NULL,
	[accessLevel] smallint NOT NULL
)
GO
CREATE TABLE [drwifi_dataperiod] (
	[from] datetime NOT NULL,
	[to] datetime NOT NULL,
	[attributeId] int NOT NULL,
	[instanceId] int NOT NULL,
	[isNull] bit NOT NULL
)
GO
CREATE INDEX [X_drwifi_dataperiod] ON [drwifi_dataperiod]([instanceId], [attributeId], [from])
GO
CREATE TABLE [drwifi_boolean] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] tinyint NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_boolean] ON [drwifi_boolean]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_string] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] nvarchar(4000) NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_string] ON [drwifi_string]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_double] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] float NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_double] ON [drwifi_double]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_datetime] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] datetime NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_datetime] ON [drwifi_datetime]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_int] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] int NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_int] ON [drwifi_int]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_tinyint] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] tinyint NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_tinyint] ON [drwifi_tinyint]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_smallint] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] smallint NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_smallint] ON [drwifi_smallint]([instanceId], [attributeId], [timestamp])
GO
CREATE TABLE [drwifi_bigint] ([instanceId] int NOT NULL, [attributeId] int NOT NULL, [timestamp] datetime NOT NULL, [value] bigint NULL, [delay] float NULL)
GO
CREATE INDEX [X_drwifi_bigint] ON [drwifi_bigint]([instanceId], [attributeId], [timestamp])
GO
