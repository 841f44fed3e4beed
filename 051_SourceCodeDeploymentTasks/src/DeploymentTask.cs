/*
 * Base for the deployment tasks: the first task to initialize in the process builds one static
 * DeploymentEnvironment that every later task reuses. Task's BuildEngine setter calls Initialize,
 * which runs the project's InitDeploy target, finds or loads the project, reads the
 * EnvironmentFields XML into named properties, loads every PackageResource file into its named
 * group, and then sets the connection strings, label and testing flag. Each instance then gets a
 * file-based ResourceManager named after the project file, read through TaskGuid-prefixed keys,
 * and hooks assembly resolution to a Bin folder beside the project file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;

using System.Resources;

namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// Base class for K2 Deployment Tasks
    /// </summary>
    public abstract class DeploymentTask : Task
    {
        /// <summary>
        /// Set by MSBuild from the required TaskGuid attribute; it prefixes every resource key this
        /// task reads.
        /// </summary>
        string taskGuid;

        /// <summary>
        /// Static, so one environment is shared by all deployment task instances in the AppDomain;
        /// the first Initialize fills it and later ones skip the whole load block.
        /// </summary>
        private static DeploymentEnvironment _currentEnvironment;

        /// <summary>
        /// gets the deployment environment for the current task execution step
        /// </summary>
        public DeploymentEnvironment CurrentEnvironment
        {
            get { return _currentEnvironment; }
        }

        /// <summary>
        /// called after BuildEngine is configured but before task execution    
        /// </summary>
        protected override void Initialize()
        {
            if (_currentEnvironment == null)
            {
                Dictionary<object, object> logTargets = new Dictionary<object, object>();
                // Builds the InitDeploy target of this same project with no extra global
                // properties; the engine fills logTargets with that build's target outputs.
                BuildEngine.BuildProjectFile(BuildEngine.ProjectFileOfTaskNode, new string[] { "InitDeploy" }, null, logTargets);

                Project project = null;
                // Only the first project already loaded for this path is taken; the loop breaks
                // after one.
                foreach (Project loadedProject in ProjectCollection.GlobalProjectCollection.GetLoadedProjects(BuildEngine.ProjectFileOfTaskNode))
                {
                    project = loadedProject;
                    break;
                }

                bool reloadedProjectFile = false;
                if (project == null)
                {
                    // The resolver is cleared before the Project reads the file, so no external
                    // DTDs or entities are fetched while parsing.
                    using (XmlTextReader reader = new XmlTextReader(BuildEngine.ProjectFileOfTaskNode))
                    {
                        reader.XmlResolver = null;
                        project = new Project(reader);
                        reader.Close();
                    }
                    if (project != null)
                    {
                        // A project built from a reader has no file location of its own, so the
                        // path is assigned here.
                        project.FullPath = BuildEngine.ProjectFileOfTaskNode;
                    }
                    else
                    {
                        project = new Project(BuildEngine.ProjectFileOfTaskNode);
                    }

                    // Only the first target output is read: its item 0 becomes the TestOnly global
                    // property and item 1 becomes Environment, so the freshly loaded project
                    // evaluates with the values InitDeploy produced.
                    foreach (object[] targetInfo in logTargets.Values)
                    {
                        project.SetGlobalProperty("TestOnly", (targetInfo[0] as ITaskItem).ItemSpec);
                        project.SetGlobalProperty("Environment", (targetInfo[1] as ITaskItem).ItemSpec);

                        break;
                    }

                    reloadedProjectFile = true;//this is a constructed project, we need to remove it from the ProjectCollection when done with it
                }

                if (project != null)
                {
                    XmlDocument propertyValuesContainer = new XmlDocument();
                    propertyValuesContainer.XmlResolver = null;

                    if (project.GetPropertyValue("EnvironmentFields") != null)
                    {
                        // EnvironmentFields holds an XML document: the root's Name attribute names
                        // the environment and each child Field element's Name and Value become a
                        // property, e.g. a Field with Name "Server" and Value "x" gives
                        // Properties["Server"] == "x"; a repeated Name overwrites the earlier
                        // value.
                        propertyValuesContainer.LoadXml(project.GetPropertyValue("EnvironmentFields"));
                        _currentEnvironment = new DeploymentEnvironment(propertyValuesContainer.DocumentElement.GetAttribute("Name"));
                        foreach (XmlNode n in propertyValuesContainer.DocumentElement.SelectNodes("*[local-name()='Field']"))
                            _currentEnvironment.Properties[n.Attributes.GetNamedItem("Name").Value] = n.Attributes.GetNamedItem("Value").Value;
                    }


                    // Each PackageResource item names its group in Group metadata, and the group
                    // is created on first use (lookup ignores case); the item's file is read whole
                    // into a resource named by Name metadata, and a second item with the same Name
                    // in one group makes Add throw.
                    foreach (ProjectItem i in project.GetItems("PackageResource"))
                    {
                        string group = i.GetMetadataValue("Group");
                        if (!_currentEnvironment.ResourceGroups.Contains(group))
                            _currentEnvironment.ResourceGroups.Add(new DeploymentResourceGroup(group));
                        DeploymentResourceGroup g = _currentEnvironment.ResourceGroups[group];
                        using (StreamReader sr = new StreamReader(i.EvaluatedInclude))
                        {
                            g.Resources.Add(new DeploymentResource(i.GetMetadataValue("Name"), sr.ReadToEnd()));
                            sr.Close();
                        }
                    }
                    // These setters resolve a "$Field=" prefix through Properties, so they must
                    // run after the fields are loaded; "$Field=WMServer" stores
                    // Properties["WMServer"].
                    _currentEnvironment.WorkflowManagementConnectionString = project.GetPropertyValue("WorkflowManagementConnectionStringProperty");
                    _currentEnvironment.SmartObjectConnectionString = project.GetPropertyValue("SmartObjectConnectionStringProperty");
                    _currentEnvironment.DeploymentLabelName = project.GetPropertyValue("DeploymentLabelName");
                    _currentEnvironment.DeploymentLabelDescription = project.GetPropertyValue("DeploymentLabelDescription");
                    // bool.Parse throws unless TestOnly evaluates to "true" or "false", ignoring
                    // case.
                    _currentEnvironment.TestingMode = bool.Parse(project.GetPropertyValue("TestOnly"));
                }

                // Only a project constructed here is unloaded; one found already loaded is left
                // for its owner.
                if (reloadedProjectFile)
                    ProjectCollection.GlobalProjectCollection.UnloadProject(project);
            }
            // Runs for every task instance, not only the one that built the environment.
            PrepareTaskResources();

            // Each initialized instance adds its own subscription, and each handler probes
            // relative to its own project file.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        public DeploymentTask()
        {
        }

        /// <summary>
        /// whether the task being deployed is denoting a testing deployment warning: if true deployed components should not be left configured post-deployment!
        /// </summary>
        public bool TestingMode
        {
            get { return CurrentEnvironment.TestingMode; }
        }

        /// <summary>
        /// the configured GUID of the task being performed
        /// </summary>
        [Required]
        [Output]
        public string TaskGuid
        {
            get { return taskGuid; }
            set { taskGuid = value; }
        }

        /// <summary>
        /// sets up the task resources
        /// </summary>
        private void PrepareTaskResources()
        {
            // CreateFileBasedResourceManager looks for .resources files in the project's directory
            // under the project's base name, e.g. C:\d\Deploy.msbuild gives base name "Deploy" in
            // C:\d.
            if( TaskResources == null )
                TaskResources = ResourceManager.CreateFileBasedResourceManager(System.IO.Path.GetFileNameWithoutExtension(BuildEngine.ProjectFileOfTaskNode),System.IO.Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode),null);

        }

        /// <summary>
        /// gets the configured task resource by name
        /// </summary>
        /// <param name="name">name of the resource</param>
        /// <returns></returns>
        protected object GetObjectResource(string name)
        {
            // Keys are the TaskGuid immediately followed by the name: TaskGuid "abc" and name
            // "Url" look up "abcUrl".
            return TaskResources.GetObject(TaskGuid + name);
        }

        /// <summary>
        /// gets the configured task string-resource by name
        /// </summary>
        /// <param name="name">name of the resource</param>
        protected string GetStringResource(string name)
        {
            return TaskResources.GetString(TaskGuid + name);
        }

       /// <summary>
       /// Probes the Bin folder next to the project file: first a file named after the requested
       /// assembly, then every DLL there by full name; any error or no match returns null, so the
       /// runtime goes on to report its normal load failure.
       /// </summary>
       private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                String binDirectoryName = Path.Combine(Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode), "Bin");
                String assemblyName = args.Name.Substring(0, args.Name.IndexOf(","));
                //Break if the file exists
                String file1 = Path.Combine(binDirectoryName, assemblyName + ".dll");
                // A file match by name is loaded without checking version, culture or key.
                if (File.Exists(file1))
                {
                    return Assembly.LoadFrom(file1);
                }
                else
                {
                    //File name probably does not match assembly name, check files:
                    string[] files = Directory.GetFiles(binDirectoryName, "*.dll", SearchOption.TopDirectoryOnly);
                    foreach (String file2 in files)
                    {
                        try
                        {
                            // ReflectionOnlyLoad reads the metadata only, and the full-name
                            // comparison needs version, culture and public key token to match
                            // exactly; files that are not loadable assemblies are skipped by the
                            // inner catch.
                            if (Assembly.ReflectionOnlyLoad(File.ReadAllBytes(file2)).FullName == args.Name)
                                return Assembly.LoadFrom(file2);
                        }
                        catch 
                        {
                            //This file is not a dotnet assembly or cannot be loaded.
                        }

                    }

                }


            }
            catch { }

            return null;

        }
    }
}
