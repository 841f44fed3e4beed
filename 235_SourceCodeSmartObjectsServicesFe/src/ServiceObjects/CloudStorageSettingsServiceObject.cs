/*
 * Serves admin-only reads of cloud storage settings: either an element's configuration looked up
 * by service type GUID, or a server configuration value looked up by key. DescribeSchema registers
 * the object with five properties and two read methods. Execute first lets the base class record
 * the called method and input object and build the result table, then dispatches on that method to
 * add one row. Each lookup checks its dependencies and the executing object, calls
 * ThrowIfNotAdmin, reads its input, queries the repository and appends the row. The base call must
 * come first because ExecutingMethod and ExecutingServiceObject are set there.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using CommonNameOf = SourceCode.SmartObjects.Services.FeatureSettings.Resources.CommonNameOf;
using ExceptionMessage = SourceCode.SmartObjects.Services.FeatureSettings.Resources.ExceptionMessage;
using ServiceProps = SourceCode.SmartObjects.Services.FeatureSettings.Constants.ServiceProps;

namespace SourceCode.SmartObjects.Services.FeatureSettings.ServiceObjects
{
    internal class CloudStorageSettingsServiceObject : FeatureSettingsServiceObject<CloudStorageSettingsServiceObject.Method>
    {
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IAuthManager _authManager;

        public CloudStorageSettingsServiceObject(IConfigurationRepository configurationRepository,
            IAuthManager authManager)
        {
            _configurationRepository = configurationRepository;
            _authManager = authManager;
        }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            var so = SoFactory.CreateServiceObject(ServiceProps.ServiceObjectCloudStorageSettings, CommonNameOf.ServiceObjectCloudStorageSettings, true)
                .AddProperty(ServiceProps.PropKey, CommonNameOf.PropKey)
                .AddProperty(ServiceProps.PropValue, CommonNameOf.PropValue)
                .AddProperty(ServiceProps.PropServiceTypeGuid, CommonNameOf.PropServiceTypeGuid, SoType.Guid)
                .AddProperty(ServiceProps.PropElementId, CommonNameOf.PropElementId)
                .AddProperty(ServiceProps.PropOAuthProxyName, CommonNameOf.PropOAuthProxyName);
            // Stores the concrete type's full name in the object's service metadata under the
            // typeFullName key.
            so.MetaData.ServiceProperties.Add("typeFullName", typeof(CloudStorageSettingsServiceObject).FullName);

            // The GUID input is marked required, and the two element columns are returned.
            var method = SoFactory.CreateMethod(Method.GetElementSettings, CommonNameOf.MethodGetElementSettings, MethodType.Read);
            so.Methods.Create(method)
                .AddInput(ServiceProps.PropServiceTypeGuid, true)
                .AddReturn(ServiceProps.PropElementId)
                .AddReturn(ServiceProps.PropOAuthProxyName);

            // Takes a required key and returns a single value column.
            method = SoFactory.CreateMethod(Method.GetServerSettings, CommonNameOf.MethodGetServerSettings, MethodType.Read);
            so.Methods.Create(method)
                .AddInput(ServiceProps.PropKey, true)
                .AddReturn(ServiceProps.PropValue);

            serviceInstance.ServiceObjects.Create(so);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            // The base call validates the object, resolves ExecutingMethod and returns the
            // property-based table that the helpers below add rows to.
            var result = base.Execute(serviceObject);
            // A parsed method value matching neither case returns the base table without an added
            // row.
            switch (ExecutingMethod)
            {
                case Method.GetElementSettings:
                    GetElementSettings(result);
                    break;
                case Method.GetServerSettings:
                    GetServerSettings(result);
                    break;
            }
            return result;
        }

        #region Methods

        private void GetElementSettings(DataTable result)
        {
            // Missing dependencies or a missing executing object raise InvalidOperationException
            // before the admin check, so a broker that is set up wrong fails the same way for
            // every caller.
            if (_authManager == null || ExecutingServiceObject == null || _configurationRepository == null)
            {
                throw new InvalidOperationException(ExceptionMessage.MisconfiguredBrokerException);
            }
            _authManager.ThrowIfNotAdmin();

            // The GUID comes from the input property that DescribeSchema declared as required for
            // this method.
            var serviceTypeGuid = ExecutingServiceObject.GetValue<Guid>(ServiceProps.PropServiceTypeGuid, true);
            var elementConfig = _configurationRepository.GetElementConfiguration(serviceTypeGuid);

            if (result == null)
            {
                result = new DataTable();
            }
            var row = result.NewRow();
            // The null-conditional access means an unknown GUID still yields one row, with both
            // columns set to null.
            row.SetValue(ServiceProps.PropElementId, elementConfig?.ElementId);
            row.SetValue(ServiceProps.PropOAuthProxyName, elementConfig?.OAuthProxyName);
            result.Rows.Add(row);
        }

        private void GetServerSettings(DataTable result)
        {
            if (_authManager == null || ExecutingServiceObject == null || _configurationRepository == null)
            {
                throw new InvalidOperationException(ExceptionMessage.MisconfiguredBrokerException);
            }
            _authManager.ThrowIfNotAdmin();

            // The key is read from the input and passed unchanged to the repository lookup.
            var propKey = ExecutingServiceObject.GetValue<string>(ServiceProps.PropKey, true);
            var configValue = _configurationRepository.GetConfigurationValue(propKey);

            if (result == null)
            {
                result = new DataTable();
            }
            var row = result.NewRow();
            // Whatever the repository returns for the key, including null, goes into the single
            // value column of one new row.
            row.SetValue(ServiceProps.PropValue, configValue);
            result.Rows.Add(row);
        }

        #endregion

        /// <summary>
        /// The base Execute maps the called method's name onto these members with a
        /// case-insensitive parse, so renaming a member changes which method names resolve.
        /// </summary>
        internal enum Method
        {
            GetElementSettings,
            GetServerSettings,
        }
    }
}
