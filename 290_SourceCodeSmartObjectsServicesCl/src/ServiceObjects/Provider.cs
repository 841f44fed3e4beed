/*
 * Exposes one service object that manages cloud identity providers: it declares the object's
 * properties and methods, then runs those methods against the broker's cloud identity service. At
 * design time the broker calls the static DescribeSchema, which only builds the schema and needs
 * no instance. At run time the broker creates a Provider around itself and calls Execute once per
 * method name. Execute maps the name to a ProviderMethods value and dispatches to a handler. Each
 * handler reads and validates its inputs from the broker's service object through the Get helpers,
 * calls the service, and leaves a DataTable in the broker's ServicePackage.ResultTable.
 */
namespace SourceCode.SmartObjects.Services.CloudIdentity.ServiceObjects
{
    using System;
    using System.Data;
    using SourceCode.Powershell.GatewayMicro.Net.Badger;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    using Properties;

    /// <summary>
    /// Holds no state except the broker, so an instance has no per-call state to reset. Inputs are
    /// re-read from the service object each time a helper runs.
    /// </summary>
    internal class Provider
    {
        #region Constants

        /// <summary>
        /// Schema version written into the built service object. It is stored as text, so 1 becomes
        /// "1".
        /// </summary>
        private const int Version = 1;

        /// <summary>
        /// These strings are used three ways: as schema property names, as keys when reading inputs
        /// from ProviderSO, and as result column names. Renaming one changes all three together.
        /// </summary>
        internal static class PropertyNames
        {
            public const string ProviderName = "ProviderName";
            public const string ProviderType = "ProviderType";
            public const string Period = "Period";
            public const string Enabled = "Enabled";
            public const string SiteUrl = "SiteUrl";
            public const string TenantId = "TenantId";
            public const string ResourceId = "ResourceId";
            public const string SkipDeleted = nameof(SkipDeleted);

            // output parameters
            internal const string Description = nameof(Description);
            /// <summary>
            /// Status and the names after it only appear as return properties in the schema, never
            /// as inputs.
            /// </summary>
            internal const string Status = nameof(Status);
            internal const string Timestamp = nameof(Timestamp);
            internal const string IdentityCount = nameof(IdentityCount);
            internal const string PropertyCount = nameof(PropertyCount);
            internal const string LinkCount = nameof(LinkCount);
            internal const string Success = nameof(Success);
        }

        /// <summary>
        /// The broker matches this value against a service object's Type when describing the schema
        /// and against its Name when executing. ProviderSO also uses it as the lookup key.
        /// </summary>
        public const string Name = "com_K2_System_CloudIdentity_Provider";

        /// <summary>
        /// Each member name is registered as a schema method and parsed back in Execute. Adding a
        /// method needs a member here, a builder entry in DescribeSchema and a case in Execute's
        /// switch.
        /// </summary>
        internal enum ProviderMethods
        {
            ConfigureAzureAdProvider,
            ConfigureProviderSchedule,
            ConfigureSharePointOnlineProvider,
            GetSyncAudit,
            StartSync,
            ListProviderConfiguration,
            GetAadProviderConfig,
            GetSpoProviderConfig,
            CheckConnectivity
        }

        #endregion

        #region Fields

        /// <summary>
        /// Gives access to the service instance holding the inputs, the ServicePackage receiving
        /// results, and the lazily resolved CloudIdentityService.
        /// </summary>
        readonly Broker _broker;

        #endregion

        #region Constructor

