/*
 * Exposes a GenerateSmartObjects method that copies the embedded Dynamics 365 for Sales
 * SmartObjects onto a chosen service instance. DescribeSchema publishes the service object and
 * records this class's full name so Broker.Execute can find it again. Execute lets the base class
 * prepare the result and then runs the chosen method. The generation path checks administrator
 * rights, opens a management connection with the session connection string from ServiceSettings,
 * and hands import and publish to the generator.
 */
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.FeatureSettings.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using NameOf = SourceCode.SmartObjects.Services.FeatureSettings.Resources.CommonNameOf;

namespace SourceCode.SmartObjects.Services.FeatureSettings.ServiceObjects
{
    class Dynamics365ForSalesSettingsServiceObject : FeatureSettingsServiceObject<Dynamics365ForSalesSettingsServiceObject.Method>
    {
        /// <summary>
        /// Injected by the container; GenerateSmartObjects uses it to refuse non-administrators.
        /// </summary>
        private readonly IAuthManager _authManager;

        public Dynamics365ForSalesSettingsServiceObject(IAuthManager authManager)
        {
            _authManager = authManager;
        }

        internal enum Method
        {
            GenerateSmartObjects
        }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            var d365ForSalesSettingsServiceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectDynamics365ForSalesSettings, NameOf.ServiceObjectDynamics365ForSalesSettings, true)
                .AddProperty(Constants.ServiceProps.PropServiceInstanceGuid, NameOf.PropServiceInstanceGuid, SoType.Guid, string.Empty)
                .AddProperty(Constants.ServiceProps.PropIsSuccessful, NameOf.PropIsSuccessful, SoType.YesNo, string.Empty);
            // Broker.Execute reads this typeFullName service property and calls Type.GetType on it
            // to resolve this class.
            d365ForSalesSettingsServiceObject.MetaData.ServiceProperties.Add(Constants.TypeFullName, typeof(Dynamics365ForSalesSettingsServiceObject).FullName);

            var method = SoFactory.CreateMethod(Method.GenerateSmartObjects, NameOf.MethodGenerateSmartObjects, MethodType.Execute, string.Empty);
            // ServiceInstanceGuid is a required input, and IsSuccessful is the only return
            // property.
            d365ForSalesSettingsServiceObject.Methods.Create(method)
                .AddInput(Constants.ServiceProps.PropServiceInstanceGuid, true)
                .AddReturn(Constants.ServiceProps.PropIsSuccessful);

            serviceInstance.ServiceObjects.Create(d365ForSalesSettingsServiceObject);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            var result = base.Execute(serviceObject);

            // ExecutingMethod, from the base class, selects the branch; no other method is
            // defined, so any other value leaves result as the base produced it.
            switch (this.ExecutingMethod)
            {
                case Method.GenerateSmartObjects:
                    GenerateSmartObjects(result);
                    break;
            }
            return result;
        }

        private void GenerateSmartObjects(DataTable result)
        {
            // The injected auth manager and the service object from the base Execute must both be
            // present before any server work starts.
            if (_authManager == null || ExecutingServiceObject == null)
            {
                throw new InvalidOperationException(Resources.ExceptionMessage.MisconfiguredBrokerException);
            }

            if (!_authManager.IsCurrentUserAdmin())
            {
                throw new Exception(Resources.ExceptionMessage.UserNotAnAdminForExecute);
            }

            var serviceInstanceGuid = ExecutingServiceObject.GetValue<Guid>(Constants.ServiceProps.PropServiceInstanceGuid, true);

            SmartObjectManagementServer server = GetSmartObjectManagementServer();
            server.CreateConnection();

            IDynamics365ForSalesGenerator consoidateCRMDatabasesGenerator = GetDynamics365ForSalesGenerator(server);
            // The definitions come from embedded resources, so they are loaded before the
            // connection is opened.
            var smartObjectDefinitions = consoidateCRMDatabasesGenerator.GetResourceSmartObjects();

            // The using disposes the connection after import and publish, including when either of
            // them throws.
            using (server.Connection)
            {
                server.Connection.Open(ServiceSettings.SessionConnectionString);

                var importSmartObjects = consoidateCRMDatabasesGenerator.ImportSmartObjects(smartObjectDefinitions, serviceInstanceGuid);

                consoidateCRMDatabasesGenerator.PublishSmartObjects(importSmartObjects);
            }

            if (result == null)
            {
                result = new DataTable();
            }

            // The single row with IsSuccessful true is added only after publishing returns; an
            // exception at any earlier step leaves no row.
            var dataRow = result.NewRow();
            dataRow.SetValue(Constants.ServiceProps.PropIsSuccessful, true);
            result.Rows.Add(dataRow);
        }

        internal SmartObjectManagementServer GetSmartObjectManagementServer()
        {
            return new SmartObjectManagementServer();
        }

        internal IDynamics365ForSalesGenerator GetDynamics365ForSalesGenerator(SmartObjectManagementServer server)
        {
            return new Dynamics365ForSalesGenerator(server);
        }
    }
}
