/*
 * Prepares ASPX start and task forms for a SharePoint workflow feature. It checks that page and
 * assembly paths are set and the files exist, uploads them to the site, and fills the
 * K2SPStartForms and K2SPTaskForm objects that ConfigureEvent hands to the feature. Handling
 * depends on FormsSource. Default needs no files, and CustomBuild uses the paths it is given.
 * Publish first builds the CSWebsiteWI folder under the current directory through a web deployment
 * project with MSBuild, then takes the .ascx pages and a .dll from its publish output. Problems go
 * into the DeploymentEventLog property, which callers read after the build methods return. A
 * Publish build that fails throws an exception made from the logged errors.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.EnterpriseServices.Internal;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Management;
using SourceCode.SmartObjects.Management;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Utilities;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using SourceCode.DeploymentTasks.SharePoint.Properties;

namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public class ConfigureASPX
    {
        public ConfigureASPX()
        {
            // Each instance starts with its own log; HasPublishedWebsite also recreates it if a
            // caller has set it to null.
            DeploymentEventLog = new DeploymentEventLog();
        }

        #region Methods
        /// <summary>
        /// Only the association form's FormsSource picks the branch, yet both forms are checked.
        /// Default is always ready. CustomBuild and Publish need all four paths non-empty and all
        /// four files present. ContentType, and any source with no case here, is never ready. Any
        /// exception, such as a null form or path, also yields false.
        /// </summary>
        private bool IsControlsReady(IntegrationObject integration)
        {
            try
            {
                bool blnReady = false;
                bool blnFileReady = false;
                switch (integration.AssociationForm.FormsSource)
                {
                    case FormsSources.Default:
                        blnReady = true;
                        blnFileReady = true;
                        break;
                    case FormsSources.CustomBuild:
                        blnReady = ((integration.AssociationForm.PagePath != string.Empty) &&
                                    (integration.AssociationForm.AssemblyPath != string.Empty) &&
                                    (integration.InstantiationForm.PagePath != string.Empty) &&
                                    (integration.InstantiationForm.AssemblyPath != string.Empty));
                        blnFileReady = (File.Exists(integration.AssociationForm.PagePath) &&
                                    File.Exists(integration.AssociationForm.AssemblyPath) &&
                                    File.Exists(integration.InstantiationForm.PagePath) &&
                                    File.Exists(integration.InstantiationForm.AssemblyPath));
                        break;
                    case FormsSources.Publish:
                        blnReady = ((integration.AssociationForm.PagePath != string.Empty) &&
                                    (integration.AssociationForm.AssemblyPath != string.Empty) &&
                                    (integration.InstantiationForm.PagePath != string.Empty) &&
                                    (integration.InstantiationForm.AssemblyPath != string.Empty));
                        blnFileReady = (File.Exists(integration.AssociationForm.PagePath) &&
                                    File.Exists(integration.AssociationForm.AssemblyPath) &&
                                    File.Exists(integration.InstantiationForm.PagePath) &&
                                    File.Exists(integration.InstantiationForm.AssemblyPath));
                        break;
                    case FormsSources.ContentType:
                        break;
                }
                return (blnReady && blnFileReady);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A task form is usable only when its name, page path and assembly path are non-empty and
        /// both files exist; any exception yields false.
        /// </summary>
        public bool CheckTaskFormDetails(WorkflowFormEventItem eventItem)
        {
            try
            {
                bool blnURLReady = ((eventItem.Name != string.Empty) && (eventItem.PagePath != string.Empty) && (eventItem.AssemblyPath != string.Empty));
                bool blnPathReady = ((File.Exists(eventItem.PagePath)) && (File.Exists(eventItem.AssemblyPath)));
                return (blnURLReady && blnPathReady);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the same test as CheckTaskFormDetails.
        /// </summary>
        public bool IsASPXsReady(WorkflowFormEventItem taskForm)
        {
            try
            {
                bool blnURLReady = ((taskForm.Name != string.Empty) && (taskForm.PagePath != string.Empty) && (taskForm.AssemblyPath != string.Empty));
                bool blnPathReady = ((File.Exists(taskForm.PagePath)) && (File.Exists(taskForm.AssemblyPath)));
                return (blnURLReady && blnPathReady);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The WorkflowAssociations helper is bound to the site and disposed after the single
        /// upload; its boolean result is passed straight back.
        /// </summary>
        private bool UploadFile(string SiteURL, string File, string Assembly, System.Net.CredentialCache credentialCache)
        {
            using (SourceCode.Workflow.SharePoint.Common.WorkflowAssociations objWorkflowAssociation = new SourceCode.Workflow.SharePoint.Common.WorkflowAssociations(SiteURL))
            {
                return objWorkflowAssociation.UploadASPXPageFiles(File, Assembly, credentialCache);
            }
        }

        public K2SPStartForms BuildASPXStartForms(IntegrationObject integration)
        {
            K2SPStartForms objStartForms = new K2SPStartForms();
            // Starts true so that sources with no upload, such as Default or ContentType, never
            // trigger the warning at the end.
            bool blnFilesUpdated = true;
            switch (integration.AssociationForm.FormsSource)
            {
                case FormsSources.CustomBuild:
                    // If the files are not ready, nothing is uploaded and the flag stays true; the
                    // start forms are still filled from the given paths.
                    if (IsControlsReady(integration))
                    {
                        blnFilesUpdated = UploadFile(integration.SiteURL, integration.AssociationForm.PagePath, integration.AssociationForm.AssemblyPath, integration.CredCache);
                        blnFilesUpdated &= UploadFile(integration.SiteURL, integration.InstantiationForm.PagePath, integration.InstantiationForm.AssemblyPath, integration.CredCache);
                    }
                    break;
                case FormsSources.Publish:
                    // GetFullPath resolves against the process's current directory, so the website
                    // folder depends on where the build runs.
                    integration.WebSitePath = System.IO.Path.GetFullPath("CSWebsiteWI");
                    // The exception message joins every error logged so far, one per line.
                    if (!HasPublishedWebsite(integration.WebSitePath))
                    {
                        var errors = string.Empty;
                        foreach (var error in DeploymentEventLog.Errors)
                        {
                            errors += error.Message + Environment.NewLine;
                        }
                        throw new Exception(errors);
                    }
                    // The loop keeps the last .dll in the order GetFiles returns them. If the bin
                    // folder is missing or holds no .dll, the path stays empty and IsControlsReady
                    // later fails, so nothing is uploaded.
                    string sAssemblyPathFolder = integration.WebSitePath + @"\publish\bin";
                    string sAssemblyPath = "";
                    if (System.IO.Directory.Exists(sAssemblyPathFolder))
                    {
                        foreach (string file in System.IO.Directory.GetFiles(sAssemblyPathFolder))
                        {
                            if (SourceCode.Workflow.Common.IO.Files.GetFileExtension(file).ToLower().Equals(".dll"))
                            {
                                sAssemblyPath = file;
                            }
                        }
                    }
                    // "Approve" becomes "Approve.ascx". A name that already contains ".ascx"
                    // anywhere, in any case, is left alone.
                    if (!integration.AssociationForm.Name.ToLower().Contains(".ascx"))
                        integration.AssociationForm.Name += ".ascx";
                    if (!integration.InstantiationForm.Name.ToLower().Contains(".ascx"))
                        integration.InstantiationForm.Name += ".ascx";

                    integration.AssociationForm.PageType = ASPXPageTypes.ASCX;
                    // With WebSitePath "C:\work\CSWebsiteWI" and name "Approve.ascx", this gives
                    // "C:\work\CSWebsiteWI\publish\Approve.ascx".
                    integration.AssociationForm.PagePath = integration.WebSitePath + @"\publish\" + integration.AssociationForm.Name;
                    integration.AssociationForm.AssemblyPath = sAssemblyPath;

                    integration.InstantiationForm.PageType = ASPXPageTypes.ASCX;
                    integration.InstantiationForm.PagePath = integration.WebSitePath + @"\publish\" + integration.InstantiationForm.Name;
                    integration.InstantiationForm.AssemblyPath = sAssemblyPath;
                    if (IsControlsReady(integration))
                    {
                        // Here both results are ANDed into the initial true, so either failed
                        // upload turns the flag false.
                        blnFilesUpdated &= UploadFile(integration.SiteURL, integration.AssociationForm.PagePath, integration.AssociationForm.AssemblyPath, integration.CredCache);
                        blnFilesUpdated &= UploadFile(integration.SiteURL, integration.InstantiationForm.PagePath, integration.InstantiationForm.AssemblyPath, integration.CredCache);
                    }
                    break;
            }
            // The name, ASCX page and ASPX page all start as the bare form name; only CustomBuild
            // forms get their ASPX page moved under the _layouts path.
            objStartForms.AssociationFormName = integration.AssociationForm.Name;
            objStartForms.AssociationFormASCXPage = integration.AssociationForm.Name;
            objStartForms.AssociationFormASPXPage = integration.AssociationForm.Name;
            if (integration.AssociationForm.FormsSource == FormsSources.CustomBuild)
            {
                objStartForms.AssociationFormASPXPage = "_layouts/k2belberapages/" + integration.AssociationForm.Name;
            }
            objStartForms.AssociationFormAssembly = integration.AssociationForm.AssemblyPath;
            objStartForms.AssociationFormPath = integration.AssociationForm.PagePath;
            objStartForms.AssociationFormDefaultPage = ConfigureEvent.GetPageCode(integration.AssociationForm.DefaultFormType.ToString());
            objStartForms.AssociationFormPageType = (PageTypes)Enum.Parse(typeof(ASPXPageTypes), integration.AssociationForm.PageType.ToString());
            objStartForms.AssociationFormURN = integration.AssociationForm.URL;
            objStartForms.InstantiationFormName = integration.InstantiationForm.Name;
            objStartForms.InstantiationFormASCXPage = integration.InstantiationForm.Name;
            objStartForms.InstantiationFormASPXPage = integration.InstantiationForm.Name;
            if (integration.InstantiationForm.FormsSource == FormsSources.CustomBuild)
            {
                objStartForms.InstantiationFormASPXPage = "_layouts/k2belberapages/" + integration.InstantiationForm.Name;
            }
            objStartForms.InstantiationFormAssembly = integration.InstantiationForm.AssemblyPath;
            objStartForms.InstantiationFormPath = integration.InstantiationForm.PagePath;
            objStartForms.InstantiationFormDefaultPage = ConfigureEvent.GetPageCode(integration.AssociationForm.DefaultFormType.ToString());
            objStartForms.InstantiationFormPageType = (PageTypes)Enum.Parse(typeof(ASPXPageTypes), integration.InstantiationForm.PageType.ToString());
            objStartForms.InstantiationFormURN = integration.InstantiationForm.URL;
            //Currently only ASPX is supported
            objStartForms.FormsType = SPFormTypes.ASPX;
            // A failed upload is logged as an error, but the start forms are still returned and
            // used.
            if (!blnFilesUpdated)
            {
                DeploymentEventLog.Add(LogLevel.Error, "ConfigureAspx", Resources.WarningAspxPageFilesNotUpdated, new Exception(Resources.WarningAspxPageFilesNotUpdated));
            }
            return objStartForms;
        }

        /// <summary>
        /// Default page codes: 0 = Basic, 1 = SimpleForward, 2 = AdvancedRouting
        /// </summary>
        public K2SPTaskForm BuildWorkflowASPXTaskForms(IntegrationObject integration, WorkflowFormEventItem TaskForm)
        {
            // Fills the task form by source. Default sets only the default page code, through
            // GetPageCode. CustomBuild updates a content type and uploads the files. Publish
            // builds the website and uploads the .ascx page. ContentType and OOTB pass the given
            // content type ID through. Any other source returns an object holding only TaskType.
            K2SPTaskForm objTaskForms = new K2SPTaskForm();
            string NewContentTypeID = "";
            objTaskForms.TaskType = TaskForm.TaskType;
            
            bool blnFilesUpdated = true;
            switch (TaskForm.FormsSource)
            {
                case SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.Default:                   
                    objTaskForms.TaskFormDefaultPage = ConfigureEvent.GetPageCode(TaskForm.DefaultFormType.ToString());
                    objTaskForms.TaskFormAssemblyName = "";
                    objTaskForms.TaskFormName = "";
                    objTaskForms.TaskContentTypeID = "";
                    break;
                case SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.CustomBuild:
                    // If the page file is missing, the CustomBuild form keeps only its TaskType,
                    // with no name or content type ID.
                    if (File.Exists(TaskForm.PagePath))
                    {
                        if (CheckTaskFormDetails(TaskForm))
                        {
                            SourceCode.Workflow.SharePoint.Common.ContentTypes objContentType = new SourceCode.Workflow.SharePoint.Common.ContentTypes(integration.SiteURL);
                            using (objContentType)
                            {
                                // The content type update runs before the upload, and its returned
                                // ID is what the task form carries. If the details check fails,
                                // the ID stays empty.
                                NewContentTypeID = objContentType.UpdateFeatureWithAspxTaskFormContentType(integration.WorkflowFullName, integration.SiteURL, TaskForm.PagePath, TaskForm.AssemblyPath, integration.CredCache);
                            }
                        }

                        if (CheckTaskFormDetails(TaskForm))
                        {
                            blnFilesUpdated &= UploadFile(integration.SiteURL, TaskForm.PagePath, TaskForm.AssemblyPath, integration.CredCache);
                        }
                        objTaskForms.TaskFormPage = TaskForm.Name;
                        objTaskForms.TaskFormAssemblyName = TaskForm.AssemblyPath;
                        objTaskForms.TaskFormName = TaskForm.Name;                       
                        objTaskForms.TaskContentTypeID = NewContentTypeID;
                    }
                    break;
                case SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.Publish:
                    // Follows the same publish-and-locate-assembly path as BuildASPXStartForms.
                    integration.WebSitePath = System.IO.Path.GetFullPath("CSWebsiteWI");
                    if (!HasPublishedWebsite(integration.WebSitePath))
                    {
                        var errors = string.Empty;
                        foreach (var error in DeploymentEventLog.Errors)
                        {
                            errors += error.Message + Environment.NewLine;
                        }
                        throw new Exception(errors);
                    }
                    string sAssemblyPathFolder = integration.WebSitePath + @"\publish\bin";
                    string sAssemblyPath = "";
                    if (System.IO.Directory.Exists(sAssemblyPathFolder))
                    {
                        foreach (string file in System.IO.Directory.GetFiles(sAssemblyPathFolder))
                        {
                            if (SourceCode.Workflow.Common.IO.Files.GetFileExtension(file).ToLower().Equals(".dll"))
                            {
                                sAssemblyPath = file;
                            }
                        }
                    }
                    if (!TaskForm.Name.ToLower().Contains(".ascx"))
                        TaskForm.Name += ".ascx";
                    objTaskForms.TaskFormName = TaskForm.Name;
                    objTaskForms.TaskFormPage = TaskForm.Name;                    
                    objTaskForms.TaskContentTypeID = "";
                    objTaskForms.PageType = PageTypes.ASCX;

                    // TaskFormName already ends in .ascx here, so the path points at the published
                    // control.
                    TaskForm.PagePath = integration.WebSitePath + @"\publish\" + objTaskForms.TaskFormName;
                    TaskForm.AssemblyPath = sAssemblyPath;
                    TaskForm.PageType = ASPXPageTypes.ASCX;
                    if (CheckTaskFormDetails(TaskForm))
                    {
                        // Unlike the CustomBuild branch, this upload's result is not recorded.
                        UploadFile(integration.SiteURL, TaskForm.PagePath, TaskForm.AssemblyPath, integration.CredCache);
                    }
                    break;
                case SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.ContentType:
                    objTaskForms.TaskContentTypeID = TaskForm.ContentTypeID;
                    break;                   
                case SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.OOTB:
                    objTaskForms.TaskContentTypeID = TaskForm.ContentTypeID;                    
                    break;
            }            
            return objTaskForms;
        }

        public K2SPModificationForm BuildWorkflowASPXModificationForms()
        {
            return null;
        }

        /// <summary>
        /// Returns the currently executing framework directory
        /// </summary>
        /// <returns>String</returns>
        public static string GetCurrentFrameworkPath()
        {
            // Starts from the parent of the system directory; for example, C:\Windows\System32
            // gives C:\Windows\Microsoft.Net\Framework.
            string listFolder = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), @"Microsoft.Net\Framework");
            // For runtime version 4.0.30319.42000, Major is 4, MajorRevision (the high 16 bits of
            // Revision) is 0 and Build is 30319, giving "v4.0.30319".
            string executeFolder = "v" + Environment.Version.Major + "." + Environment.Version.MajorRevision + "." + Environment.Version.Build;
            return Path.Combine(listFolder, executeFolder);
        }

        /// <summary>
        /// Builds the web site with the available web deployment project files
        /// </summary>
        /// <param name="sWebSitePath">String representing the path to the web site to publish</param>
        /// <returns>True if one of the project files was built</returns>
        private bool HasPublishedWebsite(string sWebSitePath)
        {
            // Any exception, whether from reading files or from building, makes the method report
            // false.
            try
            {
                if (DeploymentEventLog == null)
                {
                    DeploymentEventLog = new DeploymentEventLog();
                }
                string dir = Path.Combine(sWebSitePath, "precompile");
                // Add-ons are looked up in the precompile folder. Each is tried in list order, and
                // the first project that builds stops the search.
                var list = Deployment.FormsGenerationClientEvent.Shared.GetWebDeploymentProductAddons(dir);
                bool blnExe = false;
                if (list.Count != 0)
                {
                    foreach (var thisAddOn in list)
                    {
                        // The key is wrapped in braces, so a key K maps to
                        // "precompile\{K}.wdproj".
                        var projectFilePath = Path.Combine(dir, "{" + thisAddOn.Key.ToString() + "}.wdproj");
                        if (File.Exists(projectFilePath))
                        {
                            StreamReader sr = File.OpenText(projectFilePath);
                            var projectFile = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                            if (!string.IsNullOrEmpty(projectFile))
                            {
                                blnExe = RunWebDeployment(sWebSitePath, projectFile);
                                if (blnExe)
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // With no add-ons, the templates are tried as VS2008, then VS2005, then
                    // Legacy. A missing template reads as an empty string and is skipped, so false
                    // means none existed or none built.
                    var projectFile = GetTemplateWebProjectFile(FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.VS2008);
                    var projectFile2005 = GetTemplateWebProjectFile(FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.VS2005);
                    var projectFileLegacy = GetTemplateWebProjectFile(FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.Legacy);

                    if (projectFile != string.Empty)
                    {
                        //Try and build the project file with VS2008
                        blnExe = RunWebDeployment(sWebSitePath, projectFile);
                    }
                    if (!blnExe && projectFile2005 != string.Empty)
                    {
                        //Try and build the project file with VS2005
                        blnExe = RunWebDeployment(sWebSitePath, projectFile2005);
                    }
                    if (!blnExe && projectFileLegacy != string.Empty)
                    {
                        //Try and build the project file with VS2003(or the old deployment method where we still try to build).
                        blnExe = RunWebDeployment(sWebSitePath, projectFileLegacy);
                    }
                }
                return blnExe;
            }
            catch { return false; }
        }        

        /// <summary>
        /// Used when the default BuildManager is busy. This instance's BeginBuild, PendBuildRequest
        /// and EndBuild must run in that order. Null targets become an empty array, which builds
        /// the project's default targets, and loggers come from the global collection.
        /// </summary>
        private static bool BuildProjectInOwnBuildManager(string[] target, Project project)
        {
            BuildManager bm = new BuildManager();
            string[] targets = target ?? new string[0];

            BuildParameters parameters = new BuildParameters(project.ProjectCollection ?? ProjectCollection.GlobalProjectCollection);
            parameters.Loggers = ProjectCollection.GlobalProjectCollection.Loggers;

            bm.BeginBuild(parameters);

            BuildRequestData requestData = new BuildRequestData(
                project.CreateProjectInstance(), 
                targets, 
                project.ProjectCollection.HostServices,
                BuildRequestDataFlags.ReplaceExistingProjectInstance
            );

            // Execute blocks until the request finishes; only BuildResultCode.Success counts, and
            // EndBuild follows before the result is returned.
            bool result = bm.PendBuildRequest(requestData).Execute().OverallResult == BuildResultCode.Success;
            bm.EndBuild();

            return result;
        }

        /// <summary>
        /// Reads the private "buildManagerState" field of the default BuildManager by reflection.
        /// If the field is absent or anything fails, the answer is false, which routes the build to
        /// a separate BuildManager.
        /// </summary>
        private static bool IsBuildManagerIdle()
        {
            try
            {
                // Using reflection to access the internal state of BuildManager
                return typeof(BuildManager).GetField("buildManagerState", BindingFlags.NonPublic | BindingFlags.Instance).
                        GetValue(BuildManager.DefaultBuildManager).ToString().Equals("Idle", StringComparison.CurrentCultureIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Executes the Webdeploy
        /// </summary>
        /// <param name="sWebSitePath"></param>
        /// <param name="projectFile"></param>
        /// <returns></returns>
        private bool RunWebDeployment(string sWebSitePath, string projectFile)
        {
            bool blnDidBuild = false;
            // The project file is always written under CSWebsiteWI in the current directory, while
            // the publish folder is made under sWebSitePath; callers here pass that same folder.
            string currentFolder = System.IO.Path.GetFullPath("CSWebsiteWI");
            if (!System.IO.Directory.Exists(sWebSitePath + @"\publish"))
            {
                System.IO.Directory.CreateDirectory(sWebSitePath + @"\publish");
            }
            // The output path is relative to the precompile folder, so the build writes into the
            // publish folder beside it.
            projectFile = projectFile.Replace("$(SafeOutputPath)", @"..\publish");
            // Each attempt overwrites new_website_deploy.wdproj, so only the last template tried
            // is left on disk.
            SourceCode.Workflow.Common.IO.Files.WriteStringToFile(projectFile, currentFolder + @"\precompile\new_website_deploy.wdproj");
            var logger = new Deployment.FormsGenerationClientEvent.CustomEngineLogger();
            // For runtime 4.0.30319.42000 the tools version becomes "4.0", from Major and
            // MajorRevision.
            ProjectCollection pc = new ProjectCollection(ProjectCollection.GlobalProjectCollection.ToolsetLocations)
            {
                DefaultToolsVersion = Environment.Version.Major + "." + Environment.Version.MajorRevision
            };
            
            var project = pc.LoadProject(currentFolder + @"\precompile\new_website_deploy.wdproj");

            if (IsBuildManagerIdle())
            {
                blnDidBuild = project.Build();
            }
            else
            {
                blnDidBuild = BuildProjectInOwnBuildManager(null, project);
            }

            // A failed build is logged as a warning, not an error, so HasPublishedWebsite can go
            // on to the next template.
            if (!blnDidBuild)
            {
                var mess = Deployment.FormsGenerationClientEvent.Resources.Resource.errorPublish 
                    + Environment.NewLine
                    + logger.RaisedError;
                DeploymentEventLog.Add(LogLevel.Warning, "ConfigureAspx", mess , new Exception(mess));
            }
            
            // Unloading keeps the collection from holding the project after the build.
            pc.UnloadProject(project);
            
            return blnDidBuild;
        }

        /// <summary>
        /// Reads the template named for the version from CSWebsiteWI\precompile under the current
        /// directory. A version with no case here leaves the name empty, so the path is the folder
        /// itself, File.Exists is false, and an empty string is returned.
        /// </summary>
        public string GetTemplateWebProjectFile(FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion version)
        {
            string currentFolder = System.IO.Path.GetFullPath("CSWebsiteWI");
            StreamReader sr;
            string projectFile = string.Empty;
            string projectTemplateName = string.Empty;
            switch (version)
            {
                case FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.Legacy:
                    projectTemplateName = @"website_deploy.wdproj";
                    break;
                case FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.VS2005:
                    projectTemplateName = @"WebDeployment_2005.wdproj";
                    break;
                case FormsGeneration.ClientEventDeploymentTask.DeploymentASPNETPageGenerationVersion.VS2008:
                    projectTemplateName = @"WebDeployment_2008.wdproj";
                    break;
            }
            if (File.Exists(currentFolder + @"\precompile\" + projectTemplateName))
            {
                sr = File.OpenText(currentFolder + @"\precompile\" + projectTemplateName);
                projectFile = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
            }
            return projectFile;
        }

        /// <summary>
        /// Uploads both start form files only when the controls are ready and the source is not
        /// Default. Default does nothing, and the upload results are not checked.
        /// </summary>
        public void RequiredASPXConfiguration(IntegrationObject integration)
        {
            if (IsControlsReady(integration) || integration.AssociationForm.FormsSource == FormsSources.Default)
            {
                if (integration.AssociationForm.FormsSource != FormsSources.Default)
                {
                    UploadFile(integration.SiteURL, integration.AssociationForm.PagePath, integration.AssociationForm.AssemblyPath, integration.CredCache);
                    UploadFile(integration.SiteURL, integration.InstantiationForm.PagePath, integration.InstantiationForm.AssemblyPath, integration.CredCache);
                }
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Collects info, warnings and errors from the build methods; ConfigureEvent copies all
        /// three lists after it adds the feature.
        /// </summary>
        public DeploymentEventLog DeploymentEventLog { get; set; }

        #endregion
    }
}
