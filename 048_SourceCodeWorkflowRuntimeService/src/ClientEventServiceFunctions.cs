/*
 * Bridges serialized worklist data and the live workflow server. Both public entry points
 * deserialize an XML worklist, open a client Connection under RunWithElevatedIdentity, impersonate
 * the named user where needed, open the item by serial number and platform, and close the
 * connection in a finally block. ActionWorkListItem copies the caller's values onto the live item
 * and runs the flagged actions. GetWorkListItem copies the live item back into the worklist object
 * and returns it as XML. Failures are written to the event log rather than thrown, and reach the
 * caller only as false or an empty string, while two file helpers build directory chains and write
 * byte arrays to disk.
 */
using System;
using Common = SourceCode.Workflow.RuntimeServices.Functions.Common;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// Contains methods for client event service
    /// </summary>
    public class ClientEventServiceFunctions
    {
        /// <summary>
        /// Performs an action on the current worklist item
        /// </summary>
        /// <param name="K2Server"></param>
        /// <param name="UserName"></param>
        /// <param name="WorklistXml"></param>
        /// <returns></returns>
        public static bool ActionWorkListItem(string K2Server, string UserName, string WorklistXml)
        {
            // The connection is created outside the elevated delegate, which reaches it through
            // the closure, so the finally block inside the delegate can close it.
            Connection cnn = new Connection();
            Boolean action = false;
            K2SPImpersonation imp = new K2SPImpersonation();
            //Build New Worklistitem using the RuntimeServices.Objects.Worklist object
            SourceCode.Workflow.RuntimeServices.Objects.K2Worklist Worklist = new SourceCode.Workflow.RuntimeServices.Objects.K2Worklist();
            // Deserialization runs before the elevated block and outside any try, so malformed XML
            // throws straight to the caller instead of returning false.
            Worklist = Worklist.DeSerialize(WorklistXml);

            string errMessage = "";
                        
            // The delegate records its outcome in the captured action variable, which is read
            // after RunWithElevatedIdentity returns.
            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    // A connection failure is logged here but not rethrown, so execution moves on
                    // to impersonation; any exception from the later steps lands in the outer
                    // catch and yields false.
                    try
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2Server;
                        cnn.Open(cSetup);
                    }
                    catch (Exception Oex)
                    {
                        errMessage = "[ClientEventServiceFunctions:ActionWorkListItem], Error openning connection to CALRELIO Server :" + Oex.ToString();
                        EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, errMessage);                        
                    }
                    
                    // Impersonation comes after Open because it reads and switches the user of the
                    // connection; UserName may be rewritten in place to its security-label form.
                    Common.ImpersonateUserIfRequired(ref cnn, ref UserName);

                    SourceCode.Workflow.Client.WorklistItem WorkListItem = cnn.OpenWorklistItem(Worklist.SerialNumber, Worklist.Platform);
                    // The deserialized object is the source here and the live item is the target,
                    // the reverse of the copy in GetWorkListItem.
                    WorkListItem = ObjectModelHelper.CopyWorklistItem(Worklist, WorkListItem);

                    // Only actions flagged Execute run, looked up by name on the live item; with
                    // Approve flagged and Reject not, only Approve executes, and any exception
                    // from the lookup or Execute falls into the outer catch.
                    foreach (SourceCode.Workflow.RuntimeServices.Objects.K2Action worklistAction in Worklist.Actions)
                    {
                        if (worklistAction.Execute)
                        {
                            WorkListItem.Actions[worklistAction.Name].Execute(worklistAction.ExecuteSync);
                        }
                    }
                    // Reached only when every flagged action ran without throwing.
                    action = true;
                }
                catch (Exception oex)
                {
                    errMessage = "[ClientEventServiceFunctions:ActionWorkListItem], Problem on client event :" + oex.ToString();
                    EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, errMessage);
                    action = false;
                }
                finally
                {
                    if (cnn != null)
                        cnn.Close();
                }
            });

            return action;
            
        }

        /// <summary>
        /// Gets the the current CALRELIO worklistItem and a list of actions
        /// </summary>
        /// <param name="K2Server"></param>
        /// <param name="UserName"></param>
        /// <param name="WorklistXml"></param>
        /// <returns>A string representing a K2WorkList object</returns>
        public static string GetWorkListItem(string K2Server, string UserName, string WorklistXml)
        {
            Connection cnn = new Connection();
            K2SPImpersonation imp = new K2SPImpersonation();

            //Build New Worklistitem using the RuntimeServices.Objects.Worklist object
            SourceCode.Workflow.RuntimeServices.Objects.K2Worklist Worklist = new SourceCode.Workflow.RuntimeServices.Objects.K2Worklist();
            // As in ActionWorkListItem, invalid XML throws to the caller before any connection
            // work starts.
            Worklist = Worklist.DeSerialize(WorklistXml);

            string retValue = "";
            string errMessage = "";

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    try
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2Server;
                        cnn.Open(cSetup);
                    }
                    catch (Exception Oex)
                    {
                        errMessage = "[ClientEventServiceFunctions:GetWorkListItem], Error openning connection to CALRELIO Server :" + Oex.ToString();
                        EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, errMessage);                        
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref UserName);
                                        
                    // Errors while reading the item are logged here and leave retValue empty, so
                    // the caller gets an empty string rather than partial XML.
                    try
                    {
                        SourceCode.Workflow.Client.WorklistItem WorkListItem = cnn.OpenWorklistItem(Worklist.SerialNumber, Worklist.Platform);
                        // The copy runs from the live item to the worklist object, so the returned
                        // XML reflects the server's current values and actions.
                        Worklist = ObjectModelHelper.CopyWorklistItem(WorkListItem, Worklist);
                        retValue = Worklist.Serialize();
                    }
                    catch (Exception Oex)
                    {
                        errMessage = "[ClientEventServiceFunctions:GetWorkListItem], Error getting actions :" + Oex.ToString();
                        EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, errMessage);                        
                    }
                }
                catch (Exception oex)
                {
                    errMessage = "[ClientEventServiceFunctions:GetWorkListItem], Problem on client event :" + oex.ToString();
                    EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, errMessage);
                    retValue = "";
                }
                finally
                {
                    if (cnn != null)
                        cnn.Close();
                }
            });
            return retValue;
        }

        /// <summary>
        /// Creates the subdirectories based on the relative file path
        /// </summary>
        /// <param name="PhysicalLocation"></param>
        /// <param name="relativeFilePath"></param>
        public static void CreateParentDirectory(string PhysicalLocation, string relativeFilePath)
        {
            // Example: "\forms\sub\a.xml" splits into "", "forms", "sub" and "a.xml", so the loop
            // appends "forms" and then "sub" and creates each missing level. With "a\b\c.txt" only
            // "b" is appended, since index 0 is always skipped, and a path with two or fewer
            // segments creates nothing.
            string[] dirs = relativeFilePath.Split('\\');

            //Skip the first element and the last element since it's the file name itself
            for (int i = 1; i < dirs.Length - 1; i++)
            {
                // PhysicalLocation is a local copy of the argument, so the caller never sees the
                // growing path.
                PhysicalLocation = PhysicalLocation + @"\" + dirs[i];
                if (!System.IO.Directory.Exists(PhysicalLocation))
                {
                    System.IO.Directory.CreateDirectory(PhysicalLocation);
                }
            }
        }

        /// <summary>
        /// Copies an array of bytes to the specified file path
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="output"></param>
        public static void CopyBytesToFile(byte[] buffer, string output)
        {
            try
            {
                // FileMode.Create replaces the content of an existing file rather than appending
                // to it.
                System.IO.FileStream outStream = new System.IO.FileStream(output,
                    System.IO.FileMode.Create, System.IO.FileAccess.Write);
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(outStream);

                // Write the data to the file.
                writer.Write(buffer);
                writer.Close();
                outStream.Close();
            }
            catch (Exception oex)
            {
                // Write errors are logged and swallowed, so the caller cannot tell success from
                // failure.
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, "[ClientEventServiceFunctions:CopyBytesToFile], Error writing file :" + oex.ToString());
            }
        }
    }
}
