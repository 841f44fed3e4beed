/*
 * Exposes a list service object that reads app records from the host server database and returns
 * them as UILists rows. Callers set filter values on the instance properties, and each list method
 * reads them from there. Each method builds connection settings from the HostServerDB connection
 * string, runs one SQL query and maps every DataRow to a new UILists instance. Query column
 * aliases are built with nameof of the properties, so the SQL output names and the row lookups
 * change together when a property is renamed. GetRegisteredApps reads only the App Framework
 * tables, while GetAllApps unions App Wizard headers with registered apps not already linked to a
 * header.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Each property here doubles as a filter input, read by the list methods from this instance,
    /// and as an output field on the new instances they return.
    /// </summary>
    [ServiceObject("AppWizardUILists", "User Interface Lists", "Lists combining data from App Wizard and App Framework for landing form lists.")]
	public class UILists
	{
		/// <summary>
		/// Backing fields for the exposed properties. The nullable ones hold columns that can come
		/// back as database NULL, and they stay null unless the mapping code finds a non-empty
		/// value.
		/// </summary>
		private Guid _appId;
		private Guid? _registeredAppId;
		private string _appName;
		private string _appNamespace;
		private Guid _formTypeId;
		private string _landingFormDisplayName;
		private string _landingFormSystemName;
		private string _appType;
		private Guid? _appTypeId;
		private string _description;
		private bool _isFullUrl;
		private int? _processInstanceId;
		private DateTime _createdOn;
		private string _createdByUniqueName;
		private string _createdByDisplayName;
		private string _status;

		/// <summary>
		/// Each result row is built with this constructor plus an object initializer, so every
		/// property the query does not fill keeps its default value.
		/// </summary>
		public UILists() { }

		[Property("AppId", SoType.Guid, "App Id", "Application ID to retrieve data for")]
		public Guid AppId
		{
			get { return _appId; }
			set { _appId = value; }
		}

		[Property("RegisteredAppId", SoType.Guid, "Registered App ID", "Application ID as registered in the App Framework")]
		public Guid? RegisteredAppId
		{
			get { return _registeredAppId; }
			set { _registeredAppId = value; }
		}

		[Property("AppName", SoType.Text, "App Name", "Display name of the App")]
		public string AppName
		{
			get { return _appName; }
			set { _appName = value; }
		}

		[Property("AppType", SoType.Text, "App Type", "Type of the App")]
		public string AppType
		{
			get { return _appType; }
			set { _appType = value; }
		}

		[Property("AppNamespace", SoType.Text, "App Namespace", "Application namespace")]
		public string AppNamespace
		{
			get { return _appNamespace; }
			set { _appNamespace = value; }
		}

		[Property("Description", SoType.Memo, "Description", "Application Description")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Property("CreatedOn", SoType.DateTime, "Created On", "Creation Date of the App")]
		public DateTime CreatedOn
		{
			get { return _createdOn; }
			set { _createdOn = value; }
		}

		[Property("AppTypeId", SoType.Guid, "App Type Id", "App type identifier")]
		public Guid? AppTypeId
		{
			get { return _appTypeId; }
			set { _appTypeId = value; }
		}

		[Property("FormTypeId", SoType.Guid, "Form Type Id", "Form type identifier")]
		public Guid FormTypeId
		{
			get { return _formTypeId; }
			set { _formTypeId = value; }
		}

		[Property("LandingFormDisplayName", SoType.Text, "Landing Form Display Name", "App Landing form display name")]
		public string LandingFormDisplayName
		{
			get { return _landingFormDisplayName; }
			set { _landingFormDisplayName = value; }
		}

		[Property("LandingFormSystemName", SoType.Text, "Landing Form System Name", "App Landing form system name")]
		public string LandingFormSystemName
		{
			get { return _landingFormSystemName; }
			set { _landingFormSystemName = value; }
		}

		[Property("IsFullURL", SoType.YesNo, "Is Full URL", "Is App Landing form a full URL")]
		public bool IsFullURL
		{
			get { return _isFullUrl; }
			set { _isFullUrl = value; }
		}

		[Property("CreatedByUniqueName", SoType.Text, "Created By Unique Name", "Unique name of user who created or installed the app")]
		public string CreatedByUniqueName
		{
			get { return _createdByUniqueName; }
			set { _createdByUniqueName = value; }
		}

		[Property("CreatedByDisplayName", SoType.Text, "Created By Display Name", "Display name of user who created or installed the app")]
		public string CreatedByDisplayName
		{
			get { return _createdByDisplayName; }
			set { _createdByDisplayName = value; }
		}

		[Property("Status", SoType.Text, "Status", "Status of the App")]
		public string Status
		{
			get { return _status; }
			set { _status = value; }
		}

		[Property("ProcessInstanceId", SoType.Number, "Process Instance Id", "Process Instance Id of creation process")]
		public int? ProcessInstanceId
		{
			get { return _processInstanceId; }
			set { _processInstanceId = value; }
		}

        /// <summary>
        /// FormTypeId is both the only input and required. AppId, AppType, Status and the creator
        /// fields are not returned and stay at their defaults on each row.
        /// </summary>
        [Method("GetRegisteredApps", MethodType.List, "Get Registered Apps", "Get all apps, generated or installed, from the app framework",
            new[] { "FormTypeId" }, //input parameters
            new[] { "FormTypeId" }, // required input parameters
            new[] { "RegisteredAppId", "AppNamespace", "AppName", "Description", "CreatedOn", "AppTypeId", // property names being returned
                "LandingFormDisplayName", "LandingFormSystemName", "IsFullURL" })] // List of associated smart fields
        public List<UILists> GetRegisteredApps()
		{
            List<UILists> returnVal = new List<UILists>();

            // If the HostServerDB entry is missing from configuration, the ConnectionStrings
            // indexer returns null and reading ConnectionString throws before any query runs.
            DacSettings settings = new DacSettings
            {
                ConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString,
                CommandTimeout = Constants.CommandTimeout,
                UseThreadUserForConnection = true
            };
            // The inner join keeps only apps that have at least one non-deleted form of the
            // requested type. An app with two such forms yields two rows. The parameter is cast so
            // the FormTypeID column is compared with the GUID as 36-character text. Rows are
            // sorted by app name.
            string sql = @"SELECT " +
                            $"a.[ID] [{nameof(RegisteredAppId)}], " +
                            $"a.[App_Namespace] [{nameof(AppNamespace)}], " +
                            $"a.[App_Name] [{nameof(AppName)}], " +
                            $"a.[Description] [{nameof(Description)}], " +
                            $"a.[CreatedOn] [{nameof(CreatedOn)}], " +
                            $"a.[AppTypeID] [{nameof(AppTypeId)}], " +
                            $"af.[DisplayName] [{nameof(LandingFormDisplayName)}], " +
                            $"af.[SystemName] [{nameof(LandingFormSystemName)}], " +
                            $"af.[IsFullURL] [{nameof(IsFullURL)}] " +
                        @"FROM " +
                            @"[dbo].[com_K2_App_Framework_Core_SmartObject_RegisteredApp] a " +
                                "INNER JOIN " +
                            @"[dbo].[com_K2_App_Framework_Core_SmartObject_RegisteredAppForm] af " +
                                    "ON " +
                                @"a.ID = af.RegisteredAppID " +
                        @"WHERE " +
                            @"af.FormTypeID = CAST(@FormTypeId AS VARCHAR(36)) AND " +
                            @"a.[IsDeleted] = 0 AND " +
                            @"af.[IsDeleted] = 0 " +
                        @"ORDER BY " +
                            @"a.[App_Name] ASC; ";
            // The using block disposes the Dac once all rows are read. The name/value pair after
            // the SQL carries the instance's FormTypeId under the same name as the @FormTypeId
            // placeholder.
            using (Dac dac = settings.Create())
			{
                foreach (DataRow row in dac.ExecuteDataTable(CommandType.Text, sql, nameof(FormTypeId), FormTypeId).Rows)
                {
                    // Values come back as text and are parsed again. DateTime.Parse reads with the
                    // current culture, which is the same culture ToString wrote with. bool.Parse
                    // accepts only True or False text and throws on anything else.
                    UILists formattedRow = new UILists
                    {
                        RegisteredAppId = Guid.Parse(row[nameof(RegisteredAppId)].ToString()),
                        AppNamespace = row[nameof(AppNamespace)].ToString(),
                        AppName = row[nameof(AppName)].ToString(),
                        Description = row[nameof(Description)].ToString(),
                        CreatedOn = DateTime.Parse(row[nameof(CreatedOn)].ToString()),
                        LandingFormDisplayName = row[nameof(LandingFormDisplayName)].ToString(),
                        LandingFormSystemName = row[nameof(LandingFormSystemName)].ToString(),
                        IsFullURL = bool.Parse(row[nameof(IsFullURL)].ToString())
                    };
                    // A NULL column comes back as DBNull, whose ToString is empty. This length
                    // check leaves AppTypeId null instead of letting Guid.Parse throw on an empty
                    // string.
                    if (row[nameof(AppTypeId)].ToString().Length > 0)
                    {
                        formattedRow.AppTypeId = Guid.Parse(row[nameof(AppTypeId)].ToString());
                    }

                    returnVal.Add(formattedRow);
                }
            }

            // Returns an empty list, not null, when no row matches.
            return returnVal;
		}

        /// <summary>
        /// Filters come from CreatedByUniqueName and Status on the instance. When either is null,
        /// the SQL skips that filter, so with both null every non-deleted app from both sources is
        /// listed.
        /// </summary>
        [Method("GetAllApps", MethodType.List, "Get All Apps", "Get all apps regardless of state and source",
            new string[] { }, //input parameters
            new[] { "CreatedByUniqueName", "Status" }, // required input parameters
            new[] {
                "AppId",
                "AppName",
                "AppType",
                "CreatedOn",
                "CreatedByUniqueName",
                "CreatedByDisplayName",
                "Status",
                "LandingFormSystemName",
                "IsFullURL",
                "ProcessInstanceId",
                "AppTypeId",
                "RegisteredAppId"
            })] // List of associated smart fields
        public List<UILists> GetAllApps()
		{
            // Filled in the order the SQL's ORDER BY returns rows.
            List<UILists> returnVal = new List<UILists>();

            DacSettings settings = new DacSettings
            {
                ConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString,
                CommandTimeout = Constants.CommandTimeout,
                UseThreadUserForConnection = true
            };
            // The declared variable stays NULL unless Status is given and differs from
            // 'Generated', and only the second branch compares a.[ID] with it. For example, Status
            // 'Generated' leaves it NULL, so installed apps are listed next to generated ones.
            // Status 'Installed' sets it, and the second branch is then narrowed by that
            // comparison. The first branch always excludes headers whose Stage is 'Delete'.
            string sql = @"DECLARE @SmartStarterStatus AS NVARCHAR(150) " +
                              @"IF(NOT @Status IS NULL " +
                               @"AND @Status <> 'Generated') BEGIN SET @SmartStarterStatus = " +
                                @"'00000000-0000-0000-0000-000000000000' END " +
                            @"SELECT " +
                                $"   [ApplicationHeaderID] [{nameof(AppId)}], " +
                                $"   [Name] [{nameof(AppName)}], " +
                                $"   'App Wizard' [{nameof(AppType)}], " +
                                $"   [CreatedOn] [{nameof(CreatedOn)}], " +
                                $"   [CreatedByDisplayName] [{nameof(CreatedByDisplayName)}], " +
                                $"   [CreatedByUniqueName] [{nameof(CreatedByUniqueName)}], " +
                                $"   [Stage] [{nameof(Status)}], " +
                                $"   [ProcessInstanceID] [{nameof(ProcessInstanceId)}], " +
                                $"   [LandingURL] [{nameof(LandingFormSystemName)}], " +
                                $"   '0' [{nameof(IsFullURL)}], " +
                                $"   [ApplicationTypeID] [{nameof(AppTypeId)}], " +
                                $"   [RegisteredAppID] [{nameof(RegisteredAppId)}] " +
                            @"FROM " +
                                @"   [AppWizard].[ApplicationHeader] " +
                            @"WHERE " +
                                @"   (@CreatedByUniqueName IS NULL " +
                                    @"OR " +
                                    @"[CreatedByUniqueName] = @CreatedByUniqueName) " +
                                    @"AND " +
                                    @"(@Status IS NULL " +
                                    @"OR " +
                                    @"[Stage] = @Status) " +
                                @"   AND " +
                                @"   ([Stage] <> 'Delete') " +
                                @"   UNION " +
                                @"   SELECT " +
                                $"   a.[ID] [{nameof(AppId)}], " +
                                $"   a.[App_Name] [{nameof(AppName)}], " +
                                $"   'SmartStarter' [{nameof(Type)}], " +
                                $"   a.[CreatedOn] [{nameof(CreatedOn)}], " +
                                $"   a.[CreatedByDisplayName] [{nameof(CreatedByDisplayName)}], " +
                                $"   a.[CreatedByUniqueName] [{nameof(CreatedByUniqueName)}], " +
                                $"   'Installed' [{nameof(Status)}], " +
                                $"   NULL [{nameof(ProcessInstanceId)}], " +
                                $"   af.[FormNameOrURL] [{nameof(LandingFormSystemName)}], " +
                                $"   [IsFullURL] [{nameof(IsFullURL)}], " +
                                $"   NULL [{nameof(AppType)}], " +
                                $"   a.[ID] [{nameof(RegisteredAppId)}] " +
                            @"FROM " +
                                @"   [dbo].[com_K2_App_Framework_Core_SmartObject_RegisteredApp] a " +
                                    @"INNER JOIN " +
                                @"   [dbo].[com_K2_App_Framework_Core_SmartObject_RegisteredAppForm] af " +
                                        @"ON " +
                                    @" a.[ID] = af.[RegisteredAppID] " +
                            @"WHERE " +
                                "    (@CreatedByUniqueName IS NULL " +
                                "        OR " +
                                "    a.[CreatedByUniqueName] = @CreatedByUniqueName) AND " +
                                "    (@SmartStarterStatus IS NULL " +
                                "        OR " +
                                "    a.[ID] = @SmartStarterStatus) AND " +
                                @"    af.FormTypeID = '87558FB8-490C-4033-BA39-A0180766DC2F' AND " +
                            @"   a.[ID] NOT IN " +
                            @"        ( " +
                            @"            SELECT " +
                            @"                [RegisteredAppID] " +
                            @"            FROM " +
                            @"                [AppWizard].[ApplicationHeader] " +
                            @"            WHERE " +
                            @"                 [RegisteredAppID] IS NOT NULL " +
                            @"        ) AND " +
                            @"    a.[IsDeleted] = 0 " +
                            @"ORDER BY [AppName]; ";
            // Disposed after reading. Both filters are passed as name/value pairs whose names
            // match @CreatedByUniqueName and @Status in the SQL.
            using (Dac dac = settings.Create())
            {
                // The unioned result takes its column names from the first SELECT, so each value
                // in the second branch lands by position, not by its own alias. UNION also drops
                // rows that are identical in every column.
                foreach (DataRow row in dac.ExecuteDataTable(CommandType.Text, sql, nameof(CreatedByUniqueName), CreatedByUniqueName,
                    nameof(Status), Status).Rows)
                {
                    // AppType is 'App Wizard' for header rows and 'SmartStarter' for
                    // registered-app rows. Status for registered-app rows is always 'Installed'.
                    UILists formattedRow = new UILists
                    {
                        AppId = Guid.Parse(row[nameof(AppId)].ToString()),
                        AppName = row[nameof(AppName)].ToString(),
                        AppType = row[nameof(AppType)].ToString(),
                        CreatedOn = DateTime.Parse(row[nameof(CreatedOn)].ToString()),
                        CreatedByUniqueName = row[nameof(CreatedByUniqueName)].ToString(),
                        CreatedByDisplayName = row[nameof(CreatedByDisplayName)].ToString(),
                        Status = row[nameof(Status)].ToString(),
                        LandingFormSystemName = row[nameof(LandingFormSystemName)].ToString(),
                        IsFullURL = bool.Parse(row[nameof(IsFullURL)].ToString())
                    };
                    // Registered-app rows always select NULL here, and headers may hold NULL too.
                    // The empty-string check keeps ProcessInstanceId null in those cases instead
                    // of letting int.Parse throw.
                    if (row[nameof(ProcessInstanceId)].ToString().Length > 0)
                    {
                        formattedRow.ProcessInstanceId = int.Parse(row[nameof(ProcessInstanceId)].ToString());
                    }
                    // Same DBNull guard as ProcessInstanceId. AppTypeId stays null whenever the
                    // column comes back empty.
                    if (row[nameof(AppTypeId)].ToString().Length > 0)
                    {
                        formattedRow.AppTypeId = Guid.Parse(row[nameof(AppTypeId)].ToString());
                    }
                    // Header rows that were never registered have a NULL RegisteredAppID, so this
                    // guard leaves the property null. Registered-app rows always carry a.[ID]
                    // here.
                    if (row[nameof(RegisteredAppId)].ToString().Length > 0)
                    {
                        formattedRow.RegisteredAppId = Guid.Parse(row[nameof(RegisteredAppId)].ToString());
                    }

                    // Rows keep the AppName order from the SQL.
                    returnVal.Add(formattedRow);
                }
            }

            // Returns an empty list when neither branch produces a row.
            return returnVal;
		}
    }
}
