/*
 * Turns a web-designed workflow, given as process XML plus a settings XML, into a workflow project
 * in a throwaway temp folder, and then either deploys it to a server (Generate,
 * GenerateWithStatus) or packs it into an .exe file for download (Export). Each public method
 * parses both XML strings into shared instance fields and reads the server settings. It creates
 * the project and process file, then runs the same fixed chain of build helpers on the process
 * object. The deploy paths first call ProcessValidate to block name clashes with processes already
 * on the server. They then record the process in the database, compile, build a package from
 * server environment settings and deploy. Every path unloads and disposes the process and project
 * and deletes the temp folder in its finally block.
 */
using System;
using System.Xml;
using System.IO;
using System.CodeDom;
using System.Security.Principal;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.ProjectSystem;
using SourceCode.ProjectSystem.Deployment;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.WebDesigner.Utils;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    using DynamicEvents = SourceCode.WebDesigner.DynamicEvents.DynamicEvents;
    public partial class GenerateProcess
    {
        /// <summary>
        /// These two documents hold the parsed inputs for one call only: each public method sets
        /// them at its start and nulls them in its finally block, so calls on the same instance
        /// must not overlap.
        /// </summary>
        private XmlDocument xmlProcess;
        private XmlDocument xmlInputData;
        private WFIntegrationPropertyWizardDefinition procDefWFI;

        private InfoPathProcessPropertyWizardDefinition procDefIP;
        private FormTemplateItem FTI;
        private K2Field SmartObjectServer;
        private K2Field MailServer;

        /// <summary>
        /// Created per call from the SmartObject server setting and disposed in the finally block
        /// of the same call, so it never outlives one Generate, GenerateWithStatus or Export.
        /// </summary>
        private DynamicEvents _dynamicEvents;

        /// <summary>
        /// Returns the database id from SaveProcessXml when deployment succeeds, or a readable
        /// message when validation, compile or deploy fails. Any exception is rethrown as a new
        /// exception whose message is the full text of the inner exception, or of the exception
        /// itself.
        /// </summary>
        public string Generate(string UserName, int ProcessID, string InputData, string ProcessXML, string ConnectionString)
        {
            string result = "";
            string NTUserName = "";
            string ProjectName = "";
            string processDBStatusText = "";
            string procName = "";
            // Declared outside the try so the finally block can unload and dispose whatever was
            // created before a failure.
            var newProject = default(IProject);
            SourceCode.Workflow.Authoring.Process k2Process = default(SourceCode.Workflow.Authoring.Process);

            string tempPath = "";

            try {
                NTUserName = "";
                ProjectName = "";
                processDBStatusText = "";
                xmlProcess = new XmlDocument();
                // Malformed XML in either input throws here and surfaces through the catch below
                // as a rethrown exception.
                xmlProcess.LoadXml(ProcessXML);
                xmlInputData = new XmlDocument();
                xmlInputData.LoadXml(InputData);
                var InputProjectPrefix = this.GetXmlValue(xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");
                string OutputPath = this.GetXmlValue(xmlInputData, "InputData/Property[Name='OutputPath']/Value");
                procName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Name");
                ProjectName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Project");
                string ImpersonateUser = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");

                _ContextType = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");
                _CurrentEnvironment = GetXmlValue(xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");
                this.exportServer = GetXmlValue(xmlInputData, "InputData/Property[Name='ExportServer']/Value");
                this.smartObjectServer = GetXmlValue(xmlInputData, "InputData/Property[Name='SmartObjectServer']/Value");

                // Must follow the read of smartObjectServer just above, since the constructor
                // takes that setting.
                _dynamicEvents = new DynamicEvents(smartObjectServer);

                // Keeps only the part after the first backslash, e.g. "CORP\jdoe" gives "jdoe",
                // while "jdoe" stays as is. The result is used only as the fallback project name.
                if (UserName.IndexOf("\\") != -1) {
                    NTUserName = UserName.Split('\\')[1];
                } else {
                    NTUserName = UserName;
                }

                // GetTempFileName returns a full, rooted path, so Path.Combine returns that second
                // argument unchanged, and the dots are stripped to make a folder name. For example
                // "C:\Temp\tmp1A2B.tmp" becomes "C:\Temp\tmp1A2Btmp".
                tempPath = Path.GetTempPath();
                tempPath = Path.Combine(tempPath, Path.GetTempFileName().Replace(".", ""));

                // With no project name in the process XML, the user name in title case is used, so
                // processes without a project are grouped per user.
                if (ProjectName == "") {
                    ProjectName = this.ToTitleCase(NTUserName);
                }

                //Validate Process come from correct site and does not exist
                string result2 = this.ProcessValidate(xmlInputData, xmlProcess, procName, ProjectName);
                // ProcessValidate returns an empty string when there is no clash. Any other text
                // is a user-facing message and is returned in place of a deployment.
                if (result2 == "") {
                    // The trailing backslash makes the temp folder the project folder. SaveAll
                    // writes it to disk before the process file is added.
                    newProject = new SourceCode.ProjectSystem.Project(ProjectName, tempPath + "\\");
                    newProject.Name = ProjectName;
                    newProject.SaveAll();

                    // The process is attached to the project as file content before it is built,
                    // so the later SaveAll calls persist the finished process.
                    k2Process = new DefaultProcess();
                    var k2Proc = (DefaultProcess)k2Process;
                    k2Process.Name = procName;
                    var newFile = newProject.CreateNewFile();
                    newFile.FileName = k2Process.FileName;
                    newFile.Content = k2Process;
                    newProject.Files.Add(newFile);
                    newFile.Save();

                    // Build steps on the process object, in the same order in all three public
                    // methods; keep them aligned when changing one. Each takes the object by ref,
                    // so a helper may replace it.
                    ProcessSetup(ref k2Proc, xmlInputData, xmlProcess, procName, ProjectName, UserName);
                    CreateActivityXMLFields(xmlProcess, ref k2Proc);
                    CreateDataFields(xmlProcess, ref k2Proc);
                    CreateActivies(xmlInputData, xmlProcess, ref k2Proc, UserName);
                    CreateLines(xmlProcess, ref k2Proc);
                    CreateWorkingHours(xmlProcess, ref k2Proc);
                    ProcessCloseUp(ref k2Proc);

                    // Copies the possibly replaced instance back, so the finally block disposes
                    // the object that was actually built.
                    k2Process = k2Proc;

                    // Must run before the SaveAll and Compile below so the code subprojects build
                    // against the added assemblies.
                    AddReferences(ref newProject);
                    newProject.SaveAll();
                    // Stores the process XML with the saved state before compiling, so a database
                    // record exists even when compile or deploy fails. The returned text is later
                    // parsed as an int id and, on success, becomes the method's result.
                    processDBStatusText = SaveProcessXml(UserName, ProcessID, ProjectName, procName, this.GetXmlValue(xmlInputData, "InputData/Property[Name='PageId']/Value"), Resources.StateSaved, ProcessXML, ImpersonateUser, ConnectionString);

                    // On success a package is deployed. Otherwise the non-warning compile errors
                    // are gathered into the result.
                    DeploymentResults deployResult = newProject.Compile();
                    if (deployResult != null && deployResult.Successful == true) {
                        var newDp = new DeploymentPackage(newProject);
                        // The package gets a single environment named "Default", which is later
                        // selected and filled from the server's environment template.
                        DeploymentEnvironment envDefault = newDp.AddEnvironment("Default");

                        // Connects to the export server only long enough to copy the field values
                        // of the environment named by CurrentEnvironment. If that name is not in
                        // the default template, "Default" gets no copied fields.
                        EnvironmentSettingsManager environments = new EnvironmentSettingsManager(true, false);
                        environments.ConnectToServer(exportServer);
                        environments.InitializeSettingsManager(true);
                        environments.Refresh();

                        if (environments.EnvironmentTemplates.DefaultTemplate.Environments.Contains(_CurrentEnvironment)) {
                            foreach (EnvironmentField envField in environments.EnvironmentTemplates.DefaultTemplate.Environments[_CurrentEnvironment].EnvironmentFields) {
                                envDefault.Properties[envField.FieldName] = envField.Value;
                            }
                        }
                        environments.Disconnect();
                        environments = null;
                        
                        // Points the package at the management and SmartObject servers read from
                        // the settings XML and selects the environment created above.
                        newDp.SelectedEnvironment = "Default";
                        newDp.WorkflowManagementConnectionString = this.exportServer;
                        newDp.SmartObjectConnectionString = this.smartObjectServer;

                        newDp.DeploymentLabelName = "Web Export Label";
                        newDp.DeploymentLabelDescription = "";

                        // Generate sets the full user name, domain included, as the
                        // ImpersonateUser property of the selected environment.
                        newDp.Environments[newDp.SelectedEnvironment].Properties["ImpersonateUser"] = UserName;
                        newProject.SetProperty("PublishWorkflowService", "false");

                        newProject.CreateDeploymentPackage(newDp);

                        // Reuses deployResult, so the error handling below reads the deploy
                        // errors, not the compile errors.
                        deployResult = newProject.Deploy(newDp);
                        if (deployResult.Successful) {
                            // Marks the database record as deployed. A non-numeric id from
                            // SaveProcessXml throws here and reaches the catch.
                            SaveProcessStatus(int.Parse(processDBStatusText), Resources.StateDeployed, ConnectionString);
                            result = processDBStatusText;
                        } else {
                            // Joins every deploy error text, warnings included, with three spaces.
                            // An error numbered 24406 replaces whatever was gathered with
                            // Resources.ExportRights and stops the loop.
                            for (int i = 0; i < deployResult.Errors.Count; i++) {
                                if (deployResult.Errors[i].ErrorNumber == "24406") {
                                    result = Resources.ExportRights;
                                    break;
                                } else {
                                    result = result + deployResult.Errors[i].ErrorText + "   ";
                                }
                            }
                            // Makes sure a failed deployment never returns an empty string, which
                            // callers could take as success.
                            if (result == "") {
                                result = "FAILED - With no errors. Contact system administrator.";
                            }
                        }
                    } else {
                        // Warnings are skipped here and texts are joined with four spaces. Error
                        // number 24406 again replaces the gathered text and ends the loop.
                        for (int i = 0; i < deployResult.Errors.Count; i++) {
                            if (deployResult.Errors[i].IsWarning == false) {
                                if (deployResult.Errors[i].ErrorNumber == "24406") {
                                    result = Resources.ExportRights;
                                    break;
                                } else {
                                    result = result + deployResult.Errors[i].ErrorText + "    ";
                                }
                            }
                        }
                    }
                } else {
                    result = result2;
                }

            } catch (System.Exception ex) {
                // The original exception is not attached to the new one; only its ToString text,
                // stack trace included, goes into the new message.
                if (ex.InnerException != null) {
                    result = ex.InnerException.ToString();
                } else {
                    result = ex.ToString();
                }
                throw new System.Exception(result);
            } finally {
                // Runs on success and failure alike. The process is unloaded before the project
                // that holds it, and both references are cleared.
                xmlProcess = null;
                xmlInputData = null;
                if (k2Process != null) {
                    k2Process.UnloadExtenderProjects();
                    k2Process.Dispose();
                }
                if (newProject != null) {
                    newProject.Unload();
                    newProject.Dispose();
                }
                k2Process = null;
                newProject = null;

                // The temp folder is deleted recursively. A failed delete is ignored so it cannot
                // hide the method's real result or exception.
                try {
                    if (Directory.Exists(tempPath)) {
                        Directory.Delete(tempPath, true);
                    }
                } catch {
                    // No need to throw an exception as we cannot do anythign about the tmp file not existing
                }
                // Disposes only if not already disposed, then clears the field so the next call
                // builds a fresh instance.
                if (_dynamicEvents != null && _dynamicEvents.IsDisposed == false) {
                    _dynamicEvents.Dispose();
                }
                _dynamicEvents = null;
            }
            return result;
        } //End Generate

        /// <summary>
        /// Same flow as Generate, except that the caller's Status is stored by SaveProcessXml in
        /// place of the saved state, and no ImpersonateUser environment property is set on the
        /// package.
        /// </summary>
        public string GenerateWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string ConnectionString, string Status)
        {
            string result = "";
            string NTUserName = "";
            string ProjectName = "";
            string processDBStatusText = "";
            string procName = "";
            var newProject = default(IProject);
            SourceCode.Workflow.Authoring.Process k2Process = default(SourceCode.Workflow.Authoring.Process);

            string tempPath = "";

            try {
                NTUserName = "";
                ProjectName = "";
                processDBStatusText = "";
                xmlProcess = new XmlDocument();
                xmlProcess.LoadXml(ProcessXML);
                xmlInputData = new XmlDocument();
                xmlInputData.LoadXml(InputData);
                var InputProjectPrefix = this.GetXmlValue(xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");
                string OutputPath = this.GetXmlValue(xmlInputData, "InputData/Property[Name='OutputPath']/Value");
                procName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Name");
                ProjectName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Project");
                string ImpersonateUser = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");

                _ContextType = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");
                _CurrentEnvironment = GetXmlValue(xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");
                this.exportServer = GetXmlValue(xmlInputData, "InputData/Property[Name='ExportServer']/Value");
                this.smartObjectServer = GetXmlValue(xmlInputData, "InputData/Property[Name='SmartObjectServer']/Value");

                _dynamicEvents = new DynamicEvents(smartObjectServer);

                if (UserName.IndexOf("\\") != -1) {
                    NTUserName = UserName.Split('\\')[1];
                } else {
                    NTUserName = UserName;
                }

                tempPath = Path.GetTempPath();
                tempPath = Path.Combine(tempPath, Path.GetTempFileName().Replace(".", ""));

                if (ProjectName == "") {
                    ProjectName = this.ToTitleCase(NTUserName);
                }

                //Validate Process come from correct site and does not exist
                string result2 = this.ProcessValidate(xmlInputData, xmlProcess, procName, ProjectName);
                if (result2 == "") {
                    newProject = new SourceCode.ProjectSystem.Project(ProjectName, tempPath + "\\");
                    newProject.Name = ProjectName;
                    newProject.SaveAll();

                    k2Process = new DefaultProcess();
                    var k2Proc = (DefaultProcess)k2Process;
                    k2Process.Name = procName;
                    var newFile = newProject.CreateNewFile();
                    newFile.FileName = k2Process.FileName;
                    newFile.Content = k2Process;
                    newProject.Files.Add(newFile);
                    newFile.Save();

                    ProcessSetup(ref k2Proc, xmlInputData, xmlProcess, procName, ProjectName, UserName);
                    CreateActivityXMLFields(xmlProcess, ref k2Proc);
                    CreateDataFields(xmlProcess, ref k2Proc);
                    CreateActivies(xmlInputData, xmlProcess, ref k2Proc, UserName);
                    CreateLines(xmlProcess, ref k2Proc);
                    CreateWorkingHours(xmlProcess, ref k2Proc);
                    ProcessCloseUp(ref k2Proc);

                    k2Process = k2Proc;

                    AddReferences(ref newProject);
                    newProject.SaveAll();
                    // Status is written with the initial record. After a successful deploy it is
                    // replaced by the deployed state, as in Generate.
                    processDBStatusText = SaveProcessXml(UserName, 
                                                         ProcessID, 
                                                         ProjectName, 
                                                         procName, 
                                                         this.GetXmlValue(xmlInputData, "InputData/Property[Name='PageId']/Value"), 
                                                         Status, 
                                                         ProcessXML, 
                                                         ImpersonateUser, 
                                                         ConnectionString);

                    DeploymentResults deployResult = newProject.Compile();
                    if (deployResult != null && deployResult.Successful == true) {
                        var newDp = new DeploymentPackage(newProject);
                        DeploymentEnvironment envDefault = newDp.AddEnvironment("Default");

                        EnvironmentSettingsManager environments = new EnvironmentSettingsManager(true, false);
                        environments.ConnectToServer(exportServer);
                        environments.InitializeSettingsManager(true);
                        environments.Refresh();

                        if (environments.EnvironmentTemplates.DefaultTemplate.Environments.Contains(_CurrentEnvironment)) {
                            foreach (EnvironmentField envField in environments.EnvironmentTemplates.DefaultTemplate.Environments[_CurrentEnvironment].EnvironmentFields) {
                                envDefault.Properties[envField.FieldName] = envField.Value;
                            }
                        }
                        environments.Disconnect();
                        environments = null;

                        newDp.SelectedEnvironment = "Default";
                        newDp.WorkflowManagementConnectionString = this.exportServer;
                        newDp.SmartObjectConnectionString = this.smartObjectServer;

                        newDp.DeploymentLabelName = "Web Export Label";
                        newDp.DeploymentLabelDescription = "";

                        newProject.SetProperty("PublishWorkflowService", "false");

                        newProject.CreateDeploymentPackage(newDp);

                        // A successful deploy returns the database id. Failures produce the same
                        // error text rules as Generate.
                        deployResult = newProject.Deploy(newDp);
                        if (deployResult.Successful) {
                            SaveProcessStatus(int.Parse(processDBStatusText), Resources.StateDeployed, ConnectionString);
                            result = processDBStatusText;
                        } else {
                            for (int i = 0; i < deployResult.Errors.Count; i++) {
                                if (deployResult.Errors[i].ErrorNumber == "24406") {
                                    result = Resources.ExportRights;
                                    break;
                                } else {
                                    result = result + deployResult.Errors[i].ErrorText + "   ";
                                }
                            }
                            if (result == "") {
                                result = "FAILED - With no errors. Contact system administrator.";
                            }
                        }
                    } else {
                        for (int i = 0; i < deployResult.Errors.Count; i++) {
                            if (deployResult.Errors[i].IsWarning == false) {
                                if (deployResult.Errors[i].ErrorNumber == "24406") {
                                    result = Resources.ExportRights;
                                    break;
                                } else {
                                    result = result + deployResult.Errors[i].ErrorText + "    ";
                                }
                            }
                        }
                    }
                } else {
                    result = result2;
                }

            } catch (System.Exception ex) {
                if (ex.InnerException != null) {
                    result = ex.InnerException.ToString();
                } else {
                    result = ex.ToString();
                }
                throw new System.Exception(result);
            } finally {
                xmlProcess = null;
                xmlInputData = null;
                if (k2Process != null) {
                    k2Process.UnloadExtenderProjects();
                    k2Process.Dispose();
                }
                if (newProject != null) {
                    newProject.Unload();
                    newProject.Dispose();
                }
                k2Process = null;
                newProject = null;

                try {
                    if (Directory.Exists(tempPath)) {
                        Directory.Delete(tempPath, true);
                    }
                } catch {
                    // No need to throw an exception as we cannot do anythign about the tmp file not existing
                }
                if (_dynamicEvents != null && _dynamicEvents.IsDisposed == false) {
                    _dynamicEvents.Dispose();
                }
                _dynamicEvents = null;
            }
            return result;
        } //End GenerateWithStatus

        /// <summary>
        /// Adds the web services, SharePoint client and authoring assemblies to the CSCode
        /// subproject, plus the SharePoint common assembly to CSWinWF, each only if that subproject
        /// exists. Every reference is checked with Contains before Add, so repeated calls add no
        /// duplicates.
        /// </summary>
        private void AddReferences(ref IProject newProject)
        {
            if (newProject.SubProjects.Contains("CSCode")) {
                // File-based references are built from the configuration folder, so these
                // assemblies must exist there for the compile in Generate to find them.
                if (!(newProject.SubProjects["CSCode"].References.Contains(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"))))) {
                    newProject.SubProjects["CSCode"].References.Add(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll")));
                }
                if (!(newProject.SubProjects["CSCode"].References.Contains(new AssemblyReference("System.Web.Services")))) {
                    newProject.SubProjects["CSCode"].References.Add(new AssemblyReference("System.Web.Services"));
                }
                if (!(newProject.SubProjects["CSCode"].References.Contains(new AssemblyReference("SourceCode.Workflow.Authoring")))) {
                    newProject.SubProjects["CSCode"].References.Add(new AssemblyReference("SourceCode.Workflow.Authoring"));
                }
            }
            if (newProject.SubProjects.Contains("CSWinWF")) {
                if (!(newProject.SubProjects["CSWinWF"].References.Contains(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"))))) {
                    newProject.SubProjects["CSWinWF"].References.Add(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll")));
                }
                if (!(newProject.SubProjects["CSWinWF"].References.Contains(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.SharePoint.Common.dll"))))) {
                    newProject.SubProjects["CSWinWF"].References.Add(new AssemblyReference(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.SharePoint.Common.dll")));
                }
                if (!(newProject.SubProjects["CSWinWF"].References.Contains(new AssemblyReference("System.Web.Services")))) {
                    newProject.SubProjects["CSWinWF"].References.Add(new AssemblyReference("System.Web.Services"));
                }
                if (!(newProject.SubProjects["CSWinWF"].References.Contains(new AssemblyReference("SourceCode.Workflow.Authoring")))) {
                    newProject.SubProjects["CSWinWF"].References.Add(new AssemblyReference("SourceCode.Workflow.Authoring"));
                }
            }
        }

        /// <summary>
        /// Builds the same process as Generate but skips validation, the database and deployment.
        /// It compresses the process into "&lt;project&gt;-&lt;process&gt;.exe", copies that to the
        /// WebOutputPath setting and returns the file name. Errors are returned, not thrown, as
        /// "&lt;Error&gt;message&lt;/Error&gt;".
        /// </summary>
        public string Export(string UserName, int ProcessID, string InputData, string ProcessXML, string ConnectionString)
        {
            string result = "";
            string NTUserName = "";
            string ProjectName = "";
            var newProject = default(IProject);
            SourceCode.Workflow.Authoring.Process k2Process = default(SourceCode.Workflow.Authoring.Process);

            string exportPath = "";
            string procName = "";
            string tempPath = "";

            try {
                NTUserName = "";
                ProjectName = "";
                xmlProcess = new XmlDocument();
                xmlProcess.LoadXml(ProcessXML);
                xmlInputData = new XmlDocument();
                xmlInputData.LoadXml(InputData);
                var InputProjectPrefix = GetXmlValue(xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");
                string OutputPath = GetXmlValue(xmlInputData, "InputData/Property[Name='OutputPath']/Value");
                // The copy below joins this value and the file name by plain concatenation, so the
                // setting must end with a path separator.
                exportPath = GetXmlValue(xmlInputData, "InputData/Property[Name='WebOutputPath']/Value");
                procName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Name");
                ProjectName = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Project");
                string ImpersonateUser = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");

                _ContextType = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");
                _CurrentEnvironment = GetXmlValue(xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");
                this.exportServer = GetXmlValue(xmlInputData, "InputData/Property[Name='ExportServer']/Value");
                this.smartObjectServer = GetXmlValue(xmlInputData, "InputData/Property[Name='SmartObjectServer']/Value");

                _dynamicEvents = new DynamicEvents(smartObjectServer);

                if (UserName.IndexOf("\\") != -1) {
                    NTUserName = UserName.Split('\\')[1];
                } else {
                    NTUserName = UserName;
                }

                tempPath = Path.GetTempPath();
                tempPath = Path.Combine(tempPath, Path.GetTempFileName().Replace(".", ""));

                if (ProjectName == "") {
                    ProjectName = this.ToTitleCase(NTUserName);
                }

                newProject = new SourceCode.ProjectSystem.Project(ProjectName, tempPath + "\\");
                newProject.Name = ProjectName;
                newProject.SaveAll();

                k2Process = new DefaultProcess();
                var k2Proc = (DefaultProcess)k2Process;
                k2Process.Name = procName;
                var newFile = newProject.CreateNewFile();
                newFile.FileName = k2Process.FileName;
                newFile.Content = k2Process;
                newProject.Files.Add(newFile);
                newFile.Save();

                ProcessSetup(ref k2Proc, xmlInputData, xmlProcess, procName, ProjectName, UserName);
                CreateActivityXMLFields(xmlProcess, ref k2Proc);
                CreateDataFields(xmlProcess, ref k2Proc);
                CreateActivies(xmlInputData, xmlProcess, ref k2Proc, UserName);
                CreateLines(xmlProcess, ref k2Proc);
                CreateWorkingHours(xmlProcess, ref k2Proc);
                ProcessCloseUp(ref k2Proc);

                // Sets the "ProcessView" view as current before the save and compress, so the
                // packed file opens on that view.
                k2Proc.CurrentView = k2Proc.Views["ProcessView"];

                k2Process = k2Proc;

                newProject.SaveAll();

                string projectFilePath = newProject.FolderPath;
                // For project "Sales" and process "Leave" this gives "Sales-Leave.exe".
                string exportFileName = newProject.Name + "-" + k2Process.Name + ".exe";
                // Rejects names with invalid file-name characters or any path part, such as "..\",
                // before the name is used in Path.Combine and in the copy target.
                if (exportFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || exportFileName != Path.GetFileName(exportFileName)) {
                    throw new ArgumentException("Invalid export file name: " + exportFileName);
                }
                // Writes the package into the temp project folder first. The copy then overwrites
                // any earlier export of the same name, and the temp copy goes with the folder in
                // the finally block.
                k2Process.Compress(Path.Combine(projectFilePath, exportFileName), true);
                File.Copy(Path.Combine(projectFilePath, exportFileName), exportPath + exportFileName, true);
                result = exportFileName;

            } catch (System.Exception ex) {
                // Only the message is kept, with no stack trace, wrapped so the caller can tell an
                // error from a file name.
                result = "<Error>" + ex.Message + "</Error>";
            } finally {
                xmlProcess = null;
                xmlInputData = null;
                if (k2Process != null) {
                    k2Process.UnloadExtenderProjects();
                    k2Process.Dispose();
                }
                if (newProject != null) {
                    newProject.Unload();
                    newProject.Dispose();
                }
                k2Process = null;
                newProject = null;
                try {
                    if (Directory.Exists(tempPath)) {
                        Directory.Delete(tempPath, true);
                    }
                } catch {
                    // No need to throw an exception as we cannot do anythign about the tmp file not existing
                }
                if (_dynamicEvents != null && _dynamicEvents.IsDisposed == false) {
                    _dynamicEvents.Dispose();
                }
                _dynamicEvents = null;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when the named process is free to deploy or already belongs to
        /// the same workflow, site and list. Otherwise it returns a formatted message naming the
        /// owner or the site and list that already use the name. Any exception inside also yields
        /// an empty string, which callers treat as passing.
        /// </summary>
        private string ProcessValidate(XmlDocument InputData, XmlDocument xmlProcess, string ProcessName, string ProjectName)
        {
            var wfm = new WorkflowManagementServer();
            ProcessSet procSet = null;
            ProcessDataField procData, procGuid;
            XmlDocument procXml = null;
            string siteUrl = "";
            string listId = "";
            string workflowGuid = "";
            string result = "";

            try {
                wfm.CreateConnection();
                // Connects with the SmartObject server setting read in the calling method, so it
                // must be called after that field is set.
                wfm.Connection.Open(this.smartObjectServer);
                // Looks up the existing process set by project folder and process name. When the
                // set is null, no checks run and the result stays empty.
                procSet = wfm.GetProcessFolders()[ProjectName].ProcessSets[ProcessName];

                siteUrl = InputData.SelectSingleNode("InputData/Property[Name='SiteUrl']/Value").InnerText;
                // ListId is optional; when it is missing it counts as an empty string for the
                // comparison below.
                listId = InputData.SelectSingleNode("InputData/Property[Name='ListId']/Value") == null ? "" : InputData.SelectSingleNode("InputData/Property[Name='ListId']/Value").InnerText;
                workflowGuid = this.GetXmlValue(xmlProcess, "Process/WebWorkflowView/Guid");
                
                if (procSet != null) {
                    // The InputXml data field holds the settings XML stored for the deployed
                    // process, and it is compared with the incoming settings below.
                    procData = wfm.GetProcessDataFields(procSet.ProcID)["InputXml"];
                    procXml = new XmlDocument();
                    procXml.LoadXml(procData.InitialValue.ToString());

                    // Only when the stored process has a ProcessGuid field is the incoming
                    // WebWorkflowView Guid compared with it, ignoring case. A different Guid means
                    // another workflow owns the name, and the message names the stored
                    // LoggedInUser, or Unknown if there is none.
                    if (wfm.GetProcessDataFields(procSet.ProcID)["ProcessGuid"] != null) {
                        procGuid = wfm.GetProcessDataFields(procSet.ProcID)["ProcessGuid"];
                        if (workflowGuid.ToLower() != procGuid.InitialValue.ToString().ToLower()) {
                            result = string.Format(Resources.ProcessExists,
                                (procXml.SelectSingleNode("InputData/Property[Name='LoggedInUser']/Value") == null ? Resources.Unknown : procXml.SelectSingleNode("InputData/Property[Name='LoggedInUser']/Value").InnerText));
                        }
                    }

                    // Site and list are checked only for the same workflow. The list check runs
                    // second, so when both differ the list message overwrites the site message.
                    if (result == "") {
                        string siteUrlProc = procXml.SelectSingleNode("InputData/Property[Name='SiteUrl']/Value").InnerText;
                        string listIdProc = procXml.SelectSingleNode("InputData/Property[Name='ListId']/Value") == null ? "" : procXml.SelectSingleNode("InputData/Property[Name='ListId']/Value").InnerText;
                        // Used in the messages when the stored XML has no ListName, e.g. NoList
                        // followed by " " and the lowercased stored list id.
                        string listNameProc = Resources.NoList + " " + listIdProc.ToLower();
                        if (procXml.SelectSingleNode("InputData/Property[Name='ListName']/Value") != null) {
                            listNameProc = procXml.SelectSingleNode("InputData/Property[Name='ListName']/Value").InnerText;
                        }
                        if (siteUrl.ToLower() != siteUrlProc.ToLower()) {
                            result = string.Format(Resources.ProcessExistsSite, siteUrlProc, listNameProc);
                        }
                        if (listId.ToLower() != listIdProc.ToLower()) {
                            result = string.Format(Resources.ProcessExistsList, siteUrlProc, listNameProc);
                        }
                    }
                }
            } catch {
                result = "";
            } finally {
                // Closes the connection only if it is open, whichever branch or exception ended
                // the checks.
                procXml = null;
                if (wfm != null && wfm.Connection.IsConnected) {
                    wfm.Connection.Close();
                }
                wfm = null;
                procSet = null;
                procData = null;
            }

            return result;
        }
    }
}
