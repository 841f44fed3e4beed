-- The JavaScript service provider's schema: scripts with their compiled form and described schema, and script logs.
CREATE SCHEMA [JsServiceProvider];
GO

CREATE TABLE [JsServiceProvider].[Script]
(
    [Id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_Script] PRIMARY KEY DEFAULT NEWID(),
    [EnvironmentId] UNIQUEIDENTIFIER NOT NULL,
    [Name] NVARCHAR(256) NOT NULL,
    [Script] NVARCHAR(MAX) NOT NULL,
    [Serialized] VARBINARY(MAX) NULL,
    [SerializedVersion] UNIQUEIDENTIFIER NULL,
    [Schema] NVARCHAR(MAX) NULL
);
GO

-- A second script of the same name in an environment fails with error 2601.
CREATE UNIQUE INDEX [IX_Script_EnvironmentId_Name] ON [JsServiceProvider].[Script] ([EnvironmentId], [Name]);
GO

CREATE TABLE [JsServiceProvider].[ScriptLog]
(
    [Id] BIGINT IDENTITY(1, 1) NOT NULL CONSTRAINT [PK_ScriptLog] PRIMARY KEY,
    [EnvironmentId] UNIQUEIDENTIFIER NOT NULL,
    [ScriptId] UNIQUEIDENTIFIER NOT NULL,
    [CorrelationId] UNIQUEIDENTIFIER NOT NULL,
    [LogLevel] NVARCHAR(32) NULL,
    [Message] NVARCHAR(MAX) NULL,
    [TimeStamp] DATETIME2 NOT NULL
);
GO

-- Columns in the order the repository fills them.
CREATE TYPE [JsServiceProvider].[ScriptLog_Temp] AS TABLE
(
    [EnvironmentId] UNIQUEIDENTIFIER NOT NULL,
    [ScriptId] UNIQUEIDENTIFIER NOT NULL,
    [CorrelationId] UNIQUEIDENTIFIER NOT NULL,
    [LogLevel] NVARCHAR(32) NULL,
    [Message] NVARCHAR(MAX) NULL,
    [TimeStamp] DATETIME2 NOT NULL
);
GO

CREATE PROCEDURE [JsServiceProvider].[GetScript] @id UNIQUEIDENTIFIER
AS
    SELECT [Id], [EnvironmentId], [Name], [Script], [Serialized], [SerializedVersion]
    FROM [JsServiceProvider].[Script] WHERE [Id] = @id;
GO

CREATE PROCEDURE [JsServiceProvider].[GetScripts]
AS
    SELECT [Id], [EnvironmentId], [Name], [Script], [Serialized], [SerializedVersion]
    FROM [JsServiceProvider].[Script];
GO

CREATE PROCEDURE [JsServiceProvider].[AddScript]
    @EnvironmentId UNIQUEIDENTIFIER, @Name NVARCHAR(256), @JScript NVARCHAR(MAX), @Serialized VARBINARY(MAX), @SerializedVersion UNIQUEIDENTIFIER
AS
    INSERT INTO [JsServiceProvider].[Script] ([EnvironmentId], [Name], [Script], [Serialized], [SerializedVersion])
    OUTPUT inserted.[Id]
    VALUES (@EnvironmentId, @Name, @JScript, @Serialized, @SerializedVersion);
GO

-- Replaces the script of that name in the environment, or adds it; ExistingScriptId is null for an added script.
CREATE PROCEDURE [JsServiceProvider].[UpsertScript]
    @EnvironmentId UNIQUEIDENTIFIER, @Name NVARCHAR(256), @JScript NVARCHAR(MAX), @Serialized VARBINARY(MAX), @SerializedVersion UNIQUEIDENTIFIER
AS
BEGIN
    DECLARE @ExistingScriptId UNIQUEIDENTIFIER =
        (SELECT [Id] FROM [JsServiceProvider].[Script] WHERE [EnvironmentId] = @EnvironmentId AND [Name] = @Name);

    IF @ExistingScriptId IS NULL
        INSERT INTO [JsServiceProvider].[Script] ([EnvironmentId], [Name], [Script], [Serialized], [SerializedVersion])
        OUTPUT inserted.[Id] AS [ScriptId], NULL AS [ExistingScriptId]
        VALUES (@EnvironmentId, @Name, @JScript, @Serialized, @SerializedVersion);
    ELSE
        UPDATE [JsServiceProvider].[Script]
        SET [Script] = @JScript, [Serialized] = @Serialized, [SerializedVersion] = @SerializedVersion
        OUTPUT inserted.[Id] AS [ScriptId], inserted.[Id] AS [ExistingScriptId]
        WHERE [Id] = @ExistingScriptId;
END
GO

CREATE PROCEDURE [JsServiceProvider].[UpsertSchema] @id UNIQUEIDENTIFIER, @schema NVARCHAR(MAX)
AS
    UPDATE [JsServiceProvider].[Script] SET [Schema] = @schema WHERE [Id] = @id;
GO

-- No row until the script has been described.
CREATE PROCEDURE [JsServiceProvider].[GetSchema] @id UNIQUEIDENTIFIER
AS
    SELECT [Schema] FROM [JsServiceProvider].[Script] WHERE [Id] = @id AND [Schema] IS NOT NULL;
GO

CREATE PROCEDURE [JsServiceProvider].[DeleteScriptByName] @environmentId UNIQUEIDENTIFIER, @name NVARCHAR(256)
AS
    DELETE FROM [JsServiceProvider].[Script]
    OUTPUT deleted.[Id]
    WHERE [EnvironmentId] = @environmentId AND [Name] = @name;
GO

CREATE PROCEDURE [JsServiceProvider].[AddScriptLog]
    @EnvironmentId UNIQUEIDENTIFIER, @ScriptId UNIQUEIDENTIFIER, @CorrelationId UNIQUEIDENTIFIER, @LogLevel NVARCHAR(32), @Message NVARCHAR(MAX), @TimeStamp DATETIME2
AS
    INSERT INTO [JsServiceProvider].[ScriptLog] ([EnvironmentId], [ScriptId], [CorrelationId], [LogLevel], [Message], [TimeStamp])
    VALUES (@EnvironmentId, @ScriptId, @CorrelationId, @LogLevel, @Message, @TimeStamp);
GO

CREATE PROCEDURE [JsServiceProvider].[AddScriptLogs] @ScriptLogs [JsServiceProvider].[ScriptLog_Temp] READONLY
AS
    INSERT INTO [JsServiceProvider].[ScriptLog] ([EnvironmentId], [ScriptId], [CorrelationId], [LogLevel], [Message], [TimeStamp])
    SELECT [EnvironmentId], [ScriptId], [CorrelationId], [LogLevel], [Message], [TimeStamp] FROM @ScriptLogs;
GO
