/*
 * Runs SmartObject list methods on the server and returns the results as JSON strings. The three
 * lists are users under a label filtered by display name, the security labels, and availability
 * zone names. Each public method hands a lambda to Execute, and the lambda opens a server
 * connection, disposes it at the end, checks that the method exists, runs it, and serializes with
 * nulls left out. Execute turns an AuthenticationException whose CustomData is an http address
 * into a plain "oAuthEx: " result. It also folds SmartObjectException broker messages into one
 * Exception. The availability zone call runs under the process identity with
 * Thread.CurrentPrincipal cleared, and the principal is restored afterwards.
 */
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.WebDesigner.Config
{
    public class ExecuteSmartObject
    {
        #region UMUser
        /// <summary>
        /// labelName is used twice: it is the Label_Name input to Get_Users, and it is copied into
        /// every returned item's label. The label is not read back from the server.
        /// </summary>
        public string ExecuteUmUserSmartObject(string labelName, string filterValue)
        {
            var result = Execute(() =>
            {
                var server = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                using (server.Connection)
                {
                    var smartObject = server.GetSmartObject("UMUser");

                    // Checking first means a missing method is reported with both the method and
                    // object names, using the resource format string.
                    if (!smartObject.ListMethods.Contains("Get_Users"))
                    {
                        throw new Exception(string.Format(Wizards_Resources.Smo_Error_No_Method, "Get_Users", "UMUser"));
                    }

                    var method = smartObject.ListMethods["Get_Users"];
                    method.InputProperties["Label_Name"].Value = labelName;
                    smartObject.MethodToExecute = method.Name;

                    // Server-side Contains filter, so only users whose DisplayName contains
                    // filterValue come back.
                    var filter = new Contains
                    {
                        Left = new PropertyExpression("DisplayName", PropertyType.Text),
                        Right = new ValueExpression(filterValue, PropertyType.Text)
                    };

                    method.Filter = filter;

                    var usersCollection = server.ExecuteList(smartObject).SmartObjectsList;
                    // NullValueHandling.Ignore drops any UserItem field left null, so a user
                    // without an email has no email key rather than a null one.
                    return JsonConvert.SerializeObject(usersCollection.Cast<SmartObject>().Select(x => CreateUserItem(x, labelName)), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }
            });

            return result;
        }
        #endregion

        #region UMLabel
        /// <summary>
        /// Returns one JSON object with Labels, an array of label names, and DefaultSecurityLabel.
        /// </summary>
        public string ExecuteGetLabelsSmartObject()
        {
            var result = Execute(() =>
            {
                var server = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                using (server.Connection)
                {
                    var smartObject = server.GetSmartObject("UMLabel");

                    if (!smartObject.ListMethods.Contains("Get_Labels"))
                    {
                        throw new Exception(string.Format(Wizards_Resources.Smo_Error_No_Method, "Get_Labels", "UMLabel"));
                    }

                    // The default label is not removed from the list. It is sent alongside it as
                    // DefaultSecurityLabel, and the list drops only "SHAREPOINT".
                    var labelToExecludeFromList = ConnectionClass.GetDefaultSecurityLabel();

                    var method = smartObject.GetMethod("Get_Labels");
                    smartObject.MethodToExecute = method.Name;

                    var labelsCollection = server.ExecuteList(smartObject).SmartObjectsList;

                    // The filter is an exact, case-sensitive string comparison. The query is lazy
                    // and is enumerated by SerializeObject, which still runs inside the using
                    // block.
                    var labels = labelsCollection.Cast<SmartObject>().Select(x => x.Properties["Name"].Value).Where(x => x != "SHAREPOINT");

                    return JsonConvert.SerializeObject(new { Labels = labels, DefaultSecurityLabel = labelToExecludeFromList }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }
            });
            return result;
        }
        #endregion

        #region K2AvailabilityZone
        /// <summary>
        /// Returns a JSON array of zone Name values. The lambda is run with revertThreadContext set
        /// to true, so Thread.CurrentPrincipal is null while it runs.
        /// </summary>
        public string ExecuteAvailabilityZoneSmartObject()
        {
            var result = Execute(() =>
            {
                // Impersonating IntPtr.Zero reverts the thread to the process identity for this
                // block. Disposing the context restores the caller's identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    var server = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                    using (server.Connection)
                    {
                        var smartObject = server.GetSmartObject("com_K2_System_Workflow_SmartObject_AvailabilityZone");

                        if (!smartObject.ListMethods.Contains("List"))
                        {
                            throw new Exception(string.Format(Wizards_Resources.Smo_Error_No_Method, "List", "com_K2_System_Workflow_SmartObject_AvailabilityZone"));
                        }

                        var method = smartObject.GetMethod("List");
                        smartObject.MethodToExecute = method.Name;

                        var availabilityZonesCollection = server.ExecuteList(smartObject).SmartObjectsList;
                        return JsonConvert.SerializeObject(availabilityZonesCollection.Cast<SmartObject>().Select(x => x.Properties["Name"].Value), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    }
                }
            }, true);
            return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The lambda's string is returned unchanged unless it throws. revertThreadContext only
        /// chooses whether the principal is cleared first.
        /// </summary>
        private string Execute(Func<string> execution, bool revertThreadContext = false)
        {
            try
            {
                return revertThreadContext ? ExecuteWithoutThreadContext(execution) : execution();
            }
            catch (AuthenticationException ex)
            {
                // Only CustomData starting with "http" in any letter case becomes a result string.
                // Anything else is rethrown with its stack intact, for example empty CustomData.
                // For a value beginning "HTTPS", the caller receives "oAuthEx: " followed by that
                // value.
                if (string.IsNullOrEmpty(ex.CustomData) || !ex.CustomData.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
                {
                    throw;
                }
                return "oAuthEx: " + ex.CustomData;
            }
            catch (SmartObjectException ex)
            {
                // Each broker message goes on its own line. The new Exception keeps only this
                // text, not the original type, stack or inner exception.
                var stringBuilder = new StringBuilder();
                foreach (SmartObjectExceptionData data in ex.BrokerData)
                {
                    stringBuilder.AppendLine("Error Message: " + data.Message);
                }
                throw new Exception(stringBuilder.ToString());
            }
        }
        private string ExecuteWithoutThreadContext(Func<string> execution)
        {
            // Declared outside try so the finally block can restore it.
            IPrincipal oldPrincipal = null;
            try
            {
                oldPrincipal = Thread.CurrentPrincipal;
                Thread.CurrentPrincipal = null;
                return execution();
            }
            finally
            {
                // Runs even if execution throws, so the caller's principal is always put back.
                Thread.CurrentPrincipal = oldPrincipal;
            }
        }
        /// <summary>
        /// Copies Name, Email and DisplayName from the SmartObject. The label comes from the
        /// caller, not the server.
        /// </summary>
        private UserItem CreateUserItem(SmartObject smo, string labelName)
        {
            var userItem = new UserItem();
            userItem.name = smo.Properties["Name"].Value;
            userItem.email = smo.Properties["Email"].Value;
            userItem.displayName = smo.Properties["DisplayName"].Value;
            userItem.label = labelName;

            return userItem;
        }
        #endregion
    }
}
