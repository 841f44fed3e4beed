/*
 * Builds one raw T-SQL script that creates shared tables, a property-reading function and an error
 * procedure in the HostServer, Identity, Authorization, Badger and Utility schemas, seeds several
 * of the tables, and hands the script to the migration builder as a single SQL operation. Nearly
 * every object sits behind an OBJECT_ID check, so a database that already has it keeps it as is
 * and its seed rows are not inserted again. The script runs top to bottom: lookup tables and their
 * rows first, then the function, then the Identity table whose computed columns call that
 * function. GO lines split the script into batches where T-SQL needs a new one.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class Initialize : Migration
    {
        /// <summary>
        /// Takes the builder for the migration being applied and appends one SQL operation to it.
        /// It returns nothing and reads no other state. Each create is guarded, so the method can
        /// run against a database where some of these objects already exist without a create
        /// failing. A table that already exists is not altered to match the definitions here, and
        /// its seed rows are not added. The one object without a guard is the error procedure: it
        /// is dropped if present and recreated every time, because CREATE PROCEDURE has to start
        /// its own batch.
        /// </summary>
        private void CreateMissingDependantK2Objects(MigrationBuilder migrationBuilder)
        {
            // Seeded rows link to each other by GUID. Each SecurityLabel row names its auth and
            // role providers by SecurityProvider ID. Each GroupProvider row names both a label and
            // a provider. This script declares no foreign keys for these links, so the IDs must be
            // kept matching by hand. GetIdentityPropertyValue returns the value attribute of the
            // first item under the properties root whose name attribute matches, or NULL. The
            // function is schema-bound so that the persisted DisplayName and Email columns may
            // call it. It is created inside EXEC so the create can sit within IF, and it must
            // exist before the Identity table.
            String SQL = @"IF OBJECT_ID(N'[HostServer].[SecurityProvider]') IS NULL
BEGIN
	-- Create SecurityProvider table
    CREATE TABLE [HostServer].[SecurityProvider] 
    (
        [SecurityProviderID] UNIQUEIDENTIFIER NOT NULL,
        [ProviderClassName]  NVARCHAR (255)   NOT NULL
    );

    -- Populate SecurityProvider table
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('c7672c3c-ace2-44fd-ab2d-0f35baddb633','SourceCode.Security.Providers.SharePoint.GroupProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('6d571027-71aa-48ad-a43e-1e7ead123a5f','SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('0d06c275-c0ae-4e4a-a01b-29996ebf0820','SourceCode.Security.Providers.SalesforceProvider.SalesforceProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('5b1aacbc-9ab1-49e7-bef2-3db869b37eb2','SourceCode.Security.Providers.LdapProvider.Forms.Ldap')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('f2cd28b5-82d6-476f-a2a1-430a22410103','SourceCode.Security.Providers.SharePoint.RoleProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('a96e8763-df2f-49a2-857a-50bfbf35d2c7','SourceCode.Security.Providers.SharePoint.UserProfile.SecurityProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('6f1d6543-ce6e-4d39-bc81-57e896526e5b','SourceCode.Security.Providers.LdapProvider.Trusted.Ldap')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('b4b5d263-6c81-4dcd-a5fe-68e5ac838cdd','SourceCode.Hosting.SecurityProviders.SSPI')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('fc1848e6-23f5-49d8-8c48-9f7b197c80b7','SourceCode.Security.Providers.K2UMProvider.K2UMProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('ef4270d2-bf28-4805-bf90-cf7a6bb0d518','SourceCode.Security.Providers.SharePoint.OnlineProvider')
    INSERT INTO [HostServer].[SecurityProvider]
               ([SecurityProviderID],[ProviderClassName])
         VALUES
               ('0f083acd-f7f5-4ae8-bcc4-de240a6c81da','SourceCode.Security.Providers.SharePoint.SharePointProvider')
END;

IF OBJECT_ID(N'[HostServer].[Feature]') IS NULL
    BEGIN
        CREATE TABLE [HostServer].[Feature] (
	        [Id] [int] IDENTITY(1, 1) NOT NULL
	        ,[FeatureName] [nvarchar](128) NOT NULL
	        ,[DisplayName] [nvarchar](128) NOT NULL
	        ,[Description] [nvarchar](max) NULL
	        ,[IsActive] [bit] NOT NULL
	    );
    END;

IF OBJECT_ID(N'[HostServer].[UpdateHistory]') IS NULL
    BEGIN
        CREATE TABLE [HostServer].[UpdateHistory]
        (
	        [ID]                    [INT] IDENTITY(1,1) NOT NULL,
	        [UpdateName]            [NVARCHAR](MAX) NOT NULL,
	        [TFSNumber]             [NVARCHAR](MAX) NOT NULL,
	        [TicketNumber]          [NVARCHAR](MAX) NOT NULL,
	        [VersionOfK2Patched]    [NVARCHAR](MAX) NOT NULL,
	        [DateImplemented]       [NVARCHAR](100) NOT NULL,
	        [LogFile]               [NVARCHAR](MAX) NULL
        );
    END;

IF OBJECT_ID(N'[HostServer].[SecurityLabel]') IS NULL
BEGIN
	-- Create SecurityProvider table
    CREATE TABLE [HostServer].[SecurityLabel] 
    (
        [SecurityLabelID]        UNIQUEIDENTIFIER NOT NULL,
	    [SecurityLabelName]      NVARCHAR(255)	  NOT NULL,
        [AuthSecurityProviderID] UNIQUEIDENTIFIER NULL,
        [AuthInit]               XML              NULL,
        [RoleSecurityProviderID] UNIQUEIDENTIFIER NULL,
        [RoleInit]               XML              NULL,
        [DefaultLabel]           BIT              NULL
    );

    -- Populate SecurityProvider table
    INSERT INTO [HostServer].[SecurityLabel]
               ([SecurityLabelID]
               ,[SecurityLabelName]
               ,[AuthSecurityProviderID]
               ,[AuthInit]
               ,[RoleSecurityProviderID]
               ,[RoleInit]
               ,[DefaultLabel])
         VALUES
               ('FA4E4278-BFB1-4391-AA3E-18702B3C8FBD'
			    ,'CALRELIO'
			    ,'B4B5D263-6C81-4DCD-A5FE-68E5AC838CDD'
			    ,'<AuthInit><Domain>CORP</Domain></AuthInit>'
			    ,'FC1848E6-23F5-49D8-8C48-9F7B197C80B7'
			    ,'<roleprovider><init>ADCache=0;LDAPPath=LDAP://DC=CORP,DC=EXAMPLE;ResolveNestedGroups=False;IgnoreForeignPrincipals=False;IgnoreUserGroups=False;MultiDomain=False;OnlyUseSecurityGroups=False;DataSources=&lt;DataSources&gt;&lt;DataSource Path=""LDAP://DC=CORP,DC=EXAMPLE"" NetBiosName=""CORP"" /&gt;&lt;/DataSources&gt;;;</init><login /><implementation assembly=""ADUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"" type=""ADUM.K2UserManager2"" /><properties><user><property name=""Name"" type=""System.String"" /><property name=""Description"" type=""System.String"" /><property name=""Email"" type=""System.String"" /><property name=""Manager"" type=""System.String"" /><property name=""SipAccount"" type=""System.String"" /><property name=""ObjectSID"" type=""System.String"" /><property name=""DisplayName"" type=""System.String"" /><property name=""CommonName"" type=""System.String"" /><property name=""UserPrincipalName"" type=""System.String"" /></user><group><property name=""Name"" type=""System.String"" /><property name=""Description"" type=""System.String"" /><property name=""Email"" type=""System.String"" /></group></properties></roleprovider>'
			    ,1)
    INSERT INTO[HostServer].[SecurityLabel]
            ([SecurityLabelID]
              ,[SecurityLabelName]
              ,[AuthSecurityProviderID]
              ,[AuthInit]
              ,[RoleSecurityProviderID]
              ,[RoleInit]
              ,[DefaultLabel])
        VALUES
              ('B15C5356-EA7E-4186-AE96-2645B49477A5'
			    ,'Salesforce'
			    ,'0D06C275-C0AE-4E4A-A01B-29996EBF0820'
			    ,'<AuthInit />'
			    , NULL
			    , NULL
			    , NULL)
    INSERT INTO[HostServer].[SecurityLabel]
            ([SecurityLabelID]
              ,[SecurityLabelName]
              ,[AuthSecurityProviderID]
              ,[AuthInit]
              ,[RoleSecurityProviderID]
              ,[RoleInit]
              ,[DefaultLabel])
        VALUES
              ('E82741A6-4A79-4D35-B9DD-3658ADE87681'
			    ,'SP'
			    ,'F2CD28B5-82D6-476F-A2A1-430A22410103'
			    ,'<AuthInit />'
			    ,'F2CD28B5-82D6-476F-A2A1-430A22410103'
			    ,'<roleprovider />'
			    , NULL)
    INSERT INTO[HostServer].[SecurityLabel]
            ([SecurityLabelID]
              ,[SecurityLabelName]
              ,[AuthSecurityProviderID]
              ,[AuthInit]
              ,[RoleSecurityProviderID]
              ,[RoleInit]
              ,[DefaultLabel])
        VALUES
              ('3CEFBEDB-B74E-4C38-B1A0-DE0391E6CA0D'
			    ,'SHAREPOINT'
			    ,'EF4270D2-BF28-4805-BF90-CF7A6BB0D518'
			    ,'<AuthInit />'
			    ,'EF4270D2-BF28-4805-BF90-CF7A6BB0D518'
			    , NULL
			    , NULL)
    INSERT INTO[HostServer].[SecurityLabel]
            ([SecurityLabelID]
              ,[SecurityLabelName]
              ,[AuthSecurityProviderID]
              ,[AuthInit]
              ,[RoleSecurityProviderID]
              ,[RoleInit]
              ,[DefaultLabel])
        VALUES
              ('8E8D5221-EE89-4CD7-99DA-FCFCDF64ABDB'
			    ,'K2SQL'
			    ,'FC1848E6-23F5-49D8-8C48-9F7B197C80B7'
			    ,'<AuthInit><init /><login /><implementation assembly=""SQLUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"" type=""SQLUM.K2UserManager"" /></AuthInit>'
			    ,'FC1848E6-23F5-49D8-8C48-9F7B197C80B7'
			    ,'<roleprovider><init /><login /><implementation assembly=""SQLUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"" type=""SQLUM.K2UserManager"" /><properties><user><property name=""Name"" type=""System.String"" /><property name=""Description"" type=""System.String"" /><property name=""Email"" type=""System.String"" /><property name=""Manager"" type=""System.String"" /><property name=""DisplayName"" type=""System.String"" /></user><group><property name=""Name"" type=""System.String"" /><property name=""Description"" type=""System.String"" /><property name=""Email"" type=""System.String"" /></group></properties></roleprovider>'
			    , NULL)
    INSERT INTO[HostServer].[SecurityLabel]
            ([SecurityLabelID]
              ,[SecurityLabelName]
              ,[AuthSecurityProviderID]
              ,[AuthInit]
              ,[RoleSecurityProviderID]
              ,[RoleInit]
              ,[DefaultLabel])
        VALUES
              ('DCD3BC09-CAC4-4D84-8FB5-B3D3890F3FAD'
			    ,'AAD'
			    ,'6D571027-71AA-48AD-A43E-1E7EAD123A5F'
			    ,'<AuthInit><OAuthResourceID>312e013c-e1d0-440c-8f2b-bac8eafb5e8c</OAuthResourceID><OAuthResourceAudience>https://graph.windows.net</OAuthResourceAudience><ClientID>00000000-0000-0000-0000-000000000000</ClientID></AuthInit>'
			    ,'6D571027-71AA-48AD-A43E-1E7EAD123A5F'
			    ,'<RoleInit><OAuthResourceID>312e013c-e1d0-440c-8f2b-bac8eafb5e8c</OAuthResourceID><OAuthResourceAudience>https://graph.windows.net</OAuthResourceAudience></RoleInit>'
			    , NULL)
END;

-- Create GroupProvider table
IF OBJECT_ID(N'[HostServer].[GroupProvider]') IS NULL
BEGIN
    CREATE TABLE [HostServer].[GroupProvider] 
    (
        [GroupProviderID]    UNIQUEIDENTIFIER NOT NULL,
        [SecurityLabelID]    UNIQUEIDENTIFIER NOT NULL,
        [SecurityProviderID] UNIQUEIDENTIFIER NOT NULL,
        [Name]               NVARCHAR (255)   NULL,
        [Init]               XML              NULL
    );


    -- Populate SecurityProvider table
    INSERT INTO [HostServer].[GroupProvider]
               ([GroupProviderID]
               ,[SecurityLabelID]
               ,[SecurityProviderID]
               ,[Name]
               ,[Init])
         VALUES
               ('FF4D9ED2-C6FB-45E1-A991-1E58B24B76F1'
               ,'FA4E4278-BFB1-4391-AA3E-18702B3C8FBD'
               ,'0F083ACD-F7F5-4AE8-BCC4-DE240A6C81DA'
               ,'*'
               ,'<init><label name=""SP"" /></init>')
    INSERT INTO [HostServer].[GroupProvider]
               ([GroupProviderID]
               ,[SecurityLabelID]
               ,[SecurityProviderID]
               ,[Name]
               ,[Init])
         VALUES
               ('FF0F5465-7D78-4797-AE33-3C4F8E086AC4'
               ,'DCD3BC09-CAC4-4D84-8FB5-B3D3890F3FAD'
               ,'0F083ACD-F7F5-4AE8-BCC4-DE240A6C81DA'
               ,'*'
               ,'<init><label name=""SP"" /></init>')
    INSERT INTO [HostServer].[GroupProvider]
               ([GroupProviderID]
               ,[SecurityLabelID]
               ,[SecurityProviderID]
               ,[Name]
               ,[Init])
         VALUES
               ('10705140-1181-4C66-BF4B-3FC6DCFCEC91'
               ,'E82741A6-4A79-4D35-B9DD-3658ADE87681'
               ,'C7672C3C-ACE2-44FD-AB2D-0F35BADDB633'
               ,'Tenant Apps'
               ,'<init><server name=""https://portal.example/sites/apps"" label=""SP"" oAuthResourceId=""312e013c-e1d0-440c-8f2b-bac8eafb5e8c"" oAuthResourceAudience=""https://portal.example"" spVersion=""15"" isOnline=""true"" serviceTimeOut=""120000"" /></init>')
    INSERT INTO [HostServer].[GroupProvider]
               ([GroupProviderID]
               ,[SecurityLabelID]
               ,[SecurityProviderID]
               ,[Name]
               ,[Init])
         VALUES
               ('10705140-1181-4C66-BF4B-3FC6DCFCEC91'
               ,'E82741A6-4A79-4D35-B9DD-3658ADE87681'
               ,'C7672C3C-ACE2-44FD-AB2D-0F35BADDB633'
               ,'Dev Team'
               ,'<init><server name=""https://portal.example/sites/dev"" label=""SP"" oAuthResourceId=""312e013c-e1d0-440c-8f2b-bac8eafb5e8c"" oAuthResourceAudience=""https://portal.example"" spVersion=""15"" isOnline=""true"" serviceTimeOut=""120000"" /></init>')
END;
GO
--Create [Identity].[GetIdentityPropertyValue] function

IF OBJECT_ID('[Identity].[GetIdentityPropertyValue]', 'FN') IS NULL
BEGIN
	EXEC
	('
		CREATE FUNCTION [Identity].[GetIdentityPropertyValue]
		(
			@Properties XML,
			@Name NVARCHAR(128)
		)
		RETURNS NVARCHAR(128)
		WITH SCHEMABINDING
		AS BEGIN
			RETURN @Properties.value(N''(/*[local-name()=""properties""]/*[local-name()=""item""][@name=sql:variable(""@Name"")])[1]/@value'', N''NVARCHAR(128)'');
        END;
    ')
END

GO
            -- Create Identity table
IF OBJECT_ID(N'[Identity].[Identity]') IS NULL
BEGIN
    CREATE TABLE [Identity].[Identity] 
    (
		    [ID]				    INT IDENTITY(1, 1) NOT NULL,  
		    [FQN]				    NVARCHAR(448) NOT NULL,
		    [Name]				    NVARCHAR(426) NOT NULL,
		    [Label]				    NVARCHAR(20) NOT NULL,
		    [Type]				    TINYINT NOT NULL,
		    [Enabled]			    BIT NOT NULL,
		    [Properties]		    XML NULL,
		    [ExpireOn]			    DATETIME NOT NULL,
		    [ExpireInterval]	    INT NOT NULL,
		    [Resolved]			    BIT NOT NULL, 
		    [ContainersResolved]    BIT NOT NULL, 
		    [ContainersExpireOn]    DATETIME NOT NULL,
		    [MembersResolved]	    BIT NOT NULL, 
		    [MembersExpireOn]	    DATETIME NOT NULL,
		    [Dynamic]			    BIT NOT NULL,
		    [ProviderData]		    NVARCHAR(MAX) NULL,
		    [AuthorizationGuid]	    UNIQUEIDENTIFIER NOT NULL
								    CONSTRAINT [DF_Identity_Identity_AuthorizationGuid] 
								    DEFAULT (NEWSEQUENTIALID()),
		    [ServerID]			    INT NOT NULL 
								    CONSTRAINT [DF_Identity_Identity_ServerID] 
								    DEFAULT (0),
		    [ContainerServerID]	    INT NOT NULL 
								    CONSTRAINT [DF_Identity_Identity_ContainerServerID] 
								    DEFAULT (0),
		    [MemberServerID]	    INT NOT NULL 
								    CONSTRAINT [DF_Identity_Identity_MemberServerID] 
								    DEFAULT (0),
            [DisplayName]		    AS COALESCE([Identity].[GetIdentityPropertyValue]([Properties],'DisplayName'), [FQN]) 
									PERSISTED,
		    [Email]				    AS [Identity].[GetIdentityPropertyValue]([Properties],'Email')
									PERSISTED,
		    [ProviderInstanceID]    INT NULL,
		    [HashKey]			    BIGINT NULL,
		    [LastModifiedUtc]	    DATETIME NOT NULL
								    CONSTRAINT [DF_Identity_Identity_LastModifiedUtc] 
								    DEFAULT (GETUTCDATE())
    );

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [DF_Identity_Identity_Dynamic] 
	    DEFAULT (0) 
	    FOR [Dynamic];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [DF_Identity_Identity_Enabled] 
	    DEFAULT (1) 
	    FOR [Enabled];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [CK_Identity_Identity_FQN] 
	    CHECK  ((NULLIF(LTRIM(RTRIM([FQN])), N'') IS NOT NULL));

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [CK_Identity_Identity_Name] 
	    CHECK ((NULLIF(LTRIM(RTRIM([Name])), N'') IS NOT NULL));

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [CK_Identity_Identity_Type] 
	    CHECK (([Type]>=(1) AND [Type]<(4)));

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [CK_Identity_Name_Label_FQN] 
	    CHECK (([Label] <> N'' AND [Label] + N':' + [Name] = [FQN]) OR  ([Label] = N'' AND [Name] = [FQN]));

    ALTER TABLE [Identity].[Identity]
       ADD CONSTRAINT [DF_Identity_Identity_ContainersExpireOn] 
       DEFAULT (GETDATE())
       FOR [ContainersExpireOn];

    ALTER TABLE [Identity].[Identity]
       ADD CONSTRAINT [DF_Identity_Identity_ContainersResolved] 
       DEFAULT (0)
       FOR [ContainersResolved];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [DF_Identity_Identity_ExpireInterval] 
	    DEFAULT (600) 
	    FOR [ExpireInterval];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [DF_Identity_Identity_ExpireOn] 
	    DEFAULT (GETDATE()) 
	    FOR [ExpireOn];

    ALTER TABLE [Identity].[Identity]
       ADD CONSTRAINT [DF_Identity_Identity_MembersExpireOn] 
       DEFAULT (GETDATE())
       FOR [MembersExpireOn];

    ALTER TABLE [Identity].[Identity]
       ADD CONSTRAINT [DF_Identity_Identity_MembersResolved] 
       DEFAULT (0)
       FOR [MembersResolved];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [DF_Identity_Identity_Resolved] 
	    DEFAULT (0) 
	    FOR [Resolved];

    ALTER TABLE [Identity].[Identity]
	    ADD CONSTRAINT [PK_Identity_Identity] 
	    PRIMARY KEY CLUSTERED ([ID])
	    WITH (IGNORE_DUP_KEY = ON);

    CREATE UNIQUE NONCLUSTERED INDEX [IX_Identity_Identity_AuthorizationGuid]
	    ON [Identity].[Identity] ([AuthorizationGuid]);

    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_Dynamic]
	    ON [Identity].[Identity] ([Dynamic])
	    INCLUDE ([FQN], [Type]);

    CREATE UNIQUE NONCLUSTERED INDEX [UX_Identity_Identity_FQN_Type]
	    ON [Identity].[Identity]([FQN], [Type]) 
	    --ON [DEFAULT];

    -- Alex 2013-10-28: Fixed name
    CREATE UNIQUE NONCLUSTERED INDEX [UX_Identity_Identity_Label_Name_Type] 
	    ON [Identity].[Identity] ([Label], [Name], [Type])
	    --ON [DEFAULT];

    -- Alex 2013-11-05: New
    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_ServerID] 
	    ON [Identity].[Identity] ([ServerID]);

    -- Alex 2013-11-05: New
    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_ContainerServerID] 
	    ON [Identity].[Identity] ([ContainerServerID]);

    -- Alex 2013-11-05: New
    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_MemberServerID] 
	    ON [Identity].[Identity] ([MemberServerID]);

    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_ProviderInstanceID_HashKey]
	    ON [Identity].[Identity] ([ProviderInstanceID], [HashKey]);

    -- Sam 2018-07-03: Add indexes for default search columns
    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_Label_Type_Enabled_Resolved_DisplayName] 
	    ON [Identity].[Identity]
    (
	    [Label] ASC,
	    [Type] ASC,
	    [Enabled] ASC,
	    [Resolved] ASC,
	    [DisplayName] ASC
    );

    CREATE NONCLUSTERED INDEX [IX_Identity_Identity_Label_Type_Enabled_Resolved_Email] 
	    ON [Identity].[Identity]
    (
	    [Label] ASC,
	    [Type] ASC,
	    [Enabled] ASC,
	    [Resolved] ASC,
	    [Email] ASC
    );

END;

-- Create IdentityMember table
IF OBJECT_ID(N'[Identity].[IdentityMember]') IS NULL
BEGIN
    CREATE TABLE [Identity].[IdentityMember] 
    (
        [ContainerID]		INT							    NOT NULL,
        [MemberID]			INT							    NOT NULL
							CONSTRAINT [PK_Identity_IdentityMember] 
								PRIMARY KEY CLUSTERED ([ContainerID], [MemberID]) 
								WITH (IGNORE_DUP_KEY = ON),
        [LastModified]		DATETIME					    NOT NULL,
	    [ServerID]			INT							    NOT NULL 
						    CONSTRAINT [DF_Identity_IdentityMember_ServerID] 
							    DEFAULT (0),
	    [TransactionID]		UNIQUEIDENTIFIER			    NOT NULL 
						    CONSTRAINT [DF_Identity_IdentityMember_TransactionID] 
							    DEFAULT (0x0)
    );
END;

IF OBJECT_ID(N'[Identity].[CacheConfiguration]') IS NULL
BEGIN
    CREATE TABLE [Identity].[CacheConfiguration]
    (
	    [Name]			NVARCHAR(128) NOT NULL,
	    [Value]			NVARCHAR(MAX)
    );

    ALTER TABLE [Identity].[CacheConfiguration]
	    ADD CONSTRAINT [PK_Identity_CacheConfiguration] 
	    PRIMARY KEY CLUSTERED ([Name]);
    
	INSERT INTO [Identity].[CacheConfiguration] ([Name],[Value]) VALUES ('ResolvingEnabled','true')
END;

-- Create OAuthResource table
IF OBJECT_ID(N'[Authorization].[OAuthResource]') IS NULL
BEGIN
    CREATE TABLE [Authorization].[OAuthResource]
    (
	    CONSTRAINT [PK_Authorization_OAuthResource] 
		    PRIMARY KEY CLUSTERED ([ResourceID]),
		    --ON [DEFAULT],

	    [ResourceID]			                UNIQUEIDENTIFIER NOT NULL
							                	    CONSTRAINT [DF_Authorization_OAuthResource_ResourceID] 
							                		    DEFAULT (NEWID()),
	    [ResourceType]			                NVARCHAR(100) NOT NULL,
	    [Name]					                NVARCHAR(100) NOT NULL,
	    [AuthorizationEndpoint]                 NVARCHAR(2000) NOT NULL,
	    [TokenEndpoint]			                NVARCHAR(2000) NOT NULL,
        [RefreshTokenEndpoint]	                NVARCHAR(2000) NULL,
        [MetadataEndpoint]		                NVARCHAR(2000) NULL,
	    [UseHostServerAuthorizationEndpoint]    BIT NOT NULL
								                    CONSTRAINT [DF_Authorization_OAuthResource_UseHostServerAuthorizationEndpoint] 
									                    DEFAULT (0)
    );

    -- Populate OAuthResource table
    INSERT INTO [Authorization].[OAuthResource]
               ([ResourceID]
               ,[ResourceType]
               ,[Name]
               ,[AuthorizationEndpoint]
               ,[TokenEndpoint]
               ,[RefreshTokenEndpoint]
               ,[MetadataEndpoint]
               ,[UseHostServerAuthorizationEndpoint])
         VALUES
               ('312E013C-E1D0-440C-8F2B-BAC8EAFB5E8C'
               ,'Microsoft Online AppOnly'
               ,'MSOA - YOUR_TENANT_ID'
               ,'https://trust.example/YOUR_TENANT_ID/authorize/oauth/2/request'
               ,'https://trust.example/YOUR_TENANT_ID/token/oauth/2'
               ,''
               ,''
               ,1)
END;

-- Create RoleMember table
IF OBJECT_ID(N'[Authorization].[RoleMember]') IS NULL
BEGIN
    CREATE TABLE [Authorization].[RoleMember] (
	     [ID] INT IDENTITY(1,1) NOT NULL
	    ,[RoleID] INT NOT NULL
	    ,[FQN] NVARCHAR(448) NOT NULL
	    ,[Type] TINYINT NOT NULL);
END;

-- Create Role table
IF OBJECT_ID(N'[Authorization].[Role]') IS NULL
BEGIN
    CREATE TABLE [Authorization].[Role] (
	    [ID] INT IDENTITY(1,1) NOT NULL,
	    [Guid] UNIQUEIDENTIFIER NOT NULL,
	    [Name] NVARCHAR(448) NOT NULL,
	    [DisplayName] NVARCHAR(128) NOT NULL,
	    [Description] NVARCHAR(255) NULL,
	    [CreatedBy] NVARCHAR(448) NOT NULL,
	    [CreatedDateUTC] DATETIME NOT NULL,
	    [ModifiedBy] NVARCHAR(448) NOT NULL,
	    [ModifiedDateUTC] DATETIME NOT NULL);
END;

-- Create RegisteredInstance table
IF OBJECT_ID(N'[Badger].[RegisteredInstance]') IS NULL
BEGIN
    CREATE TABLE [Badger].[RegisteredInstance](
	[ID] [int] IDENTITY(1,1) NOT NULL,
	[ProviderName] [nvarchar](20) NOT NULL,
	[ProviderType] [tinyint] NOT NULL,
	[Name] [nvarchar](50) NOT NULL,
	[Status] [tinyint] NOT NULL,
	[LastModifiedDateUtc] [datetime] NOT NULL,
	[LastModified] [timestamp] NOT NULL);
END;

-- Create ErrorRethrow sproc
IF OBJECT_ID(N'[Utility].[ErrorRethrow]') IS NOT NULL
BEGIN
	DROP PROCEDURE [Utility].[ErrorRethrow]
END;
GO

CREATE PROCEDURE [Utility].[ErrorRethrow]
    AS BEGIN
	    SET NOCOUNT ON;

	    -- Return if there is no error information to retrieve.
	    IF ERROR_NUMBER() IS NULL
		    RETURN;

	    -- Declare variables for error-handling information
	    DECLARE 
		    @ErrorMessage    NVARCHAR(4000),
		    @ErrorNumber     INT,
		    @ErrorSeverity   INT,
		    @ErrorState      INT,
		    @ErrorLine       INT,
		    @ErrorProcedure  NVARCHAR(200);

	    -- Assign variables to error-handling functions that 
	    -- capture information for RAISERROR.
	    SELECT 
		    @ErrorNumber = ERROR_NUMBER(),
		    @ErrorSeverity = ERROR_SEVERITY(),
		    @ErrorState = ERROR_STATE(),
		    @ErrorLine = ERROR_LINE(),
		    @ErrorProcedure = ISNULL(ERROR_PROCEDURE(), '-');

	    -- Build the message string that will contain original
	    -- error information.
	    IF @ErrorNumber = 50000
		    SELECT @ErrorMessage = ERROR_MESSAGE();
	    ELSE
		    SELECT @ErrorMessage = N'Error %d, Level %d, State %d, Procedure %s, Line %d' + ERROR_MESSAGE();

	    -- Raise an error: msg_str parameter of RAISERROR will contain
	    -- the original error information.
	    RAISERROR 
	    (
		    @ErrorMessage, 
		    @ErrorSeverity, 
		    1,               
		    @ErrorNumber,    -- parameter: original error number.
		    @ErrorSeverity,  -- parameter: original error severity.
		    @ErrorState,     -- parameter: original error state.
		    @ErrorProcedure, -- parameter: original error procedure name.
		    @ErrorLine       -- parameter: original error line number.
	    );

	    SET NOCOUNT OFF;
    END;";

            // Adds the whole script as a single raw SQL operation that runs when the migration is
            // applied. The Identity checks tie FQN to Label and Name. With Label 'SP' and Name
            // 'user1', FQN must be 'SP:user1'; with an empty Label, FQN must equal Name. Type must
            // be 1, 2 or 3. IGNORE_DUP_KEY on the Identity and IdentityMember keys makes a
            // duplicate insert drop that row with a warning instead of failing. ErrorRethrow
            // returns quietly when no error is in scope. It keeps messages raised with number
            // 50000 unchanged and prefixes any other message with the original number, severity,
            // state, procedure ('-' if none) and line.
            migrationBuilder.Sql(SQL);
        }
    }
}
