-- The CustomUM schema that the SQL user manager (SQLUM.K2UserManager) reads: users with their
-- manager and salted SHA-256 password hash, groups, and group membership, and the stored
-- procedures it calls. Run it in the database that the label's init connection string names.
CREATE SCHEMA [CustomUM];
GO
CREATE TABLE [CustomUM].[User] (
    [UserID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] VARCHAR(200) NOT NULL UNIQUE,
    [UserDescription] VARCHAR(200) NULL,
    [UserEmail] VARCHAR(200) NULL,
    [DisplayName] VARCHAR(200) NULL,
    [ManagerID] INT NULL REFERENCES [CustomUM].[User] ([UserID]),
    [PasswordSalt] UNIQUEIDENTIFIER NOT NULL DEFAULT NEWID(),
    -- HASHBYTES('SHA2_256', CONVERT(NVARCHAR(36), PasswordSalt) + password); NULL: not hashed.
    [PasswordHash] VARBINARY(32) NULL,
    [AccountLocked] BIT NOT NULL DEFAULT 0
);
CREATE TABLE [CustomUM].[Group] (
    [GroupID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [GroupName] VARCHAR(200) NOT NULL UNIQUE,
    [GroupDescription] VARCHAR(200) NULL
);
CREATE TABLE [CustomUM].[UserGroup] (
    [UserID] INT NOT NULL REFERENCES [CustomUM].[User] ([UserID]),
    [GroupID] INT NOT NULL REFERENCES [CustomUM].[Group] ([GroupID]),
    PRIMARY KEY ([UserID], [GroupID])
);
GO
-- Groups whose name and description match the LIKE patterns, of the users matching @User.
CREATE PROCEDURE [CustomUM].[GetSecurityGroup] @User VARCHAR(200), @Name VARCHAR(200), @Description VARCHAR(200)
AS
SELECT DISTINCT g.[GroupName], g.[GroupDescription]
FROM [CustomUM].[Group] g
WHERE g.[GroupName] LIKE @Name AND ISNULL(g.[GroupDescription], '') LIKE @Description
  AND (@User = '%' OR EXISTS (SELECT 1 FROM [CustomUM].[UserGroup] ug JOIN [CustomUM].[User] u ON u.[UserID] = ug.[UserID]
                              WHERE ug.[GroupID] = g.[GroupID] AND u.[UserName] LIKE @User));
GO
-- Users matching the LIKE patterns, in a group matching @Group when it is not '%'.
CREATE PROCEDURE [CustomUM].[GetSecurityUsers] @Name VARCHAR(200), @Description VARCHAR(200), @Email VARCHAR(200),
    @Manager VARCHAR(200), @Group VARCHAR(200), @DisplayName VARCHAR(200) = '%'
AS
SELECT DISTINCT u.[UserName] AS [UName], u.[UserDescription] AS [UDescription], u.[UserEmail] AS [UEmail],
       m.[UserName] AS [ManagerName], u.[DisplayName]
FROM [CustomUM].[User] u
LEFT JOIN [CustomUM].[User] m ON m.[UserID] = u.[ManagerID]
WHERE u.[UserName] LIKE @Name AND ISNULL(u.[UserDescription], '') LIKE @Description AND ISNULL(u.[UserEmail], '') LIKE @Email
  AND ISNULL(m.[UserName], '') LIKE @Manager AND ISNULL(u.[DisplayName], '') LIKE @DisplayName
  AND (@Group = '%' OR EXISTS (SELECT 1 FROM [CustomUM].[UserGroup] ug JOIN [CustomUM].[Group] g ON g.[GroupID] = ug.[GroupID]
                               WHERE ug.[UserID] = u.[UserID] AND g.[GroupName] LIKE @Group));
GO
CREATE PROCEDURE [CustomUM].[GetGroups] @GName VARCHAR(200)
AS
SELECT [GroupName] AS [Name], [GroupDescription] AS [Description] FROM [CustomUM].[Group] WHERE [GroupName] = @GName;
GO
CREATE PROCEDURE [CustomUM].[GetUsers] @UName VARCHAR(200)
AS
SELECT u.[UserID], u.[UserName], u.[UserDescription], u.[UserEmail], m.[UserName] AS [ManagerName], u.[DisplayName]
FROM [CustomUM].[User] u LEFT JOIN [CustomUM].[User] m ON m.[UserID] = u.[ManagerID]
WHERE u.[UserName] = @UName;
GO
-- The users that @UserID manages.
CREATE PROCEDURE [CustomUM].[GetManageUsers] @UserID INT
AS
SELECT [UserName] FROM [CustomUM].[User] WHERE [ManagerID] = @UserID;
GO
CREATE PROCEDURE [CustomUM].[GetManager] @UserName VARCHAR(200)
AS
SELECT m.[UserName] FROM [CustomUM].[User] u JOIN [CustomUM].[User] m ON m.[UserID] = u.[ManagerID] WHERE u.[UserName] = @UserName;
GO
-- One row for a known user: PasswordMatch is NULL when no hash is stored.
CREATE PROCEDURE [CustomUM].[GetLogin] @UName NVARCHAR(200), @Password NVARCHAR(200)
AS
SELECT [UserName], [AccountLocked],
       CASE WHEN [PasswordHash] IS NULL THEN NULL
            WHEN [AccountLocked] = 0 AND [PasswordHash] = HASHBYTES('SHA2_256', CONVERT(NVARCHAR(36), [PasswordSalt]) + @Password) THEN CAST(1 AS BIT)
            ELSE CAST(0 AS BIT) END AS [PasswordMatch]
FROM [CustomUM].[User] WHERE [UserName] = @UName;
GO
