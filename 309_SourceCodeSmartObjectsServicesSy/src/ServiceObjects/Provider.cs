/*
 * Exposes sync providers as a service object with create, status update, delete, single read and
 * list operations. DescribeSchema registers five properties and five methods, and Execute parses
 * the method name into ProviderMethods and calls the matching handler. Each handler reads inputs
 * through the typed getters, calls the host's ISyncService, and fills a DataTable whose columns
 * come from PropertyNames; ExecuteMethod then sets that table as the package's result. The create,
 * update, read and list handlers all return the same four columns: id, type id, name and enabled
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Sync.Properties;
using SourceCode.Sync.Interfaces;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    internal class Provider : BaseServiceObject
    {
        #region Definitions

        private const int Version = 1;
        /// <summary>
        /// Used by Service to pick this class in DescribeSchema and Execute, and as the lookup key
        /// in InstanceServiceObject.
        /// </summary>
        public const string Name = "com_K2_System_Sync_Provider";

        #endregion Definitions

        public Provider(Service service) : base(service) { }

        internal override SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject InstanceServiceObject
        {
            get { return _service.Service.ServiceObjects[Name]; }
        }

        public static void DescribeSchema(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolders serviceFolders)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (serviceFolders == null) throw new ArgumentNullException("serviceFolders");

            // Properties and methods are added through separate calls rather than a chain. Each
            // WithMethodBuilder opens a method, and the WithInput and WithReturn calls that follow
            // fill it until EndMethod.
            ServiceObjectBuilder<ProviderMethods> builder = new ServiceObjectBuilder<ProviderMethods>(Name, Resources.ProviderDisplayName, Resources.ProviderDescription);

            builder.WithServiceType("SyncService");
            builder.WithProperty("ProviderId", SoType.Number);
            builder.WithProperty("ProviderName", SoType.Text);
            builder.WithProperty("ProviderTypeId", SoType.Number);
            builder.WithProperty("ProviderType", SoType.Text);
            // Enabled is a YesNo property and is read back through GetEnabled as a bool.
            builder.WithProperty("Enabled", SoType.YesNo);
            
            #region Create Method

            // ProviderType is an input here but not a return; the created provider's type comes
            // back as ProviderTypeId instead.
            builder.WithMethodBuilder(ProviderMethods.AddProvider, MethodType.Create);

            // Inputs
            builder.WithInput(true, "ProviderType");
            builder.WithInput(true, "ProviderName");
            builder.WithInput(true, "Enabled");

            // Output
            builder.WithReturn("ProviderId");
            builder.WithReturn("ProviderTypeId");
            builder.WithReturn("ProviderName");
            builder.WithReturn("Enabled");

            builder.EndMethod();

            #endregion Create Method

            #region UpdateStatus Method

            // Only the name and the enabled flag go in. The other returns are taken from the
            // provider record that the sync service hands back.
            builder.WithMethodBuilder(ProviderMethods.UpdateProviderStatus, MethodType.Update);

            // Inputs
            builder.WithInput(true, "ProviderName");
            builder.WithInput(true, "Enabled");

            // Output
            builder.WithReturn("ProviderId");
            builder.WithReturn("ProviderTypeId");
            builder.WithReturn("ProviderName");
            builder.WithReturn("Enabled");

            builder.EndMethod();

            #endregion UpdateProvider

            #region Delete Method

            builder.WithMethodBuilder(ProviderMethods.DeleteProvider, MethodType.Delete);

            // Inputs
            builder.WithInput(true, "ProviderName");

            // Outputs
            builder.WithReturn("ProviderName");

            builder.EndMethod();

            #endregion

            #region Get Method

            builder.WithMethodBuilder(ProviderMethods.GetProvider, MethodType.Read);
                       
            // Inputs
            builder.WithInput(true, "ProviderName");

            // Outputs
            builder.WithReturn("ProviderId");
            builder.WithReturn("ProviderTypeId");
            builder.WithReturn("ProviderName");
            builder.WithReturn("Enabled");

            builder.EndMethod();

            #endregion

            #region GetList Method

            // The list method has no inputs, so it returns every provider the sync service
            // reports.
            builder.WithMethodBuilder(ProviderMethods.ListProviders, MethodType.List);

            // Outputs
            builder.WithReturn("ProviderId");
            builder.WithReturn("ProviderTypeId");
            builder.WithReturn("ProviderName");
            builder.WithReturn("Enabled");

            builder.EndMethod();
            

            #endregion

            // Published as the schema version string "1".
            builder.Service.Version = Version.ToString();

            service.ServiceObjects.Create(builder.Service);
        }

        public override void Execute(string method)
        {
            if (string.IsNullOrEmpty(method))
                throw new ArgumentNullException(nameof(method));

            ProviderMethods m;
            // Parsing ignores case and also accepts numeric strings, so "0" selects AddProvider.
            // An undefined number parses successfully but reaches the default case and throws.
            if (!Enum.TryParse(method, true, out m))
                throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));

            switch (m)
            {
                case ProviderMethods.UpdateProviderStatus:
                    UpdateProviderStatus();
                    break;
                case ProviderMethods.AddProvider:
                    AddProvider();
                    break;
                case ProviderMethods.DeleteProvider:
                    DeleteProvider();
                    break;
                case ProviderMethods.GetProvider:
                    GetProvider();
                    break;
                case ProviderMethods.ListProviders:
                    ListProviders();
                    break;
                default:
                    throw new InvalidOperationException(method);
            }
        }

        #region Methods

        /// <summary>
        /// The provider is fetched first, so a name that does not exist yields a not-found
        /// InvalidOperationException before any update is attempted.
        /// </summary>
        internal void UpdateProviderStatus()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentNullException(name);

                var enabled = GetEnabled();

                var provider = _service.SyncService.GetProvider(name);
                if (provider == null)
                    throw new InvalidOperationException(string.Format(Resources.error_ProviderNotFound, name));

                var p = _service.SyncService.UpdateProviderStatus(name, enabled);

                // Enabled in the row is the requested value, not the one on the returned provider
                // record.
                returnValues.Rows.Add(p.Id, p.TypeId, p.Name, enabled);
            }, PropertyNames.ProviderId, PropertyNames.ProviderTypeId, PropertyNames.ProviderName, PropertyNames.Enabled);
        }

        internal void AddProvider()
        {
            ExecuteMethod((returnValues) =>
            {
                // Both the type and the name must be non-blank. Enabled has no such check, and an
                // absent value is taken as false.
                var typeName = GetProviderType();
                if (string.IsNullOrWhiteSpace(typeName))
                    throw new ArgumentNullException(typeName);

                var name = GetProviderName();
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentNullException(name);

                var enabled = GetEnabled();

                var p = _service.SyncService.AddProvider(typeName, name, enabled);

                // Unlike UpdateProviderStatus, every column here comes from the provider returned
                // by the sync service.
                returnValues.Rows.Add(p.Id, p.TypeId, p.Name, p.Enabled);

            }, PropertyNames.ProviderId, PropertyNames.ProviderTypeId, PropertyNames.ProviderName, PropertyNames.Enabled);
        }

        internal void GetProvider()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentNullException(name);

                var p = _service.SyncService.GetProvider(name);

                // When the provider is not found, no row is added, so the caller gets an empty
                // table rather than an error.
                if (p != null)
                    returnValues.Rows.Add(p.Id, p.TypeId, p.Name, p.Enabled);

            }, PropertyNames.ProviderId, PropertyNames.ProviderTypeId, PropertyNames.ProviderName, PropertyNames.Enabled);
        }

        internal void DeleteProvider()
        {
            ExecuteMethod((returnValues) =>
            {
                var name = GetProviderName();
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentNullException(name);

                // The row echoing the name is added only after the delete returns. A failing
                // delete therefore leaves no result table assigned.
                _service.SyncService.DeleteProvider(name);

                returnValues.Rows.Add(name);

            }, PropertyNames.ProviderName);
        }

        internal void ListProviders()
        {
            ExecuteMethod((returnValues) =>
            {
                var providers = _service.SyncService.ListProviders();

                // A null list also yields an empty table.
                if (providers != null)
                {
                    foreach (var p in providers)
                    {
                        // The type test also skips null entries, because is returns false for
                        // null.
                        if (p is IProvider)
                        {
                            returnValues.Rows.Add(p.Id, p.TypeId, p.Name, p.Enabled);
                        }
                    }
                }
              
            }, PropertyNames.ProviderId, PropertyNames.ProviderTypeId, PropertyNames.ProviderName, PropertyNames.Enabled);
        }

        #endregion Methods

        #region Property Getter

        internal string GetProviderType()
        {
            const string propertyName = PropertyNames.ProviderType;
            return GetPropertyValue<string>(propertyName);
        }

        internal string GetProviderName()
        {
            const string propertyName = PropertyNames.ProviderName;
            return GetPropertyValue<string>(propertyName);
        }

        /// <summary>
        /// For example, "YES" gives true, "0" gives false, and a missing value gives false.
        /// </summary>
        internal bool GetEnabled()
        {
            const string propertyName = PropertyNames.Enabled;
            return GetPropertyValue<bool>(propertyName);
        }

        #endregion

        /// <summary>
        /// DescribeSchema spells these same names as string literals, so renaming a constant here
        /// also requires changing the matching literal there.
        /// </summary>
        internal static class PropertyNames
        {
            public const string ProviderId = "ProviderId";
            public const string ProviderName = "ProviderName";
            public const string ProviderInstanceName = "ProviderInstanceName";
            public const string ProviderTypeId = "ProviderTypeId";
            public const string ProviderType = "ProviderType";
            public const string Enabled = "Enabled";
        }

        /// <summary>
        /// Execute parses incoming names into these members, so each must keep the same spelling as
        /// the method registered in DescribeSchema.
        /// </summary>
        internal enum ProviderMethods
        {
            AddProvider,
            UpdateProviderStatus,
            DeleteProvider,
            GetProvider,
            ListProviders
        }
    }
}
