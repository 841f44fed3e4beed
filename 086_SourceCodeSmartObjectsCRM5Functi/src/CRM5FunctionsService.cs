/*
 * Runs as a SmartObject service broker for CRM functions. GetConfigSection registers a required
 * connection string setting with a default value, and DescribeSchema names the service and lets
 * four definition classes add their objects. Execute copies the call's authentication and
 * connection string into the shared Configuration. It then dispatches on the name of the single
 * method the call carries to the matching execution class and puts that class's table, if any, in
 * the result.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.CRM5Functions
{
    /// <summary>
    /// The CRM functions broker: describes the entity, metadata, item reference metadata and
    /// workflow objects, and runs a call's method on the CRM server its inputs name.
    /// </summary>
    public class CRM5FunctionsService : ServiceAssemblyBase
    {
        /// <summary>
        /// One Configuration per broker instance, handed to every execution class; Execute
        /// overwrites its values at the start of each call but keeps the earlier ones wherever the
        /// incoming setting is null.
        /// </summary>
        private readonly Configuration _config = new Configuration();

        public override string GetConfigSection()
        {
            // The setting is marked required and given a default connection string; the base call
            // then builds the section from the settings registered here.
            this.Service.ServiceConfiguration.Add(
                "ConnectionString",
                true,
                "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=LOCALHOST;Port=5555",
                true);

            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            Service.Name = "CRM5FunctionsService";
            Service.MetaData.DisplayName = "CRM Functions Service";
            new Definition.Entities().DescribeSchema(Service);
            new Definition.MetaData().DescribeSchema(Service);
            new Definition.MetaDataItemReference().DescribeSchema(Service);
            new Definition.Workflow().DescribeSchema(Service);
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            var authentication = Service.ServiceConfiguration.ServiceAuthentication;
            // A null security provider, user name or password leaves the value from an earlier
            // call, or the Configuration default, in place.
            _config.SecurityProvider = authentication.SecurityProvider ?? _config.SecurityProvider;
            _config.Impersonate = authentication.Impersonate;
            // Under impersonation the stored user name and password are not touched, so any left
            // by an earlier non-impersonating call remain in the Configuration.
            if (!_config.Impersonate)
            {
                _config.UserName = authentication.UserName ?? _config.UserName;
                _config.Password = authentication.Password ?? _config.Password;
            }
            if (Service.ServiceConfiguration.Contains("ConnectionString") && Service.ServiceConfiguration["ConnectionString"] != null)
                _config.ConnectionString = Service.ServiceConfiguration["ConnectionString"].ToString();

            // Each call carries one service object and one method.
            var serviceObject = Service.ServiceObjects[0];
            // Stays null for the update and delete methods, which return no table, so ResultTable
            // is null after them.
            DataTable dt = null;
            switch (serviceObject.Methods[0].Name)
            {
                case "GetAllEntities":
                    dt = new Execution.Entities(_config).ExecuteGetAllEntities(Service, serviceObject);
                    break;
                case "GetCRMAttributeValue":
                    dt = new Execution.MetaData(_config).ExecuteGetCRMAttributeValue(Service, serviceObject);
                    break;
                case "UpdateCRMAttributes":
                    new Execution.MetaData(_config).ExecuteUpdateCRMAttributeValue(Service, serviceObject);
                    break;
                case "DeleteCRMEntity":
                    new Execution.MetaData(_config).ExecuteDeleteCRMEntityMethod(Service, serviceObject);
                    break;
                case "AddCRMAttributes":
                    dt = new Execution.MetaData(_config).ExecuteAddCRMAttribute(Service, serviceObject);
                    break;
                case "GetCRMItemReferenceAttributeValue":
                    dt = new Execution.MetaDataItemReference(_config).ExecuteGetCRMAttributeValueItemReferences(Service, serviceObject);
                    break;
                case "UpdateCRMItemReferenceAttributes":
                    new Execution.MetaDataItemReference(_config).ExecuteUpdateCRMAttributeValueItemReferences(Service, serviceObject);
                    break;
                case "DeleteCRMItemReferenceEntity":
                    new Execution.MetaDataItemReference(_config).ExecuteDeleteCRMEntityMethodItemReferences(Service, serviceObject);
                    break;
                case "AddCRMItemReferenceAttributes":
                    dt = new Execution.MetaDataItemReference(_config).ExecuteAddCRMAttributeItemReferences(Service, serviceObject);
                    break;
                case "StartCRMWorkflow":
                    dt = new Execution.Workflow(_config).ExecuteStartCRMWorkflow(Service, serviceObject);
                    break;
                case "ListCRMWorkflows":
                    dt = new Execution.Workflow(_config).ExecuteGetCRMWorkflows(Service, serviceObject);
                    break;
                default:
                    // An unknown method name throws here, before IsSuccessful is set; for example,
                    // method "Foo" on object "Bar" gives "The method Foo of the service object Bar
                    // is not supported."
                    throw new Exception(string.Format("The method {1} of the service object {0} is not supported.", serviceObject.Name, serviceObject.Methods[0].Name));
            }

            ServicePackage.ResultTable = dt;
            ServicePackage.IsSuccessful = true;
        }

        public override void Extend()
        {
            throw new NotImplementedException();
        }
    }
}
