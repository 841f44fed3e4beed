/*
 * Looks up User Management users and groups for a client execution plan by running SmartObject
 * list methods and storing the rows as DataTables in the plan's shared data. GetUMUsers and
 * GetUMGroups wrap private delegates in SPClientCommand objects. When the plan runs a delegate, it
 * reads the label and an optional filter from the dynamic PlanData, calls
 * ExecuteSmartObjectListMethod, and writes the resulting table back to PlanData for later steps.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Data;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.CSOMPrimitives;
using SourceCode.SmartObjects.Services.SharePoint.Core.SPListShepherds;
using SourceCode.SmartObjects.Services.SharePoint.Core;
using SourceCode.SmartObjects.Services.SharePoint.Core.SPSite;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    internal class ReadCommands
    {
        /// <summary>
        /// Get a list of users in User Management.
        /// </summary>
        public static SPClientCommand GetUMUsers(ClientExecutionPlanContext clientExecutionPlanContext)
        {
            return new SPClientCommand(true, new CSOMFunctions.RunVoidQuery(GetUMUsersSmartObjectCall), clientExecutionPlanContext);
        }
        /// <summary>
        /// Get a list of groups in User Management.
        /// </summary>
        public static SPClientCommand GetUMGroups(ClientExecutionPlanContext clientExecutionPlanContext)
        {
            return new SPClientCommand(true, new CSOMFunctions.RunVoidQuery(GetUMGroupsSmartObjectCall), clientExecutionPlanContext);
        }
        /// <summary>
        /// A delegate that is executed by the ClientExecutionPlan for the User Management Users.
        /// </summary>                        
        private static void GetUMUsersSmartObjectCall(SourceCode.SharePoint15.Client.IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The delegate runs only when the plan executes, so PlanData must already hold K2Label
            // and UMUserMethodFilter by then.
            dynamic planData = clientExecutionPlanContext.PlanData;                   
            

            // The method and input names ("Get_Users", "Label_Name") differ from the group call's
            // names and must match the UMUser SmartObject definition, because inputs are looked up
            // by key.
            planData.UMUserResults = ExecuteSmartObjectListMethod("UMUser", "Get_Users", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"Label_Name", planData.K2Label}
            }, planData.UMUserMethodFilter);
        }
        /// <summary>
        /// A delegate that is executed by the ClientExecutionPlan for the User Management Groups.
        /// </summary>                        
        private static void GetUMGroupsSmartObjectCall(SourceCode.SharePoint15.Client.IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;


            // The rows end up in UMGroupResults, separate from the user results, so both commands
            // can share one PlanData.
            planData.UMGroupResults = ExecuteSmartObjectListMethod("UMGroup", "GetGroups", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"labelName", planData.K2Label}
            }, planData.UMGroupMethodFilter);
        }
        /// <summary>
        /// Runs the named list method with string inputs and an optional filter, and returns the
        /// rows as a DataTable. The using block disposes the connection once the result is
        /// returned.
        /// </summary>
        private static DataTable ExecuteSmartObjectListMethod(string smartObjectName, string methodName, System.Collections.Generic.Dictionary<string, string> inputProperties, Filter filter = null)
        {
            var client = new SmartObjectClientServer();
            using (var connection = client.CreateConnection())
            {
                connection.Open(SharePointService.Configuration.HostServerConnString);

                var umUserSo = client.GetSmartObject(smartObjectName);
                umUserSo.MethodToExecute = methodName;
                if (filter != null)
                {
                    // A null filter leaves the method's own filter untouched.
                    umUserSo.ListMethods[methodName].Filter = filter;
                }
                foreach (var item in inputProperties)
                {
                    // Each key must name an input property of the method, and every value is
                    // passed as a string.
                    umUserSo.ListMethods[methodName].InputProperties[item.Key].Value = item.Value;                    
                }
                return client.ExecuteListDataTable(umUserSo);
            }
        }
    }
}
