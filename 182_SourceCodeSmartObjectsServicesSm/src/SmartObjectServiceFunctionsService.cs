/*
 * Publishes and runs a SmartObject service built on ServiceAssemblyBase. DescribeSchema runs in
 * two stages. When the service has no name yet, it registers a default name, display metadata and
 * a ConnectionString setting. Once a name is set, it re-adds the setting and lets
 * Definition.SmartObjectServiceFunctions fill in the service objects. Execute reads the
 * ConnectionString setting and picks a method by the first service object's first method name. It
 * then passes the call to a new Execution.SmartObjectServiceFunctions and stores the returned
 * DataTable or the error message in ServicePackage.
 */
using System;
using System.Configuration;
using System.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SmartObjectServiceFunctions
{
    public class SmartObjectServiceFunctionsService : ServiceAssemblyBase
    {
        public override String DescribeSchema()
        {
            // An empty name marks a service instance that has not been set up yet. In that case
            // only the defaults and the configuration setting are registered, and no service
            // objects are described until a later call finds the name set.
            if (String.IsNullOrEmpty(Service.Name))
            {
                // Default Service Instance properties...
                Service.Name = "SmartObjectServiceFunctions";
                Service.MetaData.DisplayName = Resource.service_DiplayName;
                Service.MetaData.Description = Resource.service_Description;

                // Configuration properties...
                Service.ServiceConfiguration.Add("ConnectionString", false, BuildConnectionString(), true);
            }
            else
            {
                // Configuration properties...
                Service.ServiceConfiguration.Add("ConnectionString", false, BuildConnectionString(), true);

                // On this branch the definition class adds the service objects and methods to
                // Service. That is what Execute later dispatches on by method name.
                Definition.SmartObjectServiceFunctions sosFunctions = new Definition.SmartObjectServiceFunctions();
                sosFunctions.DescribeSchema(Service);
            }

            // The base implementation is called only after Service has been filled in, so whatever
            // it returns reflects the name, settings and objects added above.
            return (base.DescribeSchema());
        }

        private String BuildConnectionString()
        {
            // The port comes from the "port" app setting. A missing, empty, negative or
            // non-numeric value fails TryParse and falls back to 5555. For example, "6000" gives
            // 6000, while "abc" or "-1" gives 5555.
            if (!UInt32.TryParse(ConfigurationManager.AppSettings["port"], out var port))
                port = 5555;

            // The result is a connection string for the local host on that port, using integrated
            // authentication as a primary login.
            return new SCConnectionStringBuilder
            {
                Host = "localhost",
                Port = port,
                IsPrimaryLogin = true,
                Integrated = true,
                Authenticate = true
            }.ToString();
        }

        public override void Execute()
        {
            try
            {
                DataTable resultTable = null;
                // This stays empty when the setting is absent or null. The empty string is then
                // passed unchanged to the execution class.
                string ConnectionString = String.Empty;

                if ((Service.ServiceConfiguration.Contains("ConnectionString")) && (Service.ServiceConfiguration["ConnectionString"] != null))
                    ConnectionString = Service.ServiceConfiguration["ConnectionString"].ToString();

                // Only the first service object and its first method are looked at. Every case
                // follows the same pattern: it builds a fresh execution object bound to the
                // connection string and calls the matching Execute method with the service and
                // that object. If either collection is empty, the indexing throws, and the catch
                // below reports that as an error.
                switch (Service.ServiceObjects[0].Methods[0].Name)
                {
                    // Each case block has its own braces so that every branch can declare its own
                    // sosResult without a name clash.
                    case "GetSmartObjects":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjects(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetServiceInstances":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetServiceInstances(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetServiceInstance":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetServiceInstance(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetServiceInstanceForSmartObject":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetServiceInstanceForSmartObject(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectMethods":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectMethods(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectMethodProperties":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectMethodProperties(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectMethodsFromDefinitionXml":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectMethodsFromDefinitionXml(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectMethodPropertiesFromDefinitionXml":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectMethodPropertiesFromDefinitionXml(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "RefreshServiceInstance":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteRefreshServiceInstance(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectsForServiceFolders":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectsForServiceFolders(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "DoesMethodExistOnSmartObject":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteDoesMethodExistOnSmartObject(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "DoesSmartObjectExist":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteDoesSmartObjectExist(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetSmartObjectMethodType":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetSmartObjectMethodType(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetMethodServiceTypes":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetMethodServiceTypes(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    case "GetDefaultLoadMethod":
                        {
                            Execution.SmartObjectServiceFunctions sosResult = new Execution.SmartObjectServiceFunctions(ConnectionString);
                            resultTable = sosResult.ExecuteGetDefaultLoadMethod(Service, Service.ServiceObjects[0]);
                        }
                        break;
                    // Any method name not listed above ends up here.
                    default:
                        // The exception names both the service object and the method. Because the
                        // catch below handles it, the caller gets a failed package with this text
                        // instead of an unhandled exception.
                        throw new Exception($"Service object: {Service.ServiceObjects[0].Name}, Method: {Service.ServiceObjects[0].Methods[0].Name} not found.");
                }

                // Return results
                ServicePackage.ResultTable = resultTable;
                // Success is set only after a method has returned and its table has been stored.
                // Any exception before this point leaves the flag to the catch block.
                ServicePackage.IsSuccessful = true;

            }
            catch (Exception ex)
            {
                // Any failure, whether from dispatch, a missing collection entry or the execution
                // class, is turned into a single error-severity message holding only the exception
                // text. ResultTable is not assigned on this path.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage(ex.Message, MessageSeverity.Error));
            }
        }
        public override void Extend()
        {
            // Extend is not supported, and calling it always throws.
            throw new NotImplementedException();
        }
        /// <summary>
        /// The SmartObject Services helper class.
        /// </summary>
        public SmartObjectServiceFunctionsService()
        {

        }

    }
}
