/*
 * Generates a workflow process from two XML strings (the process definition and a property bag of
 * input data), then either deploys it or exports it as a compressed package. GenerateWithStatus
 * and Export both load the XML into the shared xmlProcess and xmlInputData fields, create a
 * temporary project folder and run the same builder helpers in a fixed order against one
 * DefaultProcess passed by ref. GenerateWithStatus first calls ProcessValidate, then saves a
 * process record, compiles, deploys and finally records the deployed status and category through
 * LinkProcessToCategory. Each public method creates its own _dynamicEvents client and temp folder,
 * and its finally block clears the shared fields, disposes the client and deletes the folder, so
 * calls must not overlap on one instance.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Principal;

using SourceCode.WebDesigner.Framework.Forms;
using SourceCode.WebDesigner.DynamicEvents;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Categories.Client;
using SourceCode.Framework.Deployment;
using SourceCode.Framework;
using SourceCode.ProjectSystem;


namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        /// <summary>
        /// Returns the saved process id after a successful deployment, the validation message when
        /// another process owns the name, or concatenated error text when compile or deploy fails;
        /// any exception is rethrown as a new Exception whose message holds the full exception
        /// text.
        /// </summary>
        public string GenerateWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string Status)
        {
            string returnString = "";
            string ActualUserName = "";
            string ProjectName = "";
            string FormName = "";
            string savedProcessId = "";

            IProject newProject = null;
            SourceCode.Workflow.Authoring.Process generalProcess = null;
            string projDir = "";

            try
            {
                ActualUserName = "";
                ProjectName = "";
                savedProcessId = "";

                // Load the Process XML
                this.xmlProcess = new XmlDocument();
                // A malformed ProcessXML makes LoadXml throw, which the general catch below
                // rethrows with the exception's full text as its message.
                this.xmlProcess.LoadXml(ProcessXML);

                // Load the InputData XML
                this.xmlInputData = new XmlDocument();
                this.xmlInputData.LoadXml(InputData);

                // Get the Project Prefix
                string projectPrefix = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");

                // Get the FormName and then ProjectName.
                FormName = GetXmlValue(this.xmlProcess, "Process/WebWorkflowView/Name");
                ProjectName = GetXmlValue(this.xmlProcess, "Process/WebWorkflowView/Project");

                // Get the Context Type and store it
                string _ContextType = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ContextType']/Value");
                // The field copy is read later for the deployment label, while the local copy goes
                // to SaveProcessXml; both hold the same value.
                this._ContextType = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ContextType']/Value");

                // This name must match an environment in the default template on the server, or
                // the deployment step throws.
                this._CurrentEnvironment = GetXmlValue(this.xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");

                // Workflow management and SmartObject connections both use the single host
                // connection string passed in.
                this.exportServer = HostServerConnectionString;
                this.smartObjectServer = HostServerConnectionString;


                // An empty string from ProcessValidate means no conflicting process was found; any
                // other value is returned to the caller as the result.
                string strValidate = "";
                // Revert to the process identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Create the dynamic events client.
                    _dynamicEvents = new DynamicEvents(this.smartObjectServer);

                    // strip the username back to what we want for the project name...
                    if (UserName.IndexOf("\\") != -1)
                    {
                        ActualUserName = UserName.Split('\\')[1];
                    }
                    else
                    {
                        ActualUserName = UserName;
                    }

                    // create a new project folder
                    projDir = Path.GetTempPath();
                    // GetRandomFileName yields a name like "x1y2z3ab.cde", and removing the dot
                    // gives the folder name "x1y2z3abcde" under the system temp path.
                    projDir = Path.Combine(projDir, Path.GetRandomFileName().Replace(".", ""));
                    // Set the project name
                    if (ProjectName == "")
                    {
                        // When the process XML has no project name, the title-cased account name
                        // is used, for example "user" passed through ToTitleCase.
                        ProjectName = ToTitleCase(ActualUserName);
                    }

                    // Validation runs inside the reverted identity block, so the server connection
                    // in ProcessValidate is made as the process account.
                    strValidate = ProcessValidate(this.xmlInputData, this.xmlProcess, FormName, ProjectName);
                }
                DefaultProcess process = null;
                if (strValidate == "")
                {
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        // The trailing backslash marks the random temp folder as the project's
                        // folder path.
                        newProject = new SourceCode.ProjectSystem.Project(ProjectName, projDir + @"\");
                        // Set the project name
                        newProject.Name = ProjectName;
                        // Save the project
                        newProject.SaveAll();
                        // Create new generic process
                        generalProcess = new SourceCode.Workflow.Design.DefaultProcess();
                        // The cast always succeeds because generalProcess was created as a
                        // DefaultProcess on the line before; both variables refer to the same
                        // object.
                        process = (SourceCode.Workflow.Design.DefaultProcess)generalProcess;
                        // Set the process name
                        generalProcess.Name = FormName;
                        // Create new process file (and save process object in to it).

                        IProjectFile projectFile = newProject.CreateNewFile();
                        // The project file takes its file name from the process and holds the
                        // process object as content, so the file is registered and saved before
                        // the builder helpers fill the process in.
                        projectFile.FileName = generalProcess.FileName;
                        projectFile.Content = generalProcess;
                        newProject.Files.Add(projectFile);
                        projectFile.Save();
                    }

                    // Process

                    ProcessSetup(ref process, this.xmlInputData, this.xmlProcess, FormName, ProjectName, UserName);

                    // Create XML Fields
                    CreateActivityXMLFields(this.xmlProcess, ref process);
                    // Create Process Data Fields
                    CreateDataFields(this.xmlProcess, ref process);
                    // Create the activities
                    CreateActivies(this.xmlInputData, this.xmlProcess, ref process, UserName);
                    // Create the Lines
                    CreateLines(this.xmlProcess, ref process);
                    // Create Calendar
                    CreateWorkingHours(this.xmlProcess, ref process);
                    // UpDate the fields we had to delay creation on due to dependancies
                    ProcessCloseUp(ref process);

                    // Pass the process back to the primary objects.
                    generalProcess = (SourceCode.Workflow.Authoring.Process)process;

                    // Adds the two assembly references to the CSCode and CSWinWF sub-projects,
                    // when present, before the project is saved and compiled.
                    AddReferences(ref newProject);

                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {

                        // Saving here writes the fully built process and the added references
                        // before compilation.
                        newProject.SaveAll();

                        DeploymentResults deploymentResults = null;

                        // The process record is saved before compiling, so a record id exists even
                        // if compile or deploy fails; with no forms framework object, the local
                        // SaveProcessXml writes it with the connection string and the PageId from
                        // input data.
                        if (_formsFramework == null)
                        {
                            savedProcessId = SaveProcessXml(UserName, ProcessID, ProjectName, FormName, GetXmlValue(xmlInputData, "InputData/Property[Name='PageId']/Value"), Status, ProcessXML, _ContextType, SqlConnectionString);
                        }
                        else
                        {
                            // With a forms framework present, saving is delegated to it and gets
                            // the raw input data string instead of individual values.
                            savedProcessId = _formsFramework.SaveProcessXml(UserName, ProcessID, FormName, InputData, ProcessXML, Status);
                        }
                        // Deploy to environment
                        deploymentResults = newProject.Compile();

                        // Only a successful compile leads to deployment; otherwise the else branch
                        // below collects the non-warning errors.
                        if (deploymentResults != null && deploymentResults.Successful)
                        {
                            // The package gets a single environment named "Default", whose
                            // properties are filled from the selected server environment below.
                            var deploymentPackage = new DeploymentPackage(newProject);
                            var environment = deploymentPackage.AddEnvironment("Default");
                            using (EnvironmentSettingsManager settingsMgr = new EnvironmentSettingsManager(true, false))
                            {
                                settingsMgr.ConnectToServer(this.exportServer);

                                using (settingsMgr.Connection)
                                {
                                    // The settings manager is initialised and refreshed so the
                                    // template and environment lists reflect the server before
                                    // they are read.
                                    settingsMgr.InitializeSettingsManager(true);
                                    settingsMgr.Refresh();
                                    // Without a default template there is nothing to copy
                                    // environment fields from, so deployment stops with an
                                    // exception that the general catch rethrows.
                                    if (settingsMgr.EnvironmentTemplates.DefaultTemplate == null)
                                    {
                                        throw new Exception(Resources.NoTemplateSelected);
                                    }

                                    if (settingsMgr.EnvironmentTemplates.DefaultTemplate.Environments.Contains(_CurrentEnvironment))
                                    {
                                        // Each field of the chosen environment is copied by name
                                        // onto the package's "Default" environment, for example a
                                        // field "ServerName" with its value.
                                        foreach (EnvironmentField environmentField in settingsMgr.EnvironmentTemplates.DefaultTemplate.Environments[_CurrentEnvironment].EnvironmentFields)
                                        {
                                            environment.Properties[environmentField.FieldName] = environmentField.Value;
                                        }
                                    }
                                    else
                                    {
                                        // The exception message names both the missing environment
                                        // and the default template it was looked up in.
                                        throw new Exception(string.Format(Resources.EnvironmentNotExists, _CurrentEnvironment, settingsMgr.EnvironmentTemplates.DefaultTemplate.TemplateName));
                                    }
                                }
                            }

                            deploymentPackage.SelectedEnvironment = "Default";
                            deploymentPackage.WorkflowManagementConnectionString = this.exportServer;
                            deploymentPackage.SmartObjectConnectionString = this.smartObjectServer;
                            // Context type "FormsSP" selects one fixed label and every other
                            // value, empty included, selects the other.
                            deploymentPackage.DeploymentLabelName = _ContextType == "FormsSP" ? "SharePoint" : "CALRELIO Designer";
                            deploymentPackage.DeploymentLabelDescription = string.Empty;
                            // The full user name, domain part included, is stored as the
                            // ImpersonateUser property, unlike the stripped name used for the
                            // project.
                            deploymentPackage.Environments[deploymentPackage.SelectedEnvironment].Properties["ImpersonateUser"] = UserName;

                            // Do not publish the workflow service.
                            newProject.SetProperty("PublishWorkflowService", "false");

                            // The package must be created on the project before Deploy uses it;
                            // deploymentResults is replaced by the deployment outcome.
                            newProject.CreateDeploymentPackage(deploymentPackage);
                            deploymentResults = newProject.Deploy(deploymentPackage);

                            if (deploymentResults.Successful)
                            {
                                // Set the successfully deployed status.
                                SaveProcessStatus(Int32.Parse(savedProcessId), Resources.StateDeployed, SqlConnectionString);
                                // The category link runs only after the deployed status is saved;
                                // Int32.Parse above throws if savedProcessId is not numeric, and
                                // the general catch rethrows that.
                                LinkProcessToCategory(savedProcessId, FormName, this.xmlInputData, this.xmlProcess, this.smartObjectServer);
                                returnString = savedProcessId;
                            }
                            else
                            {
                                // Deployment failed.           
                                for (int n = 0; n < deploymentResults.Errors.Count; n++)
                                {
                                    // Error number 24406 replaces any text collected so far with
                                    // the ExportRights message and stops the loop, so errors [A,
                                    // 24406, B] yield only that message.
                                    if (deploymentResults.Errors[n].ErrorNumber == "24406")
                                    {
                                        returnString = Resources.ExportRights;
                                        break;
                                    }
                                    else
                                    {
                                        returnString += deploymentResults.Errors[n].ErrorText + "   ";
                                    }
                                }

                                // A failed deployment that reported no error text still returns a
                                // non-empty failure string, so the caller never mistakes it for an
                                // empty result.
                                if (returnString == "")
                                {
                                    returnString = "FAILED - With no errors. Contact system administrator.";
                                }
                            }
                        }
                        else
                        {
                            // Compile failure: warnings are skipped and the other error texts are
                            // joined, each followed by spaces; errors [warning W, error E1, error
                            // E2] give "E1    E2    ", and error number 24406 again replaces
                            // everything with the ExportRights message.
                            for (int n = 0; n < deploymentResults.Errors.Count; n++)
                            {
                                if (deploymentResults.Errors[n].IsWarning == false)
                                {
                                    if (deploymentResults.Errors[n].ErrorNumber == "24406")
                                    {
                                        returnString = Resources.ExportRights;
                                        break;
                                    }
                                    else
                                    {
                                        returnString += deploymentResults.Errors[n].ErrorText + "    ";
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The validation message is returned as is; no project or temp folder was
                    // created on this path.
                    returnString = strValidate;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                // A socket failure becomes an exception carrying only the server-connection
                // resource message, without the original details.
                throw new Exception(Resources.K2Server);
            }
            catch (Exception ex)
            {
                // The inner exception's full text is preferred when present, so an exception
                // thrown above is rethrown with its stack trace as the message.
                if (ex.InnerException != null)
                {
                    returnString = ex.InnerException.ToString();
                }
                else
                {
                    returnString = ex.ToString();
                }
                throw new Exception(returnString);
            }
            finally // Clean-up
            {
                // Cleanup runs on every path, clearing the shared XML fields so the next call
                // starts from fresh documents.
                xmlProcess = null;
                xmlInputData = null;
                if (generalProcess != null)
                {
                    // Extender projects are unloaded before the process is disposed.
                    generalProcess.UnloadExtenderProjects();
                    generalProcess.Dispose();
                }
                if (newProject != null)
                {
                    newProject.Unload();
                    newProject.Dispose();
                }
                generalProcess = null;
                newProject = null;
                // Temp cleanup
                try
                {
                    // Directory.Exists returns false for the empty projDir left when failure came
                    // before the folder name was built, so nothing is deleted then.
                    if (Directory.Exists(projDir))
                    {
                        // The recursive delete removes the generated project files and the
                        // compiled output, and any failure is swallowed so it cannot replace the
                        // method's result or exception.
                        Directory.Delete(projDir, true); // recursive = true
                    }
                }
                catch
                {
                    // Ignore errors during forced delete.
                }

                // The events client is disposed only if still live, and the field is cleared so
                // each call creates its own client.
                if (_dynamicEvents != null)
                {
                    if (!_dynamicEvents.IsDisposed)
                    {
                        _dynamicEvents.Dispose(); 
                    }
                }
                _dynamicEvents = null;
            }

            return returnString;
        }

        /// <summary>
        /// Resolves a category id and links the process to it, replacing any existing category data
        /// for that process id.
        /// </summary>
        private void LinkProcessToCategory(string ProcessId, string ProcessName, XmlDocument InputData, XmlDocument xmlProcess, string smartObjectServer)
        {
            //SetCategory
            SourceCode.Forms.Utilities.CategoryHelper catClient = null;
            int categoryId = 0;

            // The process XML's CategoryId wins unless it is missing or "-1"; then the input
            // data's CategoryId property is used, and if that is absent too a
            // MissingFieldException is thrown. For example, CategoryId "-1" with input data Value
            // "12" gives 12.
            if (xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId") != null)
            {
                if (xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId").InnerText != "-1")
                {
                    // Convert.ToInt32 throws for non-numeric text, which ends the method before
                    // any category data is changed.
                    categoryId = Convert.ToInt32(xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId").InnerText);
                }
                else
                {
                    if (InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']") != null)
                        categoryId = Convert.ToInt32(InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']/Value").InnerText);
                    else
                        throw new MissingFieldException("Category Id does not exists in the environment data.");
                }
            }
            else
            {
                if (InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']") != null)
                    categoryId = Convert.ToInt32(InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']/Value").InnerText);
                else
                    throw new MissingFieldException("Category Id does not exists in the environment data.");
            }

            // The helper is disposed by the using block after the delete and add calls.
            catClient = new SourceCode.Forms.Utilities.CategoryHelper(smartObjectServer);
            using (catClient)
            {
                // Existing category data for the process is deleted first, so a redeployed process
                // ends up with one category entry, not two.
                if (catClient.GetCategory(Convert.ToInt32(ProcessId), CategoryServer.dataType.kwfProcess) != null)
                    catClient.DeleteCategoryData(ProcessId, CategoryServer.dataType.kwfProcess);
                catClient.AddCategoryData(categoryId, ProcessId, CategoryServer.dataType.kwfProcess, ProcessName);
            }
        }

        /// <summary>
        /// Adds System.Web.Services and SourceCode.Workflow.Authoring references to the CSCode and
        /// CSWinWF sub-projects when they exist, checking each first so repeated calls do not add
        /// duplicates; the project itself is not replaced despite being passed by ref.
        /// </summary>
        private void AddReferences(ref IProject newProject)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                if (newProject.SubProjects.Contains("CSCode"))
                {
                    if (!newProject.SubProjects["CSCode"].References.Contains(new SourceCode.ProjectSystem.AssemblyReference("System.Web.Services")))
                    {
                        newProject.SubProjects["CSCode"].References.Add(new SourceCode.ProjectSystem.AssemblyReference("System.Web.Services"));
                    }
                    if (!newProject.SubProjects["CSCode"].References.Contains(new SourceCode.ProjectSystem.AssemblyReference("SourceCode.Workflow.Authoring")))
                    {
                        newProject.SubProjects["CSCode"].References.Add(new SourceCode.ProjectSystem.AssemblyReference("SourceCode.Workflow.Authoring"));
                    }
                }
                if (newProject.SubProjects.Contains("CSWinWF"))
                {
                    if (!newProject.SubProjects["CSWinWF"].References.Contains(new SourceCode.ProjectSystem.AssemblyReference("System.Web.Services")))
                    {
                        newProject.SubProjects["CSWinWF"].References.Add(new SourceCode.ProjectSystem.AssemblyReference("System.Web.Services"));
                    }
                    if (!newProject.SubProjects["CSWinWF"].References.Contains(new SourceCode.ProjectSystem.AssemblyReference("SourceCode.Workflow.Authoring")))
                    {
                        newProject.SubProjects["CSWinWF"].References.Add(new SourceCode.ProjectSystem.AssemblyReference("SourceCode.Workflow.Authoring"));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the process the same way as GenerateWithStatus but skips validation and
        /// deployment, returning the compressed package as a Base64 string; any failure is returned
        /// as "&lt;Error&gt;message&lt;/Error&gt;" instead of thrown.
        /// </summary>
        public string Export(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString)
        {
            string returnString = "";
            string ActualUserName = "";
            string ProjectName = "";
            string FormName = "";

            IProject newProject = null;
            SourceCode.Workflow.Authoring.Process generalProcess = null;
            string projDir = "";

            try
            {
                ActualUserName = "";
                ProjectName = "";

                // Load the Process XML
                this.xmlProcess = new XmlDocument();
                this.xmlProcess.LoadXml(ProcessXML);

                // Load the InputData XML
                this.xmlInputData = new XmlDocument();
                this.xmlInputData.LoadXml(InputData);

                // Get the Project Prefix
                string projectPrefix = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");
                // Get the CALRELIO Process Output path
                string webOutputPath = GetXmlValue(this.xmlInputData, "InputData/Property[Name='WebOutputPath']/Value");

                // Get the FormName and then ProjectName.
                FormName = GetXmlValue(this.xmlProcess, "Process/WebWorkflowView/Name");
                ProjectName = GetXmlValue(this.xmlProcess, "Process/WebWorkflowView/Project");

                // Get the Context Type and store it
                string _ContextType = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ContextType']/Value");
                this._ContextType = GetXmlValue(this.xmlInputData, "InputData/Property[Name='ContextType']/Value");

                this._CurrentEnvironment = GetXmlValue(this.xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");

                this.exportServer = HostServerConnectionString;
                this.smartObjectServer = HostServerConnectionString;


                // Impersonate 
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Create the dynamic events client.
                    _dynamicEvents = new DynamicEvents(this.smartObjectServer);

                    // strip the username back to what we want for the project name...
                    if (UserName.IndexOf("\\") != -1)
                    {
                        ActualUserName = UserName.Split('\\')[1];
                    }
                    else
                    {
                        ActualUserName = UserName;
                    }

                    // create a new project folder
                    projDir = Path.GetTempPath();
                    projDir = Path.Combine(projDir, Path.GetRandomFileName().Replace(".", ""));
                    // Set the project name
                    if (ProjectName == "")
                    {
                        ProjectName = ToTitleCase(ActualUserName);
                    }
                }
                newProject = new SourceCode.ProjectSystem.Project(ProjectName, projDir + @"\");
                // Set the project name
                newProject.Name = ProjectName;
                // Save the project
                newProject.SaveAll();

                // Create new generic process
                generalProcess = new SourceCode.Workflow.Design.DefaultProcess();
                SourceCode.Workflow.Design.DefaultProcess process = (SourceCode.Workflow.Design.DefaultProcess)generalProcess;
                // Set the process name
                generalProcess.Name = FormName;
                // Create new process file (and save process object in to it).
                IProjectFile projectFile = newProject.CreateNewFile();
                projectFile.FileName = generalProcess.FileName;
                projectFile.Content = generalProcess;
                newProject.Files.Add(projectFile);
                projectFile.Save();

                // Process

                ProcessSetup(ref process, this.xmlInputData, this.xmlProcess, FormName, ProjectName, UserName);

                // Create XML Fields
                CreateActivityXMLFields(this.xmlProcess, ref process);
                // Create Process Data Fields
                CreateDataFields(this.xmlProcess, ref process);
                // Create the activities
                CreateActivies(this.xmlInputData, this.xmlProcess, ref process, UserName);
                // Create the Lines
                CreateLines(this.xmlProcess, ref process);
                // Create Calendar
                CreateWorkingHours(this.xmlProcess, ref process);
                // UpDate the fields we had to delay creation on due to dependancies
                ProcessCloseUp(ref process);

                // Show the process view.
                generalProcess.CurrentView = generalProcess.Views["ProcessView"];

                // Pass the process back to the primary objects.
                generalProcess = (SourceCode.Workflow.Authoring.Process)process;

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {

                    newProject.SaveAll();

                    // Compress the generated process
                    string projectFolder = newProject.FolderPath;
                    // The package name joins project and process names, for example project
                    // "Sales" and process "Leave" give "Sales-Leave.exe" in the project folder.
                    string exportName = newProject.Name + "-" + generalProcess.Name + ".exe";
                    generalProcess.Compress(Path.Combine(projectFolder, exportName), true);

                    // The whole package is read into memory and encoded, so the returned string is
                    // about four thirds the file size, and the file itself goes when the finally
                    // block deletes the temp folder.
                    returnString = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(projectFolder, exportName)));
                }
            }

            catch (Exception ex)
            {
                // Only the exception message is kept, unlike GenerateWithStatus, and the finally
                // block still runs cleanup before this value is returned.
                returnString = "<Error>" + ex.Message + "</Error>";
                return returnString;
            }

            finally // Clean-up
            {
                xmlProcess = null;
                xmlInputData = null;
                if (generalProcess != null)
                {
                    generalProcess.UnloadExtenderProjects();
                    generalProcess.Dispose();
                }
                if (newProject != null)
                {
                    newProject.Unload();
                    newProject.Dispose();
                }
                generalProcess = null;
                newProject = null;
                // Temp cleanup
                try
                {
                    if (Directory.Exists(projDir))
                    {
                        Directory.Delete(projDir, true); // recursive = true
                    }
                }
                catch
                {
                    // Ignore errors during forced delete.
                }

                if (_dynamicEvents != null)
                {
                    if (!_dynamicEvents.IsDisposed)
                    {
                        _dynamicEvents.Dispose();
                    }
                }
                _dynamicEvents = null;
            }

            return returnString;
        }

        /// <summary>
        /// Returns an empty string when the process may be deployed, or the ProcessExists message
        /// naming the owner stored in the existing process's input data when a process with this
        /// name in this project folder carries a different ProcessGuid.
        /// </summary>
        private String ProcessValidate(XmlDocument InputData, XmlDocument xmlProcess, string ProcessName, string ProjectName)
        {
            //Validates that the process being uploaded isn't going to overwrite another user's process.
            WorkflowManagementServer wm = new WorkflowManagementServer();
            ProcessSet ps = null;
            ProcessDataField pdf, pdf1;
            // The current thread principal is saved so the finally block can restore it after it
            // is replaced with the Windows identity for the server connection.
            IPrincipal curPrincipal = System.Threading.Thread.CurrentPrincipal;
            string functionReturn = "";

            try
            {
                // Set the Principal
                System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                functionReturn = "";
                string name = string.Empty;
                string listID = string.Empty;
                string processGuid = string.Empty;
                wm.CreateConnection();
                using (wm.Connection)
                {
                    // The connection uses smartObjectServer, so that field must be set before this
                    // method is called, as the public methods do.
                    wm.Connection.Open(this.smartObjectServer);
                    // Looks up the process set by project folder and process name; when the lookup
                    // throws, ps stays null and the catch returns an empty string, so generation
                    // goes on.
                    ps = wm.GetProcessFolders()[ProjectName].ProcessSets[ProcessName];
                    if ((InputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value") != null))
                        name = InputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value").InnerText;
                    if ((InputData.SelectSingleNode("InputData/Property[Name='SharePointListID']/Value") != null))
                        listID = InputData.SelectSingleNode("InputData/Property[Name='SharePointListID']/Value").InnerText;
                    processGuid = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Guid");
                    if (ps != null)
                    {
                        // The existing process's InputXml field holds the input data it was
                        // deployed with, which is where the owning user is read from.
                        pdf = wm.GetProcessDataFields(ps.ProcID)["InputXml"];
                        XmlDocument xmlExisting = new XmlDocument();
                        xmlExisting.LoadXml(pdf.InitialValue.ToString());
                        // Checks to see if the processguid is different. This is stored in the process data field ProcessGuid.
                        // Prevents the overwritting of another forms process.
                        if (wm.GetProcessDataFields(ps.ProcID)["ProcessGuid"] != null)
                        {
                            pdf1 = wm.GetProcessDataFields(ps.ProcID)["ProcessGuid"];
                            // The GUID comparison ignores case, so "ABC-1" and "abc-1" count as
                            // the same process and validation passes.
                            if (processGuid.ToLower() != pdf1.InitialValue.ToString().ToLower())
                            {
                                // When the stored input data has no LoggedInUser property, the
                                // Unknown resource text is shown as the owner.
                                functionReturn = String.Format(Resources.ProcessExists, (xmlExisting.SelectSingleNode("InputData/Property[Name='LoggedInUser']/Value") == null ? Resources.Unknown : xmlExisting.SelectSingleNode("InputData/Property[Name='LoggedInUser']/Value").InnerText));
                            }
                        }
                    }
                }
            }
            catch
            {
                // A failure after the process set was found still blocks the deployment, with the
                // owner reported as unknown; a failure before that returns an empty string.
                if (ps != null)
                {
                    // The process exists but its owner could not be determined.
                    functionReturn = String.Format(Resources.ProcessExists, Resources.Unknown);
                }
                else
                {
                    functionReturn = "";
                }
            }
            finally
            {
                wm = null;
                ps = null;
                pdf = null;
                // The saved principal is restored on every path so later code on this thread keeps
                // its original identity.
                if (curPrincipal != null)
                    System.Threading.Thread.CurrentPrincipal = curPrincipal;

            }
            return functionReturn;
        }
    }
}
