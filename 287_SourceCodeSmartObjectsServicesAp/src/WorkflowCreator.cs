/*
 * Turns wizard input into a deployed workflow and grants start and view rights on it.
 * GenerateWorkflow maps a WorkflowCreatorInput onto a ProcessConfig, picking the template and
 * application type from plain strings, and hands it to WorkflowGeneration. Only when that
 * deployment reports success with a saved id does it open a SmartObject server connection, look up
 * the process set by its full name and push a fixed permission array onto it. The smoServer and
 * procSet fields are shared by the permission methods and GetProcSetID, so the connection must be
 * open before any lookup. A separate path appends a process XML template from embedded resources
 * to _processDefinition and rewrites its placeholder text from the same input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using SourceCode.Categories.Client;
using SourceCode.Data;
using SourceCode.Designer.Client;
using SourceCode.Forms.Management.Design;
using SourceCode.ProjectSystem;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.AppWizard.Workflow;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.WebDesigner.Management;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    public class WorkflowCreator
    {
        #region Fields
        /// <summary>
        /// Loaded template text is appended, never cleared, so each load on the same instance adds
        /// to what is already there, and every Replace in FillPlaceholders runs over the whole
        /// buffer.
        /// </summary>
        StringBuilder _processDefinition = new StringBuilder();

        /// <summary>
        /// Created and opened by the permission methods; GetProcSetID reads it and needs it already
        /// connected.
        /// </summary>
        private SmartObjectClientServer smoServer;
        /// <summary>
        /// Reused for both the process set lookup and the permission update, being replaced by each
        /// ExecuteScalar result.
        /// </summary>
        private SmartObject procSet;

        /// <summary>
        /// A one-element JSON array for the Everyone group with Start and View true and Admin,
        /// ViewPart and ServerEvent false; its ProcSetID of 0 is not used to target the update,
        /// since the real id is set on a separate property.
        /// </summary>
        private string PermissionsJSon = "[{\"DisplayName\":\"Everyone\",\"Admin\":false,\"Start\":true,\"View\":true,\"ViewPart\":false,\"ServerEvent\":false,\"Name\":\"Everyone\",\"ProcSetID\":0,\"Type\":\"Group\",\"ProcSetPermissionsType__ProcSetPermissionsType_\":\"\",\"Permissions__ProcSetPermissions___\":\"\",\"UserGroups__UserGroup___\":\"\",\"ProcSetPermissions__ProcSetPermissions_\":\"\"}]";

        #endregion

        #region Methods
        /// <summary>
        /// Loads and modifies the process definition with the template to use, based off the process template and the user input
        /// </summary>
        /// <param name="ProcessTemplateName">Template Name to use</param>
        private void LoadProcessXMLFromResourceFile(string ProcessTemplateName)
        {
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // For template name "OneStep" this yields
            // "SourceCode.SmartObjects.Services.AppWizard.Resources.OneStep.xml", so the resource
            // must carry exactly that name.
            string resourceName = "SourceCode.SmartObjects.Services.AppWizard.Resources." + ProcessTemplateName + ".xml";

            // Both the resource stream and its reader are disposed by the using blocks once the
            // whole text is appended.
            using (Stream stream = thisExe.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    _processDefinition.Append(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Converts a string to the Process Template enum for easier coding
        /// </summary>
        /// <param name="TemplateName">Reference name of the template from the user interface - For example: OneStep</param>
        /// <param name="AppTypeName">DataApproval or List App</param>
        /// <returns>Process Template Enum Value</returns>
        private ProcessTemplate GetProcessTemplate(string TemplateName, string AppTypeName)
        {
            // The type name is matched exactly, case included, against the enum names
            // "DataApproval", "List" and "Survey".
            if(AppTypeName == AppType.DataApproval.ToString())
            {
                // The same four template names map to the approval variants, e.g.
                // ("TwoStepRework", "DataApproval") gives TwoStepReworkApproval.
                switch (TemplateName)
                {
                    case "OneStep":
                        return ProcessTemplate.OneStepApproval;
                    case "TwoStep":
                        return ProcessTemplate.TwoStepApproval;
                    case "OneStepRework":
                        return ProcessTemplate.OneStepReworkApproval;
                    case "TwoStepRework":
                        return ProcessTemplate.TwoStepReworkApproval;
                    default:
                        throw new Exception("Invalid Process Template");
                }
            }
            else if(AppTypeName == AppType.List.ToString())
            {
                // The same four template names map to the collaboration variants for list apps,
                // e.g. "OneStep" gives OneStepCollab.
                switch (TemplateName)
                {
                    case "OneStep":
                        return ProcessTemplate.OneStepCollab;
                    case "TwoStep":
                        return ProcessTemplate.TwoStepCollab;
                    case "OneStepRework":
                        return ProcessTemplate.OneStepReworkCollab;
                    case "TwoStepRework":
                        return ProcessTemplate.TwoStepReworkCollab;
                    default:
                        throw new Exception("Invalid Process Template");
                }
            }
            else if(AppTypeName == AppType.Survey.ToString())
            {
                // Survey apps have a single template, so TemplateName is not examined here.
                return ProcessTemplate.Survey;
            }
            else
            {
                // Any other or null type name throws, which stops GenerateWorkflow before anything
                // is deployed.
                throw new Exception("Invalid Process Template");
            }
        }

        /// <summary>
        /// Converts the string application type to the workflow definition application type
        /// </summary>
        /// <param name="AppType">Data approval or data collaboration</param>
        /// <returns>Workflow Definition's Application type</returns>
        private ApplicationType SwitchAppType(string AppType)
        {
            // Accepts the same three strings that GetProcessTemplate checks; "List" maps to
            // DataCollaboration.
            switch (AppType)
            {
                case "Survey":
                    return ApplicationType.Survey;
                case "DataApproval":
                    return ApplicationType.DataApproval;
                case "List":
                    return ApplicationType.DataCollaboration;
                default:
                    throw new Exception("Invalid App Type: " + AppType);
            }
        }

        /// <summary>
        /// Using the user inputs, create the process definition to add to the workflow
        /// </summary>
        /// <param name="InputSettings">Values supplied by the user during the wizard</param>
        /// <returns>The deployment result</returns>
        public DeploymentResult GenerateWorkflow(WorkflowCreatorInput InputSettings)
        {
            // Both conversions below can throw on unknown strings, so bad input fails before
            // generation starts. Load and Save method names are fixed, and ProcessName fills both
            // the display and system names.
            ProcessConfig InputConfig = new ProcessConfig()
            {
                ApplicationName = InputSettings.AppName,
                ApprovalConfig = InputSettings.ApprovalConfig,
                AppType = SwitchAppType(InputSettings.AppType),
                CategoryID = InputSettings.CategoryID,
                MainSmartObjectGUID = InputSettings.MainSmartObjectGUID,
                MainSmartObjectLoadMethod = "Load",
                MainSmartObjectSaveMethod = "Save",
                MainSmartObjectTitleField = InputSettings.MainFieldSystemName,
                MainSmartObjectIDPropertySystemName = InputSettings.MainSmartObjectIDPropertySystemName,
                OwnerFQN = InputSettings.OwnerFQN,
                ProcessDisplayName = InputSettings.ProcessName,
                ProcessSystemName = InputSettings.ProcessName,
                SettingSmartObjectGUID = InputSettings.SettingsSmartObjectGUID,
                SettingSmartObjectLoadMethod = "Load",
                TemplateToUse = GetProcessTemplate(InputSettings.ProcessTemplate,InputSettings.AppType),
                ApplicationSystemName = InputSettings.AppSystemName,
                ReviewFormGUID = InputSettings.ReviewFormGUID,
                OverviewFormID = InputSettings.OverviewFormID
            };

            WorkflowGeneration Generation = new WorkflowGeneration();
            DeploymentResult output = Generation.CreateWorkflowFromDefinition(InputConfig);

            //Give the everyone group start and view permissions on the process
            if(output != null && output.Success && !String.IsNullOrWhiteSpace(output.SavedId))
            {
                // The full name is the app name, a backslash and the process system name, e.g.
                // "Invoices\Invoice Approval"; this is reached only for a non-null, successful
                // result with a non-blank SavedId.
                GiveOwnerPermissions(InputConfig.ApplicationName + "\\" + InputConfig.ProcessSystemName);
            }

            // The deployment result is returned as is; a SmartObjectException while setting
            // permissions is swallowed and does not change it.
            return output;
        }

        /// <summary>
        /// Looks up the process set id by full name and, when one is found, replaces its
        /// permissions with PermissionsJSon in a single connection.
        /// </summary>
        private void GiveOwnerPermissions(string ProcessFullName)
        {
            try
            {
                smoServer = new SmartObjectClientServer();
                smoServer.CreateConnection();
                // The connection string comes from the shared host server settings.
                smoServer.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);

                procSet = smoServer.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcessSet");
                procSet.MethodToExecute = "Read";
                procSet.Properties["FullName"].Value = ProcessFullName;
                // ExecuteScalar returns the object with its properties filled from the read, so
                // procSet now holds the lookup result.
                procSet = smoServer.ExecuteScalar(procSet);
                // An empty ProcSetID means no process set matched the name, and the update is
                // skipped.
                if (procSet.Properties["ProcSetID"].Value.ToString().Length > 0)
                {
                    var ProcSetID = int.Parse(procSet.Properties["ProcSetID"].Value.ToString());

                    procSet = smoServer.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcSetPermissions");
                    // Update_From_Array takes the permissions as one JSON array string set on the
                    // property below.
                    procSet.MethodToExecute = "Update_From_Array";
                    procSet.Properties["ProcSetID"].Value = ProcSetID.ToString();
                    procSet.Properties["Permissions__ProcSetPermissions___"].Value = PermissionsJSon;
                    procSet = smoServer.ExecuteScalar(procSet);
                    var result = bool.Parse(procSet.Properties["Success"].Value);
                }

            }
            catch (SmartObjectException Exception)
            {
                // Only SmartObjectException is caught, so a process that is missing or not
                // deployed does not fail generation; other exception types still propagate after
                // the finally block.
                var Broker = Exception.BrokerData.ToString();
                // The process may not of been deployed.
            }
            finally
            {
                // The connection is closed only when it exists and is still open, whichever path
                // led here.
                if (smoServer.Connection != null && smoServer.Connection.IsConnected)
                    smoServer.Connection.Close();
            }
        }

        /// <summary>
        /// Same permission flow, but the lookup is delegated to GetProcSetID and its -1 result ends
        /// the method early.
        /// </summary>
        private void GiveOwnerPermissionsOld(WorkflowCreatorInput InputSettings, string ProcessFullName)
        {
            try
            {
                smoServer = new SmartObjectClientServer();
                smoServer.CreateConnection();
                smoServer.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);

                var ProcSetID = GetProcSetID(ProcessFullName);
                // Returning here still runs the finally block, so the connection is closed.
                if (ProcSetID == -1) return;

                procSet = smoServer.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcSetPermissions");

                procSet.MethodToExecute = "Update_From_Array";
                procSet.Properties["ProcSetID"].Value = ProcSetID.ToString();
                procSet.Properties["Permissions__ProcSetPermissions___"].Value = PermissionsJSon;

                procSet = smoServer.ExecuteScalar(procSet);
                var result = bool.Parse(procSet.Properties["Success"].Value);
            }
            catch (SmartObjectException Exception)
            {
                var Broker = Exception.BrokerData.ToString();
                // The process may not of been deployed.
            }
            finally
            {
                if (smoServer.Connection != null && smoServer.Connection.IsConnected)
                    smoServer.Connection.Close();
            }
        }

        /// <summary>
        /// Requires smoServer to be created and open; returns the parsed id, or -1 when the read
        /// leaves ProcSetID empty.
        /// </summary>
        private int GetProcSetID(string ProcessFullName)
        {
            procSet = smoServer.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcessSet");
            procSet.MethodToExecute = "Read";
            procSet.Properties["FullName"].Value = ProcessFullName;
            procSet = smoServer.ExecuteScalar(procSet);
            if (procSet.Properties["ProcSetID"].Value.Length > 0)
                return int.Parse(procSet.Properties["ProcSetID"].Value);
            return -1;
        }

        private Project CreateTempProject(string projectName)
        {
            // Use a new folder below the temp path as the project folder
            string tempProjectFolderPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetTempFileName()));

            Project tempProject = new Project(projectName, tempProjectFolderPath);
            return tempProject;
        }

        /// <summary>
        /// INSTANCE-BASED 
        /// Purpose is to facilitate customized instance formulation with lax sequencing
        /// Specifics - Uses XML list of string values for replacing selected placeholders in process definition
        /// Example and Remarks - find "[App Template Item]" and replace with "Action Tracker Item", etc.
        /// Date - June 20, 2014
        /// </summary>

        private void FillPlaceholders(WorkflowCreatorInput inputSettings)
        {
            // The template resource is chosen by ProcessName, so a resource named after the
            // process must exist.
            LoadProcessXMLFromResourceFile(inputSettings.ProcessName);

            _processDefinition.Replace("[App Template Item]", "[" + inputSettings.MainSmartObjectDisplayName + "]");
            _processDefinition.Replace("[App Template App Setting]", "[" + inputSettings.SettingsSmartObjectSystemName + "]");
            _processDefinition.Replace("[App_Template_App_Setting]", "[" + inputSettings.SettingsSmartObjectSystemName + "]");  
            _processDefinition.Replace("[App_Template_Item]", "[" + inputSettings.MainSmartObjectSystemName + "]");
            // Only the text after the last dot of the system name is used, e.g. "Vendor.Invoice"
            // gives ">InvoiceID<"; with no dot, LastIndexOf returns -1, so the whole name is kept.
            _processDefinition.Replace(">AppTemplateItemID<", ">" + inputSettings.MainSmartObjectSystemName.Substring(inputSettings.MainSmartObjectSystemName.LastIndexOf('.') + 1) + "ID<");

            // Fixed GUID markers in the template are swapped for the caller's GUIDs, written in
            // the default hyphenated Guid format inside brackets.
            _processDefinition.Replace("[d602ae99-1072-4ef1-860d-64a6a9ee372f]", "[" + inputSettings.MainSmartObjectGUID.ToString() + "]");
            _processDefinition.Replace("[825056f5-b588-422b-9b9f-22e62d938613]", "[" + inputSettings.SettingsSmartObjectGUID.ToString() + "]");
            _processDefinition.Replace("[3df19c99-61d4-4bb2-9687-f9b95fedaa37]", "[" + inputSettings.SettingsSmartObjectGUID.ToString() + "]");
            _processDefinition.Replace("[App_Template_App_Setting]", "[" + inputSettings.SettingsSmartObjectSystemName + "]");
            _processDefinition.Replace("[064ddefb-3f1c-471b-bad9-cf94ab33a8a0]", "[" + inputSettings.DestinationSmartObjectGUID.ToString() + "]");
            _processDefinition.Replace("[App_Template_First_Approval]", "[" + inputSettings.DestinationSmartObjectSystemName + "]");

            // Form ids replace their markers without brackets.
            _processDefinition.Replace("68b6b6fd-2ea5-4f9f-ae53-1cf7bf00c68a", inputSettings.OverviewFormID.ToString());
            _processDefinition.Replace("3bc798ec-3c59-410c-b9c1-a771f174d23f", inputSettings.ReviewFormGUID.ToString());

            // Each Replace swaps exact substrings, so "XXXXReference" and "XXXX Reference" are
            // distinct markers handled independently.
            _processDefinition.Replace("XXXXReference", inputSettings.MainSmartObjectSystemName);
            _processDefinition.Replace("XXXX Reference", inputSettings.MainSmartObjectDisplayName);
            _processDefinition.Replace("XXXX Display Name", inputSettings.MainSmartObjectDisplayName);

            // Whole elements are matched, so only Name, DisplayName and OriginalPath elements
            // whose text is exactly the template's process name are renamed to ProcessName.
            _processDefinition.Replace("<Name>App Template Approval</Name>", "<Name>" + inputSettings.ProcessName + "</Name>");
            _processDefinition.Replace("<DisplayName>App Template Approval</DisplayName>", "<DisplayName>" + inputSettings.ProcessName + "</DisplayName>");
            _processDefinition.Replace("<OriginalPath>App Template Approval.kprx</OriginalPath>", "<OriginalPath>" + inputSettings.ProcessName + ".kprx</OriginalPath>");

            // The submission subject takes the app name, while the other notification phrases
            // below take the process name.
            _processDefinition.Replace("XXXX Submission Confirmation (", inputSettings.AppName + " Submission Confirmation (");
            _processDefinition.Replace("Your XXXX for",  "Your " + inputSettings.ProcessName + " for");
            _processDefinition.Replace("Action Required: XXXX (", "Action Required: " + inputSettings.ProcessName + " (");
            _processDefinition.Replace("is a new XXXX available ", "is a new " + inputSettings.ProcessName + " available ");
            _processDefinition.Replace("XXXX detail:", inputSettings.ProcessName + " detail");
            _processDefinition.Replace("XXXX Approved (", inputSettings.ProcessName + " Approved (");
            _processDefinition.Replace("XXXX Declined (", inputSettings.ProcessName + " Declined (");

            // All three Title elements take MainFieldSystemName, including the DisplayName
            // element.
            _processDefinition.Replace("<DisplayName>Title</DisplayName>", "<DisplayName>"+ inputSettings.MainFieldSystemName + "</DisplayName>");
            _processDefinition.Replace("<Name>Title</Name>", "<Name>" + inputSettings.MainFieldSystemName + "</Name>");
            _processDefinition.Replace("<Key>Title</Key>", "<Key>" + inputSettings.MainFieldSystemName + "</Key>");

            return;
        }
        #endregion
    }
}
