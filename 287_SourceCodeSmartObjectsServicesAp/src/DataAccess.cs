/*
 * Runs the single method of the broker's first service object through an MsSqlDataConnector, after
 * checking selected table operations against an administrator table. Execute checks access first,
 * then turns the method's input and return property names into Property objects and passes them to
 * the connector with the required-property list and the method type. CheckAccess looks up the
 * object|method key in the fixed list from LoadSecuredObjects and, for listed keys, queries the
 * HostServerDB database for the broker's authenticated user name. The connector is built once from
 * the constructor's broker, so assigning ServiceBroker later does not change the broker the
 * connector holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    public class DataAccess: IDisposable
    {
        /// <summary>
        /// Shared by the access check and Execute; set in the constructor and replaceable through
        /// the ServiceBroker property.
        /// </summary>
        private ServiceBroker _serviceBroker;
        /// <summary>
        /// Created once in the constructor; Execute relies on it being non-null, so calling Execute
        /// after Dispose fails.
        /// </summary>
        private MsSqlDataConnector connector;
        public MsSqlDataConnector Connector { get { return connector; } }
        public ServiceBroker ServiceBroker
        {
            get { return _serviceBroker; }
            set { _serviceBroker = value;}
        }
            
        /// <summary>
        /// Only service objects whose Type equals this value go through the administrator check in
        /// Execute; other types skip it entirely.
        /// </summary>
        string tableType = "Table";
        /// <summary>
        /// Command timeout passed to the Dac that runs the administrator lookup.
        /// </summary>
        int commandTimeout = 30;
        public DataAccess(ServiceBroker broker)
        {
            _serviceBroker = broker;
            this.connector = new MsSqlDataConnector(broker);
        }
        /// <summary>
        /// Works only on ServiceObjects[0] and its Methods[0], and throws if the caller is not
        /// authorised before anything reaches the connector.
        /// </summary>
        internal void Execute()
        {
            //Check to see if this site needs to be protected (add an object and method to the list in LoadSecuredObjects) {object|method, object|method, object|method, ...}: object|method refers to the service object and method names without spaces. e.g. "AppWizard-Administrator|Read" 
            if (ServiceBroker.Service.ServiceObjects[0].Type == tableType && !CheckAccess(ServiceBroker.Service.ServiceObjects[0].Name + "|" + ServiceBroker.Service.ServiceObjects[0].Methods[0].Name))
            { 
                // The message names the authenticated user so the failure shows who was refused.
                throw new Exception("User " + ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.UserName + " is not authorized to perform this action, you need to be an App Wizard Administrator.");
            }

            
            ServiceObject so = ServiceBroker.Service.ServiceObjects[0];
            Method method = so.Methods[0];
            // Arrays are sized from the method's property name lists, so each slot i lines up with
            // InputProperties[i] or ReturnProperties[i].
            Property[] inputProperties = new Property[method.InputProperties.Count];
            Property[] returnProperties = new Property[method.ReturnProperties.Count];
            for (int i = 0; i < method.InputProperties.Count; i++)
            {
                // Resolves the property name to the service object's Property instance; for
                // example, an input list of Id and Name yields those two Property objects in that
                // order.
                inputProperties[i] = so.Properties[method.InputProperties[i]];
            }
            for (int i = 0; i < method.ReturnProperties.Count; i++)
            {
                returnProperties[i] = so.Properties[method.ReturnProperties[i]];
            }
            // Required properties are passed as the method's validation list, separate from the
            // input values.
            connector.Execute(inputProperties, method.Validation.RequiredProperties, returnProperties, method.Type, so);

        }

        /// <summary>
        /// Only drops the two references; nothing is closed here.
        /// </summary>
        public void Dispose()
        {
            connector = null;
            _serviceBroker = null;
        }

        /// <summary>
        /// ObjectName is an object|method key such as AppWizard-Administrator|Update; keys absent
        /// from the secured list are allowed without any query.
        /// </summary>
        private bool CheckAccess(string ObjectName)
        {
            bool canAccess = false;

            // Contains is an exact, case-sensitive match, so a key that differs only in case from
            // a listed one is treated as unsecured.
            if (LoadSecuredObjects().Contains(ObjectName))
            {
                string sqlUsers = @"SELECT [UniqueName] FROM [AppWizard].[Administrator] WHERE [UniqueName] = @Username ;";
                DacSettings s = new DacSettings();
                // Throws if the HostServerDB entry is missing from the configuration file.
                s.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString;
                s.CommandTimeout = this.commandTimeout;
                // The lookup runs under the calling thread's user rather than a stored login.
                s.UseThreadUserForConnection = true;
                using (Dac dac = s.Create())
                { 
                    List<SqlParameter> paramsList = new List<SqlParameter>();
                    paramsList.Add(new SqlParameter("Username", ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.UserName));
                    // Any returned row counts as access, because ExecuteScalar gives null when the
                    // user name is not in the table.
                    canAccess = dac.ExecuteScalar(System.Data.CommandType.Text, sqlUsers, paramsList.ToArray()) != null;
                }
            }
            else
            {
                // Objects not on the list need no administrator membership.
                canAccess = true;
            }

            return canAccess;
        }

        /// <summary>
        /// Builds a fresh array on each call; entries are compared against keys made from the
        /// service object name, a pipe and the method name.
        /// </summary>
        private string[] LoadSecuredObjects()
        {
             return new string []{ //add additions here
                                    "AppWizard-Administrator|Create", //NOTE: This checks if the user already exists and throws an error if the user doesn't exist, 
                                                                      //so this is meant for adding further administrators AFTER the first creation of a 
                                                                      //single administrator
                                    "AppWizard-Administrator|Update", 
                                    "AppWizard-Administrator|Delete", 
                                    //START OF LOOPING CONFIG
                                    null, //Leave this one in to make the LoopingConfigVisibility on the settings table hide this smartobject
                                    "AppWizard-AppSetting|Create", 
                                    "AppWizard-AppSetting|Update", 
                                    "AppWizard-AppSetting|Delete", 
                                    "AppWizard-ApplicationType|Create", 
                                    "AppWizard-ApplicationType|Update", 
                                    "AppWizard-ApplicationType|Delete", 
                                    "AppWizard-ApplicationBuilder|Create", 
                                    "AppWizard-ApplicationBuilder|Update", 
                                    "AppWizard-ApplicationBuilder|Delete", 
                                    "AppWizard-ApplicationTemplate|Create", 
                                    "AppWizard-ApplicationTemplate|Update", 
                                    "AppWizard-ApplicationTemplate|Delete", 
                                    "AppWizard-MasterDetailOptionTemplate|Create", 
                                    "AppWizard-MasterDetailOptionTemplate|Update", 
                                    "AppWizard-MasterDetailOptionTemplate|Delete", 
                                    "AppWizard-DataListOptionTemplate|Create", 
                                    "AppWizard-DataListOptionTemplate|Update", 
                                    "AppWizard-DataListOptionTemplate|Delete", 
                                    "AppWizard-DataSourceTemplate|Create", 
                                    "AppWizard-DataSourceTemplate|Update", 
                                    "AppWizard-DataSourceTemplate|Delete", 
                                    "AppWizard-DataSourceFieldTemplate|Create", 
                                    "AppWizard-DataSourceFieldTemplate|Update", 
                                    "AppWizard-DataSourceFieldTemplate|Delete", 
                                    "AppWizard-SurveyOptionTemplate|Create", 
                                    "AppWizard-SurveyOptionTemplate|Update", 
                                    "AppWizard-SurveyOptionTemplate|Delete", 
                                    "AppWizard-WorkflowTemplate|Create", 
                                    "AppWizard-WorkflowTemplate|Update", 
                                    "AppWizard-WorkflowTemplate|Delete", 
                                    "AppWizard-WorkflowApprovalTemplate|Create", 
                                    "AppWizard-WorkflowApprovalTemplate|Update", 
                                    "AppWizard-WorkflowApprovalTemplate|Delete"
                                    //END OF LOOPING CONFIG
                                    
                                };
        }
    }
}
