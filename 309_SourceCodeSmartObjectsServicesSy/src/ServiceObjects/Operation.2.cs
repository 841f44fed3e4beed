/*
 * Exposes sync operations as a service object: starting a sync for a provider, and reading or
 * setting a provider's schedule. DescribeSchema registers the object with five properties and
 * three methods, and Execute maps a method name onto the matching handler. Each handler reads its
 * inputs through typed getters, writes a single row into the result table that ExecuteMethod
 * assigns to the service package, and forwards the call to the host's ISyncService.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Sync.Properties;
using SourceCode.Sync.Interfaces;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    internal class Operation : BaseServiceObject
    {
        #region Definitions

        /// <summary>
        /// Published as the schema version string "1".
        /// </summary>
        private const int Version = 1;
        /// <summary>
        /// Matched against service object names in Service.DescribeSchema and Service.Execute, and
        /// used as the lookup key in InstanceServiceObject.
        /// </summary>
        public const string Name = "com_K2_System_Sync_Operation";

        #endregion Definitions
      
        public Operation(Service service) : base(service) { }

        internal override SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject InstanceServiceObject
        {
            // Looked up by name on every read, from the service instance held by the owning
            // Service.
            get { return _service.Service.ServiceObjects[Name]; }
        }

        public static void DescribeSchema(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolders serviceFolders)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (serviceFolders == null) throw new ArgumentNullException(nameof(serviceFolders));

            // ProviderName is passed with true to WithInput in all three methods, and Schedule is
            // passed with true in SetProviderSchedule; the remaining inputs use false.
            // GetProviderSchedule returns only Schedule, while the other two methods echo their
            // inputs.
            ServiceObjectBuilder<OperationMethods> builder = new ServiceObjectBuilder<OperationMethods>(Name, Resources.OperationDisplayName, Resources.OperationDescription).WithServiceType("SyncService");

            // Define properties on service object instance
            builder
                .WithProperty(PropertyNames.ProviderName, SoType.Text)
                .WithProperty(PropertyNames.ProviderInstanceName, SoType.Text)
                .WithProperty(PropertyNames.ProviderInstanceId, SoType.Number)
                .WithProperty(PropertyNames.Schedule, SoType.Time)
                .WithProperty(PropertyNames.SkipDeleted, SoType.YesNo);

            // Create the StartSync method
            // ---------------------
            builder
                .WithMethodBuilder(OperationMethods.StartSync, MethodType.Create)

                // inputs
                .WithInput(true, PropertyNames.ProviderName)
                .WithInput(false, PropertyNames.ProviderInstanceName)
                .WithInput(false, PropertyNames.SkipDeleted)

                // returns
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderInstanceName)
                .WithReturn(PropertyNames.SkipDeleted)

                // finish Method
                .EndMethod();

            // Create the SetProviderSchedule method
            // ---------------------
            builder
                .WithMethodBuilder(OperationMethods.SetProviderSchedule, MethodType.Update)

                // inputs
                .WithInput(true, PropertyNames.ProviderName)
                .WithInput(false, PropertyNames.ProviderInstanceName)
                .WithInput(true, PropertyNames.Schedule)

                // returns
                .WithReturn(PropertyNames.ProviderName)
                .WithReturn(PropertyNames.ProviderInstanceName)
                .WithReturn(PropertyNames.Schedule)

                // finish Method
                .EndMethod();

            // Create the GetProviderSchedule method
            // ---------------------
            builder
                .WithMethodBuilder(OperationMethods.GetProviderSchedule, MethodType.Read)

                // inputs
                .WithInput(true, PropertyNames.ProviderName)
                .WithInput(false, PropertyNames.ProviderInstanceName)

                // returns
                .WithReturn(PropertyNames.Schedule)

                // finish Method
                .EndMethod();

            // Set on builder.Service before it is handed to Create, so the registered object
            // carries it.
            builder.Service.Version = Version.ToString();

            service.ServiceObjects.Create(builder.Service);
        }

        public override void Execute(string method)
        {
            if (string.IsNullOrEmpty(method))
                throw new ArgumentNullException(nameof(method));

            OperationMethods m;
            // Parsing ignores case, so "startsync" selects StartSync. Enum.TryParse also accepts
            // numeric strings: "1" selects SetProviderSchedule, while an undefined number such as
            // "9" parses successfully and falls to the default case.
            if (!Enum.TryParse(method, true, out m))
                throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));

            switch (m)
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

                default:
                    throw new InvalidOperationException(method);
            }
        }

        #region Methods

        /// <summary>
        /// Inputs are read inside the action, so a conversion error from GetPropertyValue leaves
        /// the package's result table untouched. The row echoes the inputs and is added before the
        /// sync call, but if StartSync throws, ExecuteMethod never assigns the table.
        /// </summary>
        internal void StartSync()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                var instance = GetProviderInstanceName();
                var skipDeleted = GetSkipDeleted();

                returnValues.Rows.Add(name, instance, skipDeleted);

                _service.SyncService.StartSync(name, instance, skipDeleted);
            }, PropertyNames.ProviderName, PropertyNames.ProviderInstanceName, PropertyNames.SkipDeleted);
        }

        /// <summary>
        /// Follows the same order as StartSync: read inputs, echo them into the row, then send the
        /// schedule to the sync service.
        /// </summary>
        internal void SetProviderSchedule()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                var instance = GetProviderInstanceName();
                // A Schedule given as text such as "01:30:00" is parsed by TimeSpan.Parse inside
                // ChangeType, giving one hour thirty minutes. A missing or empty value gives
                // TimeSpan.Zero.
                var schedule = GetSchedule();

                returnValues.Rows.Add(name, instance, schedule);

                _service.SyncService.SetProviderSchedule(name, instance, schedule);

            }, PropertyNames.ProviderName, PropertyNames.ProviderInstanceName, PropertyNames.Schedule);
        }

        /// <summary>
        /// Reads only. Returns a one-column table holding the schedule that the sync service
        /// reports for the provider and instance.
        /// </summary>
        internal void GetProviderSchedule()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                var instance = GetProviderInstanceName();

                var schedule = _service.SyncService.GetProviderSchedule(name, instance);

                returnValues.Rows.Add(schedule);

            }, PropertyNames.Schedule);
        }

        #endregion Methods

        #region Property Getters

        internal string GetProviderName()
        {
            const string propertyName = PropertyNames.ProviderName;
            return GetPropertyValue<string>(propertyName);
        }

        /// <summary>
        /// Null, empty and whitespace-only values all come back as string.Empty. An omitted
        /// instance name therefore reaches the sync service as an empty string, not null.
        /// </summary>
        internal string GetProviderInstanceName()
        {
            const string propertyName = PropertyNames.ProviderInstanceName;
            var val = GetPropertyValue<string>(propertyName);

            if (string.IsNullOrWhiteSpace(val)) return string.Empty;

            return val;
        }

        internal int GetProviderInstanceId()
        {
            const string propertyName = PropertyNames.ProviderInstanceId;
            return GetPropertyValue<int>(propertyName);
        }

        internal TimeSpan GetSchedule()
        {
            const string propertyName = PropertyNames.Schedule;
            return GetPropertyValue<TimeSpan>(propertyName);
        }

        /// <summary>
        /// Text "yes" or "no" is matched case-insensitively, and the strings "1" and "0" also map
        /// to true and false. An absent value returns false.
        /// </summary>
        internal bool GetSkipDeleted()
        {
            const string propertyName = PropertyNames.SkipDeleted;
            return GetPropertyValue<bool>(propertyName);
        }

        #endregion Property Getters

        /// <summary>
        /// These names are shared by the schema definition, the property getters and the
        /// result-table columns, so a rename has to keep all three aligned.
        /// </summary>
        internal static class PropertyNames
        {
            public const string ProviderName = "ProviderName";
            public const string ProviderInstanceName = "ProviderInstanceName";
            public const string ProviderInstanceId = "ProviderInstanceId";
            public const string ProviderType = "ProviderType";
            public const string Schedule = "Schedule";
            public const string SkipDeleted = "SkipDeleted";
        }

        /// <summary>
        /// Member names must match the method names registered in DescribeSchema, because Execute
        /// parses the incoming method name into this enum.
        /// </summary>
        internal enum OperationMethods
        {
            StartSync,
            SetProviderSchedule,
            GetProviderSchedule
        }
    }
}