        /// <summary>
        /// A null broker is rejected here so that every later member can dereference _broker
        /// without checks.
        /// </summary>
        public Provider(Broker broker)
        {
            if (broker == null)
            {
                throw new ArgumentNullException(nameof(broker));
            }

            _broker = broker;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Looked up by Name on every access instead of cached, so each Get helper sees the current
        /// input values on the service instance.
        /// </summary>
        internal ServiceObject ProviderSO => _broker.Service.ServiceObjects[Name];

        #endregion

        #region Service Object Describe Schema

        /// <summary>
        /// Appends one fully built service object to service.ServiceObjects. The folders argument
        /// is only null-checked and is not otherwise used here.
        /// </summary>
        public static void DescribeSchema(ServiceInstance service, ServiceFolders serviceFolders)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            if (serviceFolders == null)
            {
                throw new ArgumentNullException(nameof(serviceFolders));
            }

            // Properties are declared before the methods, and each method's inputs and returns
            // refer back to those names. Every WithMethodBuilder is closed by EndMethod before the
            // next one starts. Only three methods get a resource display name. CheckConnectivity
            // takes no input and returns only Success, and StartSync is the only method with an
            // optional input (SkipDeleted).
            ServiceObjectBuilder<ProviderMethods> builder = new ServiceObjectBuilder<ProviderMethods>(Name, Resources.ProviderDisplayName, Resources.ProviderDescription)
                .WithServiceType(Broker.ServiceName)
                .WithProperty(PropertyNames.ProviderName, SoType.Text)
                .WithProperty(PropertyNames.ProviderType, SoType.Text)
                .WithProperty(PropertyNames.Period, SoType.Text)
                .WithProperty(PropertyNames.Enabled, SoType.YesNo)
                .WithProperty(PropertyNames.TenantId, SoType.Guid)
                .WithProperty(PropertyNames.SiteUrl, SoType.Text)
                .WithProperty(PropertyNames.ResourceId, SoType.Text)
                .WithProperty(PropertyNames.Description, SoType.Text)
                .WithProperty(PropertyNames.Status, SoType.Text)
                .WithProperty(PropertyNames.Timestamp, SoType.DateTime)
                .WithProperty(PropertyNames.IdentityCount, SoType.Number)
                .WithProperty(PropertyNames.PropertyCount, SoType.Number)
                .WithProperty(PropertyNames.LinkCount, SoType.Number)
                .WithProperty(PropertyNames.Success, SoType.YesNo)
                .WithProperty(PropertyNames.SkipDeleted, SoType.YesNo)
                .WithMethodBuilder(ProviderMethods.ConfigureAzureAdProvider, MethodType.Create, Resources.ProviderMethodConfigureAzureAdProviderDisplayName)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithInput(required: true, properties: PropertyNames.TenantId)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.TenantId)
                .WithReturn(PropertyNames.Enabled)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.ConfigureProviderSchedule, MethodType.Create)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithInput(required: true, properties: PropertyNames.ProviderType)
                .WithInput(required: true, properties: PropertyNames.Period)
                .WithInput(required: true, properties: PropertyNames.Enabled)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderType)
                .WithReturn(PropertyNames.Period)
                .WithReturn(PropertyNames.Enabled)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.ConfigureSharePointOnlineProvider, MethodType.Create, Resources.ProviderMethodConfigureSharePointOnlineProviderDisplayName)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithInput(required: true, properties: PropertyNames.SiteUrl)
                .WithInput(required: true, properties: PropertyNames.TenantId)
                .WithInput(required: true, properties: PropertyNames.ResourceId)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.SiteUrl)
                .WithReturn(PropertyNames.TenantId)
                .WithReturn(PropertyNames.ResourceId)
                .WithReturn(PropertyNames.Enabled)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.ListProviderConfiguration, MethodType.List)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderType)
                .WithReturn(PropertyNames.Period)
                .WithReturn(PropertyNames.Enabled)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.GetAadProviderConfig, MethodType.List)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithReturn(PropertyNames.TenantId)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.GetSpoProviderConfig, MethodType.List)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithReturn(PropertyNames.SiteUrl)
                .WithReturn(PropertyNames.TenantId)
                .WithReturn(PropertyNames.ResourceId)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.GetSyncAudit, MethodType.List)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithInput(required: true, properties: PropertyNames.ProviderType)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderType)
                .WithReturn(PropertyNames.Description)
                .WithReturn(PropertyNames.Status)
                .WithReturn(PropertyNames.Timestamp)
                .WithReturn(PropertyNames.IdentityCount)
                .WithReturn(PropertyNames.PropertyCount)
                .WithReturn(PropertyNames.LinkCount)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.StartSync, MethodType.Create)
                .WithInput(required: true, properties: PropertyNames.ProviderName)
                .WithInput(required: true, properties: PropertyNames.ProviderType)
                .WithInput(required: false, properties: PropertyNames.SkipDeleted)
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderType)
                .WithReturn(PropertyNames.SkipDeleted)
                .EndMethod()
                .WithMethodBuilder(ProviderMethods.CheckConnectivity, MethodType.Create, Resources.ProviderMethodCheckConnectivityDisplayName)
                .WithReturn(PropertyNames.Success)
                .EndMethod()
                ;

            builder.Service.Version = Version.ToString();
            // The object is added to the caller's service, so calling this twice on the same
            // instance adds it twice.
            service.ServiceObjects.Create(builder.Service);
        }

        #endregion

        #region Execute

        public void Execute(string method)
        {
            // Null and empty names are both reported as ArgumentNullException. Whitespace is not
            // caught here; it fails the parse below instead.
            if (string.IsNullOrEmpty(method))
            {
                throw new ArgumentNullException(nameof(method));
            }

            // Matching ignores case, so "startsync" resolves to StartSync. Enum.TryParse also
            // accepts numeric text: "4" resolves to StartSync, while a number with no matching
            // member parses successfully and then falls to the default case.
            if (!Enum.TryParse(method, ignoreCase: true, result: out ProviderMethods providerMethod))
            {
                throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));
            }

            switch (providerMethod)
            {
                case ProviderMethods.CheckConnectivity:
                    CheckConnectivity();
                    break;
                case ProviderMethods.ConfigureAzureAdProvider:
                    ConfigureAzureAdProvider();
                    break;
                case ProviderMethods.ConfigureProviderSchedule:
                    ConfigureProviderSchedule();
                    break;
                case ProviderMethods.ConfigureSharePointOnlineProvider:
                    ConfigureSharePointOnlineProvider();
                    break;
                case ProviderMethods.GetSyncAudit:
                    GetSyncAudit();
                    break;
                case ProviderMethods.StartSync:
                    StartSync();
                    break;
                case ProviderMethods.ListProviderConfiguration:
                    ListProviderConfiguration();
                    break;
                case ProviderMethods.GetAadProviderConfig:
                    GetAadProviderConfig();
                    break;
                case ProviderMethods.GetSpoProviderConfig:
                    GetSpoProviderConfig();
                    break;
                default:
                    // Reached only for a numeric name with no matching member, for example "42".
                    // The exception message carries the original text.
                    throw new NotImplementedException(method); //this methodName has not been implemented
            }
        }

        /// <summary>
        /// Builds untyped columns from the names and delegates to the DataColumn overload. The
        /// column order must match the order of values each handler passes to Rows.Add.
        /// </summary>
        internal void ExecuteMethod(Action<DataTable> methodAction, params string[] columnNames)
        {
            DataColumn[] columns = new DataColumn[columnNames.Length];

            for (int i = 0; i < columnNames.Length; i++)
            {
                columns[i] = new DataColumn(columnNames[i]);
            }

            ExecuteMethod(methodAction, columns);
        }

        /// <summary>
        /// Every handler goes through here. The table is created with its columns, the handler
        /// fills it, and only then is it assigned to the package. If the handler throws,
        /// ResultTable is left untouched and the exception reaches the broker, which marks the
        /// package unsuccessful. When the broker runs several methods in a row, each call replaces
        /// the previous table, so the last one wins.
        /// </summary>
        internal void ExecuteMethod(Action<DataTable> methodAction, params DataColumn[] columns)
        {
            DataTable returnValues = new DataTable();
            returnValues.Columns.AddRange(columns);

            methodAction(returnValues);

            _broker.ServicePackage.ResultTable = returnValues;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns one row, or an empty table when the service has no config for the name. The
        /// TenantId column is filled from the config's Domain value.
        /// </summary>
        internal void GetAadProviderConfig()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                var providerConfig = _broker.CloudIdentityService.GetAzureAdProviderConfig(providerName);
                if (providerConfig != null)
                {
                    returnValues.Rows.Add(providerName, providerConfig.Domain);
                }
            }
            , PropertyNames.ProviderName, PropertyNames.TenantId);
        }

        /// <summary>
        /// Returns at most one row, with the configured site, tenant and resource id next to the
        /// requested name. A null config gives an empty table.
        /// </summary>
        internal void GetSpoProviderConfig()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                var providerConfig = _broker.CloudIdentityService.GetSharePointOnlineProviderConfig(providerName);
                if (providerConfig != null)
                {
                    returnValues.Rows.Add(providerName, providerConfig.SiteUrl, providerConfig.TenantId, providerConfig.SharePointResourceId);
                }
            }
            , PropertyNames.ProviderName, PropertyNames.SiteUrl, PropertyNames.TenantId, PropertyNames.ResourceId);
        }

        /// <summary>
        /// Takes no input and writes one row per configured provider, so an empty list gives an
        /// empty table. The Enabled column comes from each entry's ScheduleEnabled.
        /// </summary>
        internal void ListProviderConfiguration()
        {
            ExecuteMethod(returnValues =>
            {
                var sheduledProviders = _broker.CloudIdentityService.ListProviderConfiguration();
                foreach (var provider in sheduledProviders)
                {
                    returnValues.Rows.Add(provider.ProviderName, provider.ProviderType, provider.Period, provider.ScheduleEnabled);
                }

            }
            , PropertyNames.ProviderName, PropertyNames.ProviderType, PropertyNames.Period, PropertyNames.Enabled);
        }

        /// <summary>
        /// Both inputs are parsed before the service call, so a missing name or malformed tenant id
        /// throws before anything is configured. The row echoes the inputs and reports Enabled as
        /// the constant false.
        /// </summary>
        internal void ConfigureAzureAdProvider()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                Guid tenantId = GetTenantId();

                _broker.CloudIdentityService.ConfigureAzureAdProvider(providerName, tenantId);
                returnValues.Rows.Add(providerName, tenantId, false);
            }
            , PropertyNames.ProviderName, PropertyNames.TenantId, PropertyNames.Enabled);
        }

        /// <summary>
        /// All four inputs are read and parsed first, so any invalid value aborts before the
        /// schedule is changed. The row echoes the parsed values, not the raw strings.
        /// </summary>
        internal void ConfigureProviderSchedule()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                ProviderType providerType = GetProviderType();
                TimeSpan period = GetPeriod();
                bool enabled = GetEnabled();

                _broker.CloudIdentityService.ConfigureProviderSchedule(providerName, period, enabled, providerType);
                returnValues.Rows.Add(providerName, providerType, period, enabled);
            }
            , PropertyNames.ProviderName, PropertyNames.ProviderType, PropertyNames.Period, PropertyNames.Enabled);
        }

        /// <summary>
        /// The site URL must be absolute and the tenant id a GUID before the service is called. The
        /// row echoes the inputs and reports Enabled as the constant false.
        /// </summary>
        internal void ConfigureSharePointOnlineProvider()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                string siteUri = GetSiteUrl();
                Guid tenantId = GetTenantId();
                string resourceId = GetResourceId();

                _broker.CloudIdentityService.ConfigureSharePointOnlineProvider(providerName, siteUri, tenantId, resourceId);
                returnValues.Rows.Add(providerName, siteUri, tenantId, resourceId, false);
            }
            , PropertyNames.ProviderName, PropertyNames.SiteUrl, PropertyNames.TenantId, PropertyNames.ResourceId, PropertyNames.Enabled);
        }

        /// <summary>
        /// Uses typed columns so that Timestamp stays a DateTime and the counts stay Int32 in the
        /// result. Every row repeats the requested name and type next to one audit entry, and no
        /// entries gives an empty table.
        /// </summary>
        internal void GetSyncAudit()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                ProviderType providerType = GetProviderType();
                var audit = _broker.CloudIdentityService.GetSyncAudit(providerName, providerType);

                foreach (var auditLog in audit)
                {
                    returnValues.Rows.Add(providerName, providerType, auditLog.Description, auditLog.Status, auditLog.Timestamp, auditLog.IdentityCount, auditLog.PropertyCount, auditLog.LinkCount);
                }
            }
            , new DataColumn(PropertyNames.ProviderName, typeof(string)),
              new DataColumn(PropertyNames.ProviderType, typeof(string)),
              new DataColumn(PropertyNames.Description, typeof(string)),
              new DataColumn(PropertyNames.Status, typeof(string)),
              new DataColumn(PropertyNames.Timestamp, typeof(DateTime)),
              new DataColumn(PropertyNames.IdentityCount, typeof(Int32)),
              new DataColumn(PropertyNames.PropertyCount, typeof(Int32)),
              new DataColumn(PropertyNames.LinkCount, typeof(Int32))
              );
        }

        /// <summary>
        /// SkipDeleted is optional and defaults to false when left blank. The row returns that
        /// resolved value, not the raw input.
        /// </summary>
        internal void StartSync()
        {
            ExecuteMethod(returnValues =>
            {
                string providerName = GetProviderName();
                ProviderType providerType = GetProviderType();
                bool skipDeleted = GetSkipDeleted();

                _broker.CloudIdentityService.StartSync(providerName, providerType, skipDeleted);
                returnValues.Rows.Add(providerName, providerType, skipDeleted);
            }
            , PropertyNames.ProviderName, PropertyNames.ProviderType, PropertyNames.SkipDeleted);
        }

        /// <summary>
        /// Produces one row with the single boolean returned by the service.
        /// </summary>
        internal void CheckConnectivity()
        {
            ExecuteMethod(returnValues =>
            {
                returnValues.Rows.Add(_broker.CloudIdentityService.CheckConnectivity());
            },
            PropertyNames.Success);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A missing property yields null through the null-conditional, and Validate then rejects
        /// it. A whitespace-only value is treated the same way.
        /// </summary>
        internal string GetProviderName()
        {
            const string propertyName = PropertyNames.ProviderName;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);
            return propertyValue;
        }

        /// <summary>
        /// The text must name a ProviderType member, ignoring case, or else the parse fails and a
        /// resource message naming the property is thrown. Numeric text is also accepted by the
        /// parse.
        /// </summary>
        internal ProviderType GetProviderType()
        {
            const string propertyName = PropertyNames.ProviderType;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            //try parsing to validate the input
            if (!Enum.TryParse(propertyValue, ignoreCase: true, result: out ProviderType value))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, nameof(ProviderType)));
            }

            return value;
        }

        /// <summary>
        /// After the blank check, Guid.Parse throws its own FormatException for malformed text, not
        /// the ArgumentException the other helpers use.
        /// </summary>
        internal Guid GetTenantId()
        {
            const string propertyName = PropertyNames.TenantId;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            // let it fail if it is not a proper GUID
            return Guid.Parse(propertyValue);
        }

        internal string GetResourceId()
        {
            const string propertyName = PropertyNames.ResourceId;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            return propertyValue;
        }

        internal string GetSiteUrl()
        {
            const string propertyName = PropertyNames.SiteUrl;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            if (!Uri.TryCreate(propertyValue, UriKind.Absolute, out Uri value))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, nameof(Uri)));
            }

            return propertyValue;
        }

        /// <summary>
        /// Parsed with TimeSpan.TryParse, so "01:30:00" gives 90 minutes and "1.00:00:00" gives one
        /// day. Text that does not parse is reported as an invalid TimeSpan.
        /// </summary>
        internal TimeSpan GetPeriod()
        {
            const string propertyName = PropertyNames.Period;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            if (!TimeSpan.TryParse(propertyValue, out TimeSpan value))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, nameof(TimeSpan)));
            }

            return value;
        }

        /// <summary>
        /// Required. "yes" and "no" (any case), "1" and "0" are checked first; anything else must
        /// satisfy bool.TryParse, such as "True". A value like "Y" throws.
        /// </summary>
        internal bool GetEnabled()
        {
            const string propertyName = PropertyNames.Enabled;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            Validate(propertyName, propertyValue);

            if (propertyValue.Equals("yes", StringComparison.OrdinalIgnoreCase) || propertyValue.Equals("1"))
            {
                return true;
            }
            else if (propertyValue.Equals("no", StringComparison.OrdinalIgnoreCase) || propertyValue.Equals("0"))
            {
                return false;
            }
            else
            {
                if (!bool.TryParse(propertyValue, out bool value))
                {
                    throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, nameof(Boolean)));
                }

                return value;
            }
        }

        /// <summary>
        /// Same accepted values as GetEnabled, but the input is optional. Because blank returns
        /// false early, the Validate call below can no longer fail on the value.
        /// </summary>
        internal bool GetSkipDeleted()
        {
            const string propertyName = PropertyNames.SkipDeleted;
            string propertyValue = (string)ProviderSO.Properties[propertyName]?.Value;

            // the input is optional
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                return false;
            }

            Validate(propertyName, propertyValue);

            if (propertyValue.Equals("yes", StringComparison.OrdinalIgnoreCase) || propertyValue.Equals("1"))
            {
                return true;
            }
            else if (propertyValue.Equals("no", StringComparison.OrdinalIgnoreCase) || propertyValue.Equals("0"))
            {
                return false;
            }
            else
            {
                if (!bool.TryParse(propertyValue, out bool value))
                {
                    throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, nameof(Boolean)));
                }

                return value;
            }
        }

        /// <summary>
        /// Shared guard for the Get helpers. Empty and whitespace-only values count as missing and
        /// produce an ArgumentNullException whose message names the property from the resource
        /// string.
        /// </summary>
        internal static void Validate(string propertyName, string propertyValue)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                throw new ArgumentNullException(nameof(propertyValue), string.Format(Resources.error_PropertyRequired, propertyName));
            }
        }

        #endregion
    }
}
