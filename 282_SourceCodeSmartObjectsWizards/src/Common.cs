/*
 * Provides static helpers for the smart object wizards: escaping single quotes for query text,
 * joining a K2Field's parts into one string, building a table of property types with localized
 * display names, finding the default smart object field of the current environment, and turning
 * system mapping names into localized display names. The methods share no state and can be called
 * in any order. InitializeEnvironment and GetSystemMappingDisplayName swallow every exception,
 * returning null or the input name instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Management.Security;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Management.Server;
using SourceCode.SmartObjects.Authoring.MethodService;
using SourceCode.SmartObjects.Authoring;
using EntitySecurityLookup = System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<SourceCode.SmartObjects.Management.Security.EntitySecurityGroup>>;
using Resource = SourceCode.SmartObjects.Wizards.Methods.Resources.Resource;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.SmartObjects.Wizards.Methods;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.Wizards
{
    internal static class Common
    {
        /// <summary>
        /// Doubles every single quote so the name can sit inside a quoted query literal, e.g.
        /// O'Brien becomes O''Brien; text without quotes comes back unchanged. A null name throws
        /// at Contains, since nothing guards it.
        /// </summary>
        internal static string MakeQueryCompatible(string name)
        {
            if (name.Contains("'"))
            {
                name = name.Replace("'", "''");
            }
            return name;
        }

        /// <summary>
        /// Appends each part's Value in list order with no separator, so parts "Sales" and "2024"
        /// give "Sales2024". An empty Parts list gives an empty string.
        /// </summary>
        internal static string ConcatFieldParts(K2Field k2Field)
        {
            StringBuilder resultText = new StringBuilder();

            for (int count = 0; count < k2Field.Parts.Count; count++)
            {
                resultText.Append(k2Field.Parts[count].Value);
            }
            return resultText.ToString();
        }

        /// <summary>
        /// Builds a two-column table with fifteen rows, Autonumber first and YesNo last, in the
        /// order added below. Column "name" holds the PropertyDefinitionType member name and
        /// "displayname" holds the localized label.
        /// </summary>
        internal static DataTable CreatePropertyTypes()
        {
            // The row indexers below rely on this column order: index 0 is name and index 1 is
            // displayname.
            DataTable typeList = new DataTable("typeList") { Columns = { "name", "displayname" } };

            // Autonumber -- PropertyDefinitionType.Autonumber
            DataRow typeRow = typeList.NewRow();
            // ToString yields the enum member name, e.g. "Autonumber", which Enum.Parse can turn
            // back into the value.
            typeRow[0] = PropertyDefinitionType.Autonumber.ToString();
            typeRow[1] = Resource.PropTypeAutonumber;
            typeList.Rows.Add(typeRow);

            // Auto Guid -- PropertyDefinitionType.AutoGuid
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.AutoGuid.ToString();
            typeRow[1] = Resource.PropTypeAutoGuid;
            typeList.Rows.Add(typeRow);

            // DateTime -- PropertyDefinitionType.DateTime
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.DateTime.ToString();
            typeRow[1] = Resource.PropTypeDateTime;
            typeList.Rows.Add(typeRow);

            // Date -- PropertyDefinitionType.Date
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Date.ToString();
            typeRow[1] = Resource.PropTypeDate;
            typeList.Rows.Add(typeRow);

            // Time -- PropertyDefinitionType.Time
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Time.ToString();
            typeRow[1] = Resource.PropTypeTime;
            typeList.Rows.Add(typeRow);

            // Decimal -- PropertyDefinitionType.Decimal
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Decimal.ToString();
            typeRow[1] = Resource.PropTypeDecimal;
            typeList.Rows.Add(typeRow);

            // File -- PropertyDefinitionType.File
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.File.ToString();
            typeRow[1] = Resource.PropTypeFile;
            typeList.Rows.Add(typeRow);

            // Guid -- PropertyDefinitionType.Guid
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Guid.ToString();
            typeRow[1] = Resource.PropTypeGuid;
            typeList.Rows.Add(typeRow);

            // Link -- PropertyDefinitionType.HyperLink
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.HyperLink.ToString();
            typeRow[1] = Resource.PropTypeLink;
            typeList.Rows.Add(typeRow);

            // Image -- PropertyDefinitionType.Image
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Image.ToString();
            typeRow[1] = Resource.PropTypeImage;
            typeList.Rows.Add(typeRow);

            // Memo -- PropertyDefinitionType.Memo
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Memo.ToString();
            typeRow[1] = Resource.PropTypeMemo;
            typeList.Rows.Add(typeRow);

            // Multi-value -- PropertyDefinitionType.MultiValue
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.MultiValue.ToString();
            typeRow[1] = Resource.PropTypeMultivalue;
            typeList.Rows.Add(typeRow);

            // Number -- PropertyDefinitionType.Number
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Number.ToString();
            typeRow[1] = Resource.PropTypeNumber;
            typeList.Rows.Add(typeRow);

            // Text -- PropertyDefinitionType.Text
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.Text.ToString();
            typeRow[1] = Resource.PropTypeText;
            typeList.Rows.Add(typeRow);

            // Yes/No -- PropertyDefinitionType.YesNo
            typeRow = typeList.NewRow();
            typeRow[0] = PropertyDefinitionType.YesNo.ToString();
            typeRow[1] = Resource.PropTypeYesNo;
            typeList.Rows.Add(typeRow);

            return typeList;
        }

        /// <summary>
        /// Returns the current environment's default field for SmartObjectField. It returns null
        /// when soDef is null, when no settings manager is found, or when any step throws, because
        /// the catch below hides every failure.
        /// </summary>
        internal static EnvironmentField InitializeEnvironment(SmartObjectDefinition soDef)
        {
            EnvironmentField activeField = null;
            try
            {
                if (soDef != null)
                {
                    //Get the current environment template and connection to use to build the queries
                    EnvironmentLibraryService environmentService = ((IServiceProvider)soDef.Project).GetService(typeof(EnvironmentLibraryService)) as EnvironmentLibraryService;

                    SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsMgr = null;
                    if (environmentService != null)
                    {
                        settingsMgr = environmentService.EnvironmentSettingsManager;
                    }
                    else
                    {
                        // Fallback path: builds a separate manager that points at the configured
                        // host server.
                        settingsMgr = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);

                        String connectionString = SourceCode.Configuration.ConfigurationManager.HostServer;
                        settingsMgr.ConnectionString = connectionString;

                        // Captured before initialization so that a server round trip is only tried
                        // when a host server is configured.
                        bool isBlankWorkflowServer = string.IsNullOrEmpty(connectionString);
                        settingsMgr.InitializeSettingsManager(false);

                        //solves an issue with making a query request when you havent connected to a physical server yet but have templates
                        if (!isBlankWorkflowServer && settingsMgr.EnvironmentTemplates.Count <= 0)
                        {
                            //we dont need to ensure connection, becuase the methods will throw an exception that are caught later
                            settingsMgr.ConnectToServer();
                            // Must run between ConnectToServer and Disconnect so the second
                            // initialization happens while a connection is open.
                            settingsMgr.InitializeSettingsManager(true);
                            settingsMgr.Disconnect();
                        }
                    }

                    // Both branches assign settingsMgr, but the service's
                    // EnvironmentSettingsManager may be null, so this check guards it. A null
                    // CurrentEnvironment throws here and ends in the catch, so the method returns
                    // null.
                    if (settingsMgr != null)
                    {
                        activeField = settingsMgr.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
                    }
                }
            }
            catch (Exception)
            {
                //never fail here we are using this as a utility
            }

            // Still null if any step failed or soDef was null.
            return activeField;
        }

        /// <summary>
        /// Parses mappingName as a SystemType and swaps in a localized label for the eleven members
        /// listed. Any other member, or a name that fails to parse, returns mappingName unchanged,
        /// and a null name returns null through the empty catch. Enum.Parse here is case-sensitive
        /// and also accepts numeric strings, so a number that equals a listed member's value is
        /// translated too.
        /// </summary>
        internal static String GetSystemMappingDisplayName(string mappingName)
        {
            String displayName = mappingName;
            try
            {
                // Throws for unknown or null names, which the empty catch turns into the fallback
                // of returning the input.
                SystemType systemType = (SystemType)Enum.Parse(typeof(SystemType), mappingName);
                switch (systemType)
                {
                    case SystemType.ConnectedUserFQN:
                        displayName = Resource.SystemSOConnectedUser;
                        break;
                    case SystemType.ConnectedUserEmail:
                        displayName = Resource.SystemSOConnectedUserEmail;
                        break;
                    case SystemType.ThisSmartObjectDisplayName:
                        displayName = Resource.SystemSODisplayName;
                        break;
                    case SystemType.ConnectedUserName:
                        displayName = Resource.SystemSOConnectedUserName;
                        break;
                    case SystemType.ConnectedUserDisplayName:
                        displayName = Resource.SystemSOConnectedUserDisplayName;
                        break;
                    case SystemType.ConnectedUserManager:
                        displayName = Resource.SystemSOConnectedUserManager;
                        break;
                    case SystemType.ThisSmartObjectGuid:
                        displayName = Resource.SystemSOGuid;
                        break;
                    case SystemType.ThisSmartObjectName:
                        displayName = Resource.SystemSOName;
                        break;
                    case SystemType.ServerDate:
                        displayName = Resource.SystemSOServerDate;
                        break;
                    case SystemType.ServerTime:
                        displayName = Resource.SystemSOServerTime;
                        break;
                    case SystemType.ServerDateTime:
                        displayName = Resource.SystemSOServerDateTime;
                        break;
                    // Members without a case here keep their raw mapping name as the display text.
                    default:
                        break;
                }
            }
            catch
            {
            }

            // Either the localized label or the original argument, never an exception.
            return displayName;
        }
    }
}
