/*
 * Defines the Operation service object: its schema of ten properties and four methods, and the
 * dispatch from a called method name to its handler. DescribeSchema builds the definition with
 * ServiceObjectBuilder, stamps the version, and adds it to the service. Execute parses the method
 * name, ignoring case, into OperationMethods. Each handler reads inputs through the property
 * wrappers, calls the hosted sync service, and writes one row through ExecuteMethod. StartSync and
 * SetProviderSchedule echo their inputs back; GetProviderSchedule and ProcessOperation return the
 * sync service's result.
 */
using System;
using SourceCode.SmartObjects.Services.Sync.Properties;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Sync.Abstractions.Enums;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    // Remember to change the constant so it rolls on changes in the ServiceObject
    internal class Operation : BaseServiceObject
    {
        /// <summary>
        /// Written into the definition as text, "1", by DescribeSchema.
        /// </summary>
        private const int Version = 1;

        /// <summary>
        /// Execute parses the called method name back into this enum, so the schema method names
        /// and these member names must stay identical.
        /// </summary>
        internal enum OperationMethods
        {
            StartSync,
            SetProviderSchedule,
            GetProviderSchedule,
            ProcessOperation
        }

        /// <summary>
        /// Constant names shared by the schema definition and the property wrappers; a renamed
        /// constant changes the SmartObject property name.
        /// </summary>
        internal static class PropertyNames
        {
            public const string ProviderName = "ProviderName";
            public const string ProviderInstanceName = "ProviderInstanceName";
            public const string ProviderInstanceId = "ProviderInstanceId";
            public const string ProviderType = "ProviderType";
            public const string Schedule = "Schedule";
            public const string SkipDeleted = "SkipDeleted";
            public const string ResourceID = "ResourceID";
            public const string ResourceMethod = "ResourceMethod";
            public const string ResourceType = "ResourceType";
            public const string ResourcePayload = "ResourcePayload";
            public const string ReturnPayload = "ReturnPayload";
        }

        /// <summary>
        /// Used as the key that matches this object in Service's switches and in
        /// InstanceServiceObject.
        /// </summary>
        public const string Name = "com_K2_System_Sync_Operation";

        public Operation(Service service) : base(service) { }

        /// <summary>
        /// Looked up fresh on every access from the service definition that is currently loaded.
        /// </summary>
        internal override ServiceObject InstanceServiceObject { get { return _service.Service.ServiceObjects[Name]; } }

        #region DescribeSchema

        /// <summary>
        /// Both arguments are checked first. The builder then declares properties, methods, inputs
        /// and returns, and the finished definition is added to the service's object collection.
        /// </summary>
        public static void DescribeSchema(ServiceInstance service, ServiceFolders serviceFolders)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (serviceFolders == null)
            {
                throw new ArgumentNullException("serviceFolders");
            }

            var builder = new ServiceObjectBuilder<OperationMethods>(Name, Resources.OperationDisplayName, Resources.OperationDescription);
            builder.WithServiceType(Service.ServiceName)
                // Properties
                .WithProperty(PropertyNames.ProviderName, SoType.Text)
                .WithProperty(PropertyNames.ProviderInstanceName, SoType.Text)
                .WithProperty(PropertyNames.ProviderInstanceId, SoType.Number)
                .WithProperty(PropertyNames.Schedule, SoType.Time)
                .WithProperty(PropertyNames.SkipDeleted, SoType.YesNo)
                .WithProperty(PropertyNames.ResourceID, SoType.Text)
                .WithProperty(PropertyNames.ResourceMethod, SoType.Text)
                .WithProperty(PropertyNames.ResourceType, SoType.Text)
                .WithProperty(PropertyNames.ResourcePayload, SoType.Text)
                .WithProperty(PropertyNames.ReturnPayload, SoType.Text)
                // Methods
                .WithMethodBuilder(OperationMethods.StartSync, MethodType.Execute)
                    .WithInput(required: true, properties: PropertyNames.ProviderName)
                    .WithInput(required: false, properties: PropertyNames.ProviderInstanceName)
                    .WithInput(required: false, properties: PropertyNames.SkipDeleted)
                    .WithReturn(PropertyNames.ProviderName)
                    .WithReturn(PropertyNames.ProviderInstanceName)
                    .WithReturn(PropertyNames.SkipDeleted)
                    .EndMethod()
                .WithMethodBuilder(OperationMethods.ProcessOperation, MethodType.Read)
                    .WithInput(required: true, properties: PropertyNames.ProviderInstanceId)
                    .WithInput(required: true, properties: PropertyNames.ResourceID)
                    .WithInput(required: true, properties: PropertyNames.ResourceMethod)
                    .WithInput(required: true, properties: PropertyNames.ResourceType)
                    .WithInput(required: true, properties: PropertyNames.ResourcePayload)
                    .WithReturn(PropertyNames.ReturnPayload)
                    .EndMethod()
                .WithMethodBuilder(OperationMethods.SetProviderSchedule, MethodType.Update)
                    .WithInput(required: true, properties: PropertyNames.ProviderName)
                    .WithInput(required: false, properties: PropertyNames.ProviderInstanceName)
                    .WithInput(required: true, properties: PropertyNames.Schedule)
                    .WithReturn(PropertyNames.ProviderName)
                    .WithReturn(PropertyNames.ProviderInstanceName)
                    .WithReturn(PropertyNames.Schedule)
                    .EndMethod()
                .WithMethodBuilder(OperationMethods.GetProviderSchedule, MethodType.Read)
                    .WithInput(required: true, properties: PropertyNames.ProviderName)
                    .WithInput(required: false, properties: PropertyNames.ProviderInstanceName)
                    .WithReturn(PropertyNames.Schedule)
                    .EndMethod();

            // The version is set on the built definition just before it is registered.
            builder.Service.Version = Version.ToString();

            service.ServiceObjects.Create(builder.Service);
        }

        #endregion

        #region IServiceObject

        /// <summary>
        /// Enum.TryParse ignores case and also accepts numeric text. "startsync" maps to StartSync,
        /// and "0" also maps to StartSync. "7" parses to an undefined value and reaches the default
        /// case, which throws InvalidOperationException.
        /// </summary>
        public override void Execute(string method)
        {
            if(String.IsNullOrEmpty(method))
            {
                throw new ArgumentNullException("method");
            }

            OperationMethods operationMethod;
            if(!Enum.TryParse(method, true, out operationMethod))
            {
                throw new NotImplementedException(String.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));
            }

            switch (operationMethod)
            {
                case OperationMethods.StartSync:
                    StartSync();
                    break;
                case OperationMethods.SetProviderSchedule:
                    SetProviderSchedule();
                    break;
                case OperationMethods.GetProviderSchedule:
                    GetProviderSchedule();
                    break;
                case OperationMethods.ProcessOperation:
                    ProcessOperation();
                    break;
                default:
                    throw new InvalidOperationException(method);
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// Each input is read before the sync call, and the echo row is added first. If the sync
        /// service is not hosted or throws, ExecuteMethod stores no result table.
        /// </summary>
        internal void StartSync()
        {
            ExecuteMethod((returnValues) =>
            {
                // Get input
                var providerName = GetProviderName();
                // Normalised to an empty string, so the sync service never receives null for a
                // missing instance name.
                var providerInstanceName = GetProviderInstanceName();
                // A missing value gives false; "yes"/"no" and "1"/"0" text are mapped by
                // GetPropertyValue.
                var skipDeleted = GetSkipDeleted();

                // Set input to output
                returnValues.Rows.Add(providerName, providerInstanceName, skipDeleted);

                // Perform action
                _service.SyncService.StartSync(providerName, providerInstanceName, skipDeleted);

            }, PropertyNames.ProviderName, PropertyNames.ProviderInstanceName, PropertyNames.SkipDeleted);
        }

        /// <summary>
        /// Returns one row holding the sync service's reply. ResourceMethod and ResourceType are
        /// parsed case-insensitively into the sync enums, and either one failing throws
        /// InvalidOperationException naming the rejected value.
        /// </summary>
        internal void ProcessOperation()
        {
            ExecuteMethod((returnValues) =>
            {
                // Get input
                string providerInstanceId = GetProviderInstanceIdString();
                string resourceID = GetResourceID();
                string resourceMethod = GetResourceMethod();
                ResourceMethod resourceMethodEnum;

                // Numeric text also parses here, so "2" becomes the enum member with value 2 even
                // if that member is not defined.
                if (!Enum.TryParse(resourceMethod, true, out resourceMethodEnum))
                {
                    throw new InvalidOperationException(string.Format("Invalid ResourceMethod value: {0}", resourceMethod));
                }

                string resourceType = GetResourceType();
                ResourceType resourceTypeEnum;

                if (!Enum.TryParse(resourceType, true, out resourceTypeEnum))
                {
                    throw new InvalidOperationException(string.Format("Invalid ResourceType value: {0}", resourceType));
                }

                string resourcePayload = GetResourcePayload();
                // The instance id is passed as text. A numeric property value was turned into a
                // string by ChangeType in the current culture.
                string returnPayload = _service.SyncService.StartProcessOperation(providerInstanceId, resourceID, resourceMethodEnum, resourceTypeEnum, resourcePayload);

                // Set output
                returnValues.Rows.Add(returnPayload);

            }, PropertyNames.ReturnPayload);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the value, with null treated as empty. The 32-byte digest is
        /// split into 32 / 8 = 4 UInt64 words, which are XORed together (w0 ^ w1 ^ w2 ^ w3) and
        /// returned as decimal text.
        /// </summary>
        internal static string ToSHA256Hash(string value)
        {
            using (var hash = SHA256.Create())
            {
                var hashBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                // BitConverter reads each 8-byte word in the machine's byte order, so the folded
                // number depends on that order.
                var hashCodeValue = Enumerable.Range(0, hashBytes.Length / 8).Select(i => BitConverter.ToUInt64(hashBytes, i * 8)).Aggregate((x, y) => x ^ y);
                return hashCodeValue.ToString();
            }
        }

        /// <summary>
        /// Echoes the provider name, instance name and schedule as one row before the sync service
        /// stores the schedule.
        /// </summary>
        internal void SetProviderSchedule()
        {
            ExecuteMethod((returnValues) =>
            {
                // Get input
                var providerName = GetProviderName();
                var providerInstanceName = GetProviderInstanceName();
                // A missing schedule gives TimeSpan.Zero. Text such as "01:30:00" is parsed by
                // TimeSpan.Parse inside ChangeType, and malformed text throws ArgumentException.
                var schedule = GetSchedule();

                // Set input to output
                returnValues.Rows.Add(providerName, providerInstanceName, schedule);

                // Perform action
                _service.SyncService.SetProviderSchedule(providerName, providerInstanceName, schedule);

            }, PropertyNames.ProviderName, PropertyNames.ProviderInstanceName, PropertyNames.Schedule);
        }

        /// <summary>
        /// Returns only the Schedule column, with one row holding whatever the sync service returns
        /// for that provider and instance.
        /// </summary>
        internal void GetProviderSchedule()
        {
            ExecuteMethod((returnValues) =>
            {
                // Get input
                var providerName = GetProviderName();
                var providerInstanceName = GetProviderInstanceName();

                // Perform action
                var schedule = _service.SyncService.GetProviderSchedule(providerName, providerInstanceName);

                // Set output
                returnValues.Rows.Add(schedule);

            }, PropertyNames.Schedule);
        }

        #endregion

        #region Property Wrappers

        internal string GetProviderName()
        {
            var propertyName = PropertyNames.ProviderName;
            // Gives null when the property is absent; unlike the instance name, it is not
            // normalised.
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetProviderInstanceName()
        {
            var propertyName = PropertyNames.ProviderInstanceName;
            var instanceName =  GetPropertyValue<string>(propertyName);
            // Null, empty and whitespace all become string.Empty, so callers can compare with
            // empty instead of checking for null.
            return string.IsNullOrWhiteSpace(instanceName) ? string.Empty : instanceName;
        }

        internal int GetProviderInstanceId()
        {
            var propertyName = PropertyNames.ProviderInstanceId;
            // Text with a decimal part is truncated by ChangeType, so "12.9" becomes 12; a missing
            // value gives 0.
            return GetPropertyValue<int>(propertyName);
        }

        internal TimeSpan GetSchedule()
        {
            var propertyName = PropertyNames.Schedule;
            return GetPropertyValue<TimeSpan>(propertyName);
        }

        internal bool GetSkipDeleted()
        {
            var propertyName = PropertyNames.SkipDeleted;
            return GetPropertyValue<bool>(propertyName);
        }

        internal string GetProviderInstanceIdString()
        {
            var propertyName = PropertyNames.ProviderInstanceId;
            // Read as text so ProcessOperation can pass the id on unchanged; a numeric value is
            // formatted with the current culture.
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetResourceID()
        {
            var propertyName = PropertyNames.ResourceID;
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetResourceMethod()
        {
            var propertyName = PropertyNames.ResourceMethod;
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetResourceType()
        {
            var propertyName = PropertyNames.ResourceType;
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetResourcePayload()
        {
            var propertyName = PropertyNames.ResourcePayload;
            return GetPropertyValue<string>(propertyName);
        }

        #endregion
    }
}
