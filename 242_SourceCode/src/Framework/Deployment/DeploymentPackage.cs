/*
 * Models a deployment package (ordered targets holding tasks, named environments, grouped text
 * resources and dependency files) and converts it to and from an MSBuild project on disk. Save
 * writes a .msbuild project, a sibling .resources file with the display text and order of each
 * target and task, a Resources folder of text files and a Bin folder of task assemblies. Load
 * reads that layout back and copies Bin into BinTemp, so a later Save can rebuild Bin from the
 * copies. Execute saves to a random temporary folder when the package is not yet on disk, runs the
 * project through PackageDeployer in a separate AppDomain with log events relayed back through
 * DeploymentCallTranslator, then unloads the domain and removes the temporary folder. The
 * _existOnDisk, _packageFile and _isExecuting fields carry state from Save to Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;

using Microsoft.Build.Construction;
using Microsoft.Win32;
using System.CodeDom.Compiler;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime.InteropServices;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
 
namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// A layered deployment package.
    /// </summary>
    public class DeploymentPackage : IDisposable
    {
        #region -- Deployment label property names --

        /// <summary>
        /// Workflow management connection string property.
        /// </summary>
        public const string WorkflowManagementConnectionStringProperty = "WorkflowManagementConnectionStringProperty";
        /// <summary>
        /// Save writes the label name and description properties under these names, and Load reads
        /// them back under the same names, so renaming one constant changes the project format.
        /// </summary>
        public const string DeploymentLabelNameProperty = "DeploymentLabelName";
        public const string DeploymentLabelDescriptionProperty = "DeploymentLabelDescription";
        public const string SelectedEnvironmentProperty = "SelectedEnvironment";
        public const string SmartObjectConnectionStringProperty = "SmartObjectConnectionStringProperty";
        #endregion

        #region -- Data members for deployment labels --
        
        /// <summary>
        /// Backing fields for the label properties. Save writes an empty string in place of null or
        /// empty values, and Dispose sets every one of them to null.
        /// </summary>
        private string _workflowManagementConnectionString;
        private string _deploymentLabelName;
        private string _deploymentLabelDescription;
        private string _smartObjectConnectionString;

        /// <summary>
        /// Save writes this flag as a TestOnly property with the condition $(TestOnly) == '', so a
        /// value passed on the MSBuild command line wins over it. Load parses it with
        /// bool.TryParse, so a missing or unreadable value gives false.
        /// </summary>
        public bool TestOnly
        {
            get { return _testOnly; }
            set { _testOnly = value; }
        }
        /// <summary>
        /// Workflow management connection string for a deployment.
        /// </summary>
        public string WorkflowManagementConnectionString
        {
            // Save writes this value into the project only when the package has at least one
            // environment. With no environments it writes the value that PropertiesContainer holds
            // under the same key instead.
            get { return _workflowManagementConnectionString; }
            set { _workflowManagementConnectionString = value; }
        }
        /// <summary>
        /// associated deployment label name for a deployment.
        /// </summary>
        public string DeploymentLabelName
        {
            get { return _deploymentLabelName; }
            set { _deploymentLabelName = value; }
        }
        /// <summary>
        /// associated deployment label description for a deployment.
        /// </summary>
        public string DeploymentLabelDescription
        {
            get { return _deploymentLabelDescription; }
            set { _deploymentLabelDescription = value; }
        }
        /// <summary>
        /// SmartObject service connection string for a deployment.
        /// </summary>
        public string SmartObjectConnectionString
        {
            // Follows the same rule as the workflow management connection string: the package's
            // value is used only when environments exist, and otherwise Save asks
            // PropertiesContainer for it.
            get { return _smartObjectConnectionString; }
            set { _smartObjectConnectionString = value; }
        }
        #endregion
        #region -- Constructors --
        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentPackage"/> class.
        /// </summary>
        public DeploymentPackage()
        {
            // The container stays null here. Save reads PropertiesContainer when no environments
            // exist, and ProcessProperties reads it for every Variable input property, so those
            // cases need a package built with the other constructor.
            _propertiesContainer = null;
            _targets = new DeploymentTargetCollection();
            _dependencies = new DeploymentPackageDependencyCollection();
            // The environment and resource collections are given this package as their owner.
            // _existOnDisk starts false, so Execute first saves into a temporary folder until Save
            // or Load marks the package as on disk.
            _environments = new DeploymentEnvironmentCollection(this);
            _resources = new DeploymentPackageResourceCollection(this);
            _existOnDisk = false;
            _isExecuting = false;
            _testOnly = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentPackage"/> class.
        /// </summary>
        /// <param name="propertiesContainer">Installation properties container</param>
        public DeploymentPackage(IDeploymentProperties propertiesContainer) : this()
        {
            // The container is held by reference only. ProcessProperties looks up Variable input
            // values in it by property name, and Save takes the connection strings from it when
            // the package has no environments.
            _propertiesContainer = propertiesContainer;
        }
        #endregion

        #region -- Public --

        /// <summary>
        /// Gets or sets selected environment
        /// </summary>
        public string SelectedEnvironment
        {
            // Save writes this value as the default of the Environment property, conditioned on
            // $(Environment) == '', and only when environments exist, so /p:Environment can pick
            // another one. Load sets it from the evaluated Environment value.
            get { return _selectedEnvironment; }
            set { _selectedEnvironment = value; }
        }

        /// <summary>
        /// Gets deployment targets
        /// </summary>
        public DeploymentTargetCollection Targets
        {
            get { return _targets; }
        }

        /// <summary>
        /// Gets properties' container
        /// </summary>
        public IDeploymentProperties PropertiesContainer
        {
            get { return _propertiesContainer; }
        }

        /// <summary>
        /// Ads new environment
        /// </summary>
        /// <param name="name">Environment name</param>
        /// <returns>Environment that had been creatded</returns>
        public DeploymentEnvironment AddEnvironment(string name)
        {
            // Adding a name that already exists returns the existing environment unchanged.
            // Because of this, Load merges the fields of two stored environments with the same
            // name into one object.
            if (Environments.Contains(name))
                return Environments[name];

            DeploymentEnvironment environment = new DeploymentEnvironment(name);
            Environments.Add(environment);
            return environment;
        }

        /// <summary>
        /// Removes environment
        /// </summary>
        /// <param name="name">Environment name</param>
        public void RemoveEnvironment(string name)
        {
            // Removing a name that is not in the collection does nothing.
            if (Environments.Contains(name))
                Environments.Remove(Environments[name]);
        }

        /// <summary>
        /// Gets deployment resources
        /// </summary>
        public DeploymentPackageResourceCollection Resources
        {
            get { return _resources; }
        }

        /// <summary>
        /// Gets deployment environments
        /// </summary>
        public DeploymentEnvironmentCollection Environments
        {
            get { return _environments; }
        }

        /// <summary>
        /// Gets deployment task dependencies
        /// </summary>
        public DeploymentPackageDependencyCollection Dependencies
        {
            get { return _dependencies; }
        }
        #endregion

        #region -- private helper methods --

        /// <summary>
        /// Comparison used by List.Sort in Save, ordering by ascending ExecutionOrder. List.Sort is
        /// not stable, so two targets or tasks with equal orders may come out in either order.
        /// </summary>
        private int SortDeploymentTarget(DeploymentTarget target1, DeploymentTarget target2)
        {
            return target1.ExecutionOrder.CompareTo(target2.ExecutionOrder);
        }
        private int SortDeploymentTask(DeploymentTask task1, DeploymentTask task2)
        {
            return task1.ExecutionOrder.CompareTo(task2.ExecutionOrder);
        }

        /// <summary>
        /// Processes embeded resources
        /// </summary>
        /// <param name="task"></param>
        /// <param name="writer"></param>
        private void ProcessResources(DeploymentTask task, ResourceWriter writer)
        {
            // The task GUID in "N" format (32 hex digits, no hyphens) is used as a prefix, so
            // resources with the same name in different tasks get distinct keys in the shared
            // resource file. Save also uses this prefix for the task's _Text, _Desc, _MetaData and
            // _ExecOrder entries.
            string taskResPrefix = task.TaskGuid.ToString("N");
            foreach (DeploymentTaskResource resource in task.Resources)
            {
                switch (resource.ValueType)
                {
                    // For a file path, the whole file is read as text when Save runs and the
                    // content is stored, so the file does not need to exist at deploy time. A
                    // value type other than these two adds no entry.
                    case ResourceValueTypes.FilePath:
                        using (StreamReader sr = new StreamReader(resource.Value.ToString()))
                        {
                            writer.AddResource(taskResPrefix + resource.Name, sr.ReadToEnd());
                            sr.Close();
                        }
                        break;
                    case ResourceValueTypes.Content:
                        // Content values are added as the stored object itself, not converted to
                        // text.
                        writer.AddResource(taskResPrefix + resource.Name, resource.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets properties for task
        /// </summary>
        /// <param name="propertyGroup">Property group</param>
        /// <param name="propertyNameList"></param>
        /// <param name="task">Deployment task</param>
        /// <param name="buildTask">Project build task</param>
        private void ProcessProperties(ProjectRootElement deploymentProj, ProjectPropertyGroupElement propertyGroup, ArrayList propertyNameList, DeploymentTask task, ProjectTaskElement buildTask)
        {
            // For each task property, decides how the value reaches MSBuild: as a project property
            // referenced by $(name), as a literal parameter, or as an output. propertyNameList
            // holds lowercased names already declared in the project across all tasks, so the
            // first task to declare a name sets its default value.
            foreach (DeploymentTaskProperty taskProperty in task.Properties)
            {
                switch (taskProperty.PropertyType)
                {
                    case PropertyType.Input:
                        switch (taskProperty.ValueType)
                        {
                            case PropertyValueType.Variable:
                                // The container's value takes precedence over the task's
                                // PropertyValue, and an empty string is used when both are null.
                                // For example, if the container returns "X" and PropertyValue is
                                // "Y", the property is declared as "X".
                                string storedId = string.Empty;
                                storedId = PropertiesContainer.GetProperty(taskProperty.PropertyName);
                                // Names are compared in lowercase because MSBuild property names
                                // are case-insensitive, so "Server" and "server" are declared only
                                // once.
                                if (!propertyNameList.Contains(taskProperty.PropertyName.ToLower()))
                                {
                                    if (storedId == null && taskProperty.PropertyValue == null)
                                        propertyGroup.AddProperty(taskProperty.PropertyName, string.Empty);
                                    else
                                        propertyGroup.AddProperty(taskProperty.PropertyName, storedId == null ? taskProperty.PropertyValue : storedId);

                                    propertyNameList.Add(taskProperty.PropertyName.ToLower());
                                }
                                // The parameter always references the property, even when an
                                // earlier task declared it. All tasks sharing a name therefore get
                                // one value, which the command line can override.
                                buildTask.SetParameter(taskProperty.Name, "$(" + taskProperty.PropertyName + ")");
                                break;
                            case PropertyValueType.Constant:
                                // A constant is written literally into the task parameter, and no
                                // project property is created for it.
                                buildTask.SetParameter(taskProperty.Name, taskProperty.PropertyValue);
                                break;
                        }
                        break;
                    case PropertyType.Output:
                        // An output is declared under the task property's Name with PropertyValue
                        // as its starting value. AddOutputProperty then maps the task's output
                        // parameter Name into the property PropertyName.
                        if (!propertyNameList.Contains(taskProperty.Name.ToLower()))
                        {
                            propertyGroup.AddProperty(taskProperty.Name, taskProperty.PropertyValue);
                            propertyNameList.Add(taskProperty.Name.ToLower());
                        }
                        buildTask.AddOutputProperty(taskProperty.Name, taskProperty.PropertyName);
                        break;
                    case PropertyType.Reserved:
                        // For reserved properties, PropertyName itself is the value: it is written
                        // literally when the property is Constant, and otherwise as a
                        // $(PropertyName) reference to a property defined elsewhere.
                        if (taskProperty.ValueType == PropertyValueType.Constant)
                            buildTask.SetParameter(taskProperty.Name, taskProperty.PropertyName);
                        else
                            buildTask.SetParameter(taskProperty.Name, "$(" + taskProperty.PropertyName + ")");
                        break;
                }
            }

            //remove PropertyGroup if no property added
            if (propertyGroup.Count == 0)
                deploymentProj.PropertyGroups.Remove(propertyGroup);

        }

        /// <summary>
        /// Generates valid MSBuild property name from input string
        /// </summary>
        /// <param name="text">Input string</param>
        /// <returns>Generated name</returns>
        private string GenerateValidPropertyNameFromText(string text)
        {
            // Builds a name from text. Letters and digits are kept, a lowercase letter at the
            // start of each word is uppercased, punctuation and whitespace become underscores, and
            // other characters are dropped. Example: "deploy my app." becomes "Deploy_My_App_".
            // Null or empty text gives an empty string.
            char[] characters = !string.IsNullOrEmpty(text) ? 
                text.ToCharArray() : new char[0] ;
            bool makeUpper = true;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in characters)
            {
                // Only a lowercase letter is changed when a capital is due. An uppercase letter or
                // digit goes to the next branch unchanged and still ends the pending capital.
                if (char.IsLetterOrDigit(ch) && makeUpper && char.IsLower(ch))
                {
                    sb.Append(ch.ToString().ToUpper());
                    makeUpper = false;
                }
                else if (char.IsLetterOrDigit(ch))
                {
                    sb.Append(ch);
                    makeUpper = false;
                }
                else if (char.IsPunctuation(ch))
                {
                    // Punctuation does not start a new word, so "a-b" becomes "A_b", while "a b"
                    // becomes "A_B".
                    sb.Append('_');
                }
                else if (char.IsWhiteSpace(ch) && !char.IsControl(ch))
                {
                    sb.Append('_');
                    makeUpper = true;
                }
            }

            // Save and Load both derive the resource keys of a target from this result, so the two
            // must keep producing the same output. Texts that differ only in dropped characters,
            // such as "A$B" and "AB", produce the same name.
            return sb.ToString();
        }
        #endregion

        #region -- Execute --
        /// <summary>
        /// Starts deployment
        /// </summary>
        /// <returns>Deployment results</returns>
        public DeploymentResults Execute()
        {
            // Runs the deployment without forwarding build events to a logger.
            return Execute(null);
        }

        /// <summary>
        /// Starts deployment
        /// </summary>
        /// <param name="outputLogger">Output interface</param>
        /// <returns>Deployment results</returns>
        public DeploymentResults Execute(IEngineProxy outputLogger)
        {
            // result is never null on entry to the try block, so the early return and the finally
            // block below can use it.
            DeploymentResults result = new DeploymentResults();
            string packageFileName=string.Empty;
            string packagePath = string.Empty;
            string msbuildFileName=string.Empty;
            
            try
            {
                _isExecuting = true;
                // A package that was saved or loaded runs from its own file. Otherwise it is saved
                // to a random subfolder of the temp directory under a random file name.
                if (_existOnDisk)
                {
                    packageFileName = Path.GetFileName(_packageFile);
                    packagePath = Path.GetDirectoryName(_packageFile);
                    msbuildFileName = _packageFile;               
                }
                else
                {
                    packagePath = Path.GetTempPath();
                    packagePath = Path.Combine(packagePath, Path.GetRandomFileName());
                    
                    if (!Directory.Exists(packagePath))
                        Directory.CreateDirectory(packagePath);

                    packageFileName = Path.GetRandomFileName();
                    // Save runs while _isExecuting is true, so it does not record the temporary
                    // path as the package's file. Save adds the .msbuild extension, which is why
                    // msbuildFileName is built from the name with that extension appended.
                    Save(packagePath, packageFileName);
                    msbuildFileName = Path.Combine(packagePath, packageFileName + ".msbuild");
                }

                // Whether it has targets to deploy?
                if (Targets.Count == 0)
                {
                    // With no targets, the method returns before any app domain is created, and
                    // the result holds only this message.
                    result.Output.Add(SourceCode.Framework.Resources.ErrorNoTagetsToDeploy);
                    return result;
                }

                // Where to find tasks dependencies
                string binPath = Path.Combine(packagePath, "Bin");

                // Create a new app domain base on where the Package file is
                AppDomain newAppDomain = AppDomain.CreateDomain("Deploy", null, binPath, ".\\Bin", false);
                // The new domain's base directory is the package's Bin folder, where Save copied
                // the task assemblies, so the tasks load from there. The finally block unloads the
                // domain whether or not deployment throws.
                try
                {
                    // Invokes a method in the new app domain
                    PackageDeployer packageDeployer = (PackageDeployer)newAppDomain.CreateInstanceAndUnwrap(GetType().Assembly.FullName, "SourceCode.Framework.Deployment.PackageDeployer");
                    // Both objects are created inside the new domain from this assembly, so calls
                    // to Main and the logger run in that domain.
                    DeploymentLoggerWrapper logger = (DeploymentLoggerWrapper)newAppDomain.CreateInstanceAndUnwrap(GetType().Assembly.FullName, "SourceCode.Framework.Deployment.DeploymentLoggerWrapper");

                    // The logger's EventDelegate calls back into the translator in this domain,
                    // and Engine is assigned through the type, so the proxy (possibly null) is
                    // shared by every package. The translator is disposed before the domain is
                    // unloaded.
                    using (DeploymentCallTranslator receivingTranslator = new DeploymentCallTranslator(newAppDomain))
                    {
                        // callback delegate from other app domain
                        logger.EventDelegate = new CrossAppDomainDelegate(receivingTranslator.ReceiveEventCallBack);

                        // redirect build events to proxy
                        DeploymentCallTranslator.Engine = outputLogger;

                        //Deploy
                        result = packageDeployer.Main(msbuildFileName, logger);

                        // Write message to the file
                        using (StreamWriter sw = new StreamWriter(Path.ChangeExtension(msbuildFileName, "txt"), false, Encoding.UTF8))
                        {
                            // Each output line goes to a UTF-8 text file next to the project, with
                            // the extension changed to .txt and any earlier file overwritten.
                            foreach (string line in result.Output)
                                sw.WriteLine(line);

                            sw.Flush(); sw.Close();
                        }
                    }

                }
                catch
                {
                    // The exception goes on to the caller after the finally block below has
                    // reported the outcome and unloaded the domain.
                    throw;
                }
                finally
                {
                    // Each compiler error becomes one line in the form "number : text". Errors are
                    // read only when Main returned a result.
                    StringBuilder errors = new StringBuilder();
                    if (result != null)
                    {
                        foreach (CompilerError error in result.Errors)
                            errors.AppendLine(string.Format("{0} : {1}",error.ErrorNumber, error.ErrorText));

                        ReportDeployment(result.Successful, errors.ToString());
                    }
                    // The domain is unloaded before the temporary folder is deleted, so files it
                    // loaded from Bin are released first.
                    if (newAppDomain != null) AppDomain.Unload(newAppDomain);
                    newAppDomain = null;
                }

                //Remove temeporary created files
                if (!_existOnDisk && Directory.Exists(packagePath))
                    Directory.Delete(packagePath, true);

                // The temporary folder is removed only on normal completion. If an exception is
                // thrown, it stays on disk.
                return result;
            }
            finally
            {
                // The flag is reset even when deployment throws, so a later Save records its path
                // normally again.
                _isExecuting = false;
            }
        }

        private void ReportDeployment(bool successful, string output)
        {
        }

        /// <summary>
        /// Locates the first character that is not valid in an element name
        /// </summary>
        /// <param name="name">Element name</param>
        /// <returns>Position of the character, or -1 if none</returns>
        internal static int LocateFirstInvalidElementNameCharacter(string name)
        {
            // Only a period counts as invalid. Null or empty input returns -1, and "My.Target"
            // returns 2, found by ordinal search.
            if (string.IsNullOrEmpty(name))
                return -1;

            return name.IndexOf(".", StringComparison.Ordinal);
        }

        #endregion

        #region -- MSBuild serialization -- 
        /// <summary>
        /// Loads package from a file
        /// </summary>
        /// <param name="folderPath">Folder name including the file</param>
        /// <param name="packageName">File name w/o .msbuild extension</param>
        public void Load(string folderPath, string packageName)
        {
            // The project opens in a new ProjectCollection with no global properties and is
            // evaluated, so conditioned properties resolve to their default branches, for example
            // TestOnly to the saved value.
            Project deploymentProj = new Project(Path.Combine(folderPath, packageName + ".msbuild"), null, null, new ProjectCollection());
            _existOnDisk = true;

            // An empty or unparsable value leaves _testOnly false.
            bool.TryParse(deploymentProj.GetPropertyValue("TestOnly"), out _testOnly);
            // Save writes each environment's fields as XML in an EnvironmentFields property
            // conditioned on $(Environment). Every such property is read from the project XML,
            // one XML string per environment.
            List<string> environments = new List<string>();
            // The raw XML is read rather than the evaluated properties, because each
            // EnvironmentFields property carries a different $(Environment) condition and
            // evaluation would keep only the one that matches. Unescape reverses the escaping that
            // Save applied to field values.
            foreach (ProjectPropertyGroupElement propertyGroup in deploymentProj.Xml.PropertyGroups)
                foreach (ProjectPropertyElement property in propertyGroup.Properties)
                    if (property.Name == "EnvironmentFields")
                        environments.Add(ProjectCollection.Unescape(property.Value));
            // Existing environments are cleared first, so loading replaces them instead of adding
            // to them.
            Environments.Clear();

            foreach (string environment in environments)
            {
                // Each string is a Root element with a Name attribute and Field children that have
                // Name and Value attributes. If an attribute is missing, GetNamedItem returns null
                // and reading its Value throws.
                XmlDocument env = new XmlDocument();
                env.LoadXml(environment);
                DeploymentEnvironment environmentToAdd = AddEnvironment(env.DocumentElement.Attributes.GetNamedItem("Name").Value);

                foreach (XmlNode field in env.DocumentElement.SelectNodes("Field"))
                    environmentToAdd.Properties[field.Attributes.GetNamedItem("Name").Value] = field.Attributes.GetNamedItem("Value").Value;
            }

            // Load deployment label properties
            SelectedEnvironment = deploymentProj.GetPropertyValue("Environment");
            // These are evaluated values, so properties that are absent come back as empty
            // strings.
            WorkflowManagementConnectionString = deploymentProj.GetPropertyValue("WorkflowManagementConnectionString");
            SmartObjectConnectionString = deploymentProj.GetPropertyValue("SmartObjectConnectionString");
            DeploymentLabelName = deploymentProj.GetPropertyValue(DeploymentLabelNameProperty);
            DeploymentLabelDescription = deploymentProj.GetPropertyValue(DeploymentLabelDescriptionProperty);

            // Load Resources
            this.Resources.Clear();
            // Each PackageResource item names a file relative to the project folder. Its whole
            // text becomes the resource value, with the Group and Name restored from metadata.
            foreach (ProjectItem item in deploymentProj.GetItems("PackageResource"))
            {
                using (StreamReader reader = new StreamReader(Path.Combine(folderPath, item.EvaluatedInclude)))
                {
                    this.Resources.Add(new DeploymentPackageResource(item.GetMetadataValue("Group"), item.GetMetadataValue("Name"), reader.ReadToEnd()));
                }
            }

            // Locate the resources
            string binFolderPath = Path.Combine(folderPath, "Bin");
            // BinTemp holds the copies of dependencies that a later Save reads while it rebuilds
            // Bin.
            string binTempFolderPath = Path.Combine(folderPath, "BinTemp");
            string[] packageDependencies = new string[0];
            // Without a Bin folder, the package loads with no dependencies.
            if (Directory.Exists(binFolderPath))
            {
                packageDependencies = Directory.GetFiles(binFolderPath);
            }

            // Reads the resource file that Save wrote next to the project. GetString returns null
            // for a missing key, and int.Parse or bool.Parse then throws.
            ResourceSet res = new ResourceSet(Path.ChangeExtension(deploymentProj.FullPath, ".resources"));
            Targets.Clear();
            // Only the targets written by Save are read. Deploy and any imported targets are
            // skipped, as they have no resource entries.
            foreach (KeyValuePair<string, ProjectTargetInstance> target in deploymentProj.Targets)
            {
                if (!string.Equals(target.Value.FullPath, deploymentProj.FullPath, StringComparison.OrdinalIgnoreCase) || string.Equals(target.Key, "Deploy", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Save named each target after its Text and keyed the target's resources by
                // GenerateValidPropertyNameFromText(Text). Applying the same function to the
                // target name therefore finds those keys again.
                DeploymentTarget targetDeploy = new DeploymentTarget(null);
                string targetText = GenerateValidPropertyNameFromText(target.Key);

                targetDeploy.Text = res.GetString(targetText + "_Text");
                targetDeploy.Description = res.GetString(targetText + "_Desc");
                targetDeploy.ExecutionOrder = int.Parse(res.GetString(targetText + "_ExecOrder"));
                targetDeploy.Enabled = bool.Parse(res.GetString(targetText + "_Enabled"));

                foreach (ProjectTaskInstance task in target.Value.Tasks)
                {
                    // Save wrote the task GUID in "N" format as the TaskGuid parameter, and the
                    // same string prefixes the task's resource keys.
                    string taskID = task.Parameters["TaskGuid"];
                    DeploymentTask taskDeploy = new DeploymentTask();
                    // The assembly path points at the BinTemp copy, because Save deletes and
                    // recreates Bin before copying dependencies.
                    taskDeploy.AssemblyFile = FindUsingTaskAssemblyFile(deploymentProj, task.Name, binTempFolderPath);
                    taskDeploy.Text = res.GetString(taskID + "_Text");
                    taskDeploy.Description = res.GetString(taskID + "_Desc");
                    taskDeploy.MetaData = res.GetString(taskID + "_MetaData");
                    taskDeploy.ExecutionOrder = int.Parse(res.GetString(taskID + "_ExecOrder"));
                    targetDeploy.Tasks.Add(taskDeploy);
                }

                Targets.Add(targetDeploy);
            }
            // The resource set is closed after all targets are read, which releases the .resources
            // file so a later Save can rewrite it.
            res.Close();

            // Load dependencies
            if (!Directory.Exists(binTempFolderPath))
            {
                // Created even when Bin is missing, so it exists before any copying starts.
                Directory.CreateDirectory(binTempFolderPath);
            }

            Dependencies.Clear();
            foreach (string packageDependency in packageDependencies)
            {
                // Dependencies are copied from Bin into BinTemp, so that the next Save can delete
                // and recreate Bin and still copy from BinTemp. A file of that name already in
                // BinTemp is overwritten.
                string destFile = Path.Combine(binTempFolderPath, Path.GetFileName(packageDependency));
                CopyFile(Path.Combine(binFolderPath, packageDependency), destFile, true);
                // Dependencies are replaced by the BinTemp paths, not the Bin paths, so Save can
                // still find them after clearing Bin.
                Dependencies.Add(new DeploymentPackageDependency(destFile));
            }
        }

        /// <summary>
        /// Returns the BinTemp path of the assembly named by the first UsingTask whose trimmed
        /// TaskName matches, ignoring case, or null when none matches.
        /// </summary>
        private static string FindUsingTaskAssemblyFile(Project project, string taskName, string binTempFolderPath)
        {
            foreach (ProjectUsingTaskElement usingTask in project.Xml.UsingTasks)
            {
                if (string.Equals(usingTask.TaskName.Trim(), taskName, StringComparison.OrdinalIgnoreCase))
                    return Path.Combine(binTempFolderPath, Path.GetFileName(usingTask.AssemblyFile));
            }
            return null;
        }

        /// <summary>
        /// Saves package to a file
        /// </summary>
        /// <param name="folderPath">Folder name including the file</param>
        /// <param name="packageName">File name w/o .msbuild extension</param>
        public void Save(string folderPath, string packageName)
        {
            // Create and save generated MSBuild file
            string destinationPath = Path.Combine(folderPath, packageName + ".msbuild");

            // Bin and Resources sit beside the project file. Both are emptied and recreated on
            // every Save, with read-only attributes cleared first so the files can be deleted.
            string binFolderPath = Path.Combine(Path.GetDirectoryName(destinationPath), "Bin");
            string resFolderPath = Path.Combine(Path.GetDirectoryName(destinationPath), "Resources");
            
            // remove bin folder along with thier content
            if(Directory.Exists(binFolderPath))
            {
                RemoveAllReadonly(binFolderPath);
                // If any file cannot be deleted, the folder is kept and the CreateDirectory check
                // below does nothing, so leftover files remain in Bin.
                DeleteDirectory(binFolderPath);
            }

            if (!Directory.Exists(binFolderPath))
                Directory.CreateDirectory(binFolderPath);

            // removes Res folder along with thier content
            if (Directory.Exists(resFolderPath))
            {
                RemoveAllReadonly(resFolderPath);
                DeleteDirectory(resFolderPath);
            }

            if (!Directory.Exists(resFolderPath))
                Directory.CreateDirectory(resFolderPath);

            // list all targets
            List<DeploymentTarget> targets = new List<DeploymentTarget>();
            // Null entries in Targets are skipped and never reach the project.
            foreach (DeploymentTarget target in Targets)
            {
                if (target != null)
                {
                    targets.Add(target);
                }
            }

            // sort targets 
            targets.Sort(SortDeploymentTarget);

            // list tasks by target
            OrderedDictionary targetsAndTasks = new OrderedDictionary();
            // OrderedDictionary keeps the sorted target order, so targets, resource entries and
            // the Deploy dependency list are all written in execution order.
            foreach (DeploymentTarget target in targets)
            {
                List<DeploymentTask> tasks = new List<DeploymentTask>();
                foreach (DeploymentTask task in target.Tasks)
                {
                    if (task != null)
                        tasks.Add(task);
                }
                // sort tasks
                tasks.Sort(SortDeploymentTask);

                // add sorted tasks to corresponding target
                targetsAndTasks.Add(target, tasks);
            }
            // Only the sorted copy is cleared; Targets itself is unchanged.
            targets.Clear();
            targets = null;


            // Keyed by target name. Hashtable.Add throws on a duplicate key, so two targets with
            // the same Text, or a target whose Text is "Deploy", make Save fail.
            Hashtable addedTargets = new Hashtable();
            // Keyed by lowercased task type plus assembly path, so each pair gets one UsingTask
            // even when many tasks use it.
            Hashtable addedTasks = new Hashtable();
            // Lowercased names of properties already declared in the project. ProcessProperties
            // uses this list so that a task's property does not redeclare a name.
            System.Collections.ArrayList addedProperties = new System.Collections.ArrayList();
            // Distinct assembly paths of all tasks, which are added to Dependencies and copied
            // into Bin.
            System.Collections.ArrayList files = new System.Collections.ArrayList();


            // Whether has anything to deploy?
            if (targetsAndTasks.Count > 0)
            {
                // The project is built in memory. The Project wrapper is used only to read
                // MSBuildExtensionsPath, and the finally block saves the project to disk even when
                // a step in between throws.
                ProjectRootElement deploymentProj = ProjectRootElement.Create();
                Project proj = new Project(deploymentProj);
                try
                {
                    //Whether TestOnly attribute has been provided 
                    var testOnlyProp = deploymentProj.AddPropertyGroup();
                    // The first group (testOnlyProp) later receives one enabled flag per target.
                    // This second group holds TestOnly and Environment, and the variable is then
                    // moved to the group that task properties go into.
                    ProjectPropertyGroupElement testOnlyPropGroup = deploymentProj.AddPropertyGroup();
                    testOnlyPropGroup.AddProperty("TestOnly", _testOnly.ToString()).Condition = "$(TestOnly) == ''";
                    addedProperties.Add("TestOnly");

                    //Add environments
                    if (Environments.Count != 0)
                    {
                        // Each environment gets its own group conditioned on its name, so only the
                        // chosen environment's EnvironmentFields exists after evaluation.
                        testOnlyPropGroup.AddProperty("Environment", SelectedEnvironment).Condition = "$(Environment) == ''";
                        addedProperties.Add("Environment");

                        foreach (DeploymentEnvironment environment in Environments)
                        {
                            ProjectPropertyGroupElement environmentPropertyGroup = deploymentProj.AddPropertyGroup();
                            environmentPropertyGroup.Condition = "$(Environment) == '" + environment.Name + "'";

                            // The fields are stored as Root/Field XML without a declaration, so
                            // Load can reparse them with LoadXml. Values are escaped so that
                            // characters such as $ and ; are not evaluated by MSBuild, and a null
                            // value is written as an empty string.
                            StringBuilder environmentFields = new StringBuilder();
                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.OmitXmlDeclaration = true;

                            using (XmlWriter writer = XmlWriter.Create(environmentFields, settings))
                            {
                                writer.WriteStartElement("Root");
                                writer.WriteAttributeString("Name", environment.Name);
                                foreach (DictionaryEntry property in environment.Properties)
                                {
                                    writer.WriteStartElement("Field");
                                    writer.WriteAttributeString("Name", property.Key.ToString());
                                    if (property.Value == null)
                                        writer.WriteAttributeString("Value", string.Empty);
                                    else
                                        writer.WriteAttributeString("Value", EscapeMSBuildSpecialChars(property.Value.ToString()));

                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                            }

                            environmentPropertyGroup.AddProperty("EnvironmentFields", environmentFields.ToString());
                            addedProperties.Add("environmentfields");
                        }

                        // A new group for the connection strings and labels. ProcessProperties
                        // also adds task properties to this group, because it is the one passed
                        // below.
                        testOnlyPropGroup = deploymentProj.AddPropertyGroup();
                        testOnlyPropGroup.AddProperty(WorkflowManagementConnectionStringProperty, string.IsNullOrEmpty(_workflowManagementConnectionString) ? string.Empty : _workflowManagementConnectionString);
                        addedProperties.Add(WorkflowManagementConnectionStringProperty.ToLower());

                        testOnlyPropGroup.AddProperty(SmartObjectConnectionStringProperty, string.IsNullOrEmpty(_smartObjectConnectionString) ? string.Empty : _smartObjectConnectionString);
                        addedProperties.Add(SmartObjectConnectionStringProperty.ToLower());

                        testOnlyPropGroup.AddProperty(DeploymentLabelNameProperty, string.IsNullOrEmpty(_deploymentLabelName) ? string.Empty : _deploymentLabelName);
                        addedProperties.Add(DeploymentLabelNameProperty.ToLower());

                        testOnlyPropGroup.AddProperty(DeploymentLabelDescriptionProperty, string.IsNullOrEmpty(_deploymentLabelDescription) ? string.Empty : _deploymentLabelDescription);
                        addedProperties.Add(DeploymentLabelDescriptionProperty.ToLower());
                    }
                    //Use selected environment 
                    else
                    {
                        // With no environments, the connection strings come from the container,
                        // and a null value is written as an empty string.
                        string storedId = PropertiesContainer.GetProperty(WorkflowManagementConnectionStringProperty);
                        testOnlyPropGroup.AddProperty(WorkflowManagementConnectionStringProperty, storedId != null ? storedId : string.Empty);
                        addedProperties.Add(WorkflowManagementConnectionStringProperty.ToLower());

                        storedId = PropertiesContainer.GetProperty(SmartObjectConnectionStringProperty);
                        testOnlyPropGroup.AddProperty(SmartObjectConnectionStringProperty, storedId != null ? storedId : string.Empty);
                        addedProperties.Add(SmartObjectConnectionStringProperty.ToLower());

                        testOnlyPropGroup.AddProperty(DeploymentLabelNameProperty, string.IsNullOrEmpty(_deploymentLabelName) ? string.Empty : _deploymentLabelName);
                        addedProperties.Add(DeploymentLabelNameProperty.ToLower());

                        testOnlyPropGroup.AddProperty(DeploymentLabelDescriptionProperty, string.IsNullOrEmpty(_deploymentLabelDescription) ? string.Empty : _deploymentLabelDescription);
                        addedProperties.Add(DeploymentLabelDescriptionProperty.ToLower());
                    }

                    //Entry target
                    deploymentProj.DefaultTargets = "CoreDeploy";
                    {
                        // Deploy is added first. Its DependsOnTargets is set below to every
                        // package target in execution order.
                        ProjectTargetElement deployTarget = deploymentProj.AddTarget("Deploy");
                        {
                            StringBuilder fullDependency = new StringBuilder();
                            addedTargets.Add(deployTarget.Name, deployTarget);

                            //Import core deployment file
                            string deployTemplate = Path.Combine(folderPath, "ProjectDeployment.targets");
                            // A read-only copy left from an earlier Save is made writable and
                            // deleted, then the template is copied again from the MSBuild
                            // extensions folder.
                            if (File.Exists(deployTemplate))
                            {
                                RemoveReadOnly(deployTemplate);
                                File.Delete(deployTemplate);
                            }
                            CopyFile(Path.Combine(proj.GetPropertyValue("MSBuildExtensionsPath"), @"SourceCode\v3.5\ProjectDeployment.targets"), deployTemplate);
                            // The import path is relative, so it resolves against the folder the
                            // project is saved in, where the template was just copied.
                            deploymentProj.AddImport("ProjectDeployment.targets");


                            // The resource file takes the project's path with a .resources
                            // extension, which is the same path Load opens.
                            using (ResourceWriter resWriter = new ResourceWriter(Path.ChangeExtension(destinationPath, "resources")))
                            {
                                foreach (DictionaryEntry de in targetsAndTasks)
                                {
                                    DeploymentTarget deployedTarget = de.Key as DeploymentTarget;
                                    // The target is named by its Text. A property named from that
                                    // Text holds the enabled flag, and the condition skips the
                                    // target when the flag is not 'true'. Enabled false writes
                                    // "False", so the condition fails; MSBuild compares condition
                                    // strings without regard to case.
                                    ProjectTargetElement target = deploymentProj.AddTarget(deployedTarget.Text);

                                    addedTargets.Add(target.Name, target);
                                    // Names accumulate as "A;B;"; the trailing semicolon is
                                    // removed before the list is assigned to Deploy.
                                    fullDependency.AppendFormat("{0};", target.Name);

                                    // set dependencies
                                    string targetEnablePropName = GenerateValidPropertyNameFromText(deployedTarget.Text);

                                    // Add property containing the enabled state of the target to global property list to be used 
                                    // on the targets depend on Deploy
                                    testOnlyProp.AddProperty(targetEnablePropName, deployedTarget.Enabled.ToString());
                                    addedProperties.Add(targetEnablePropName.ToLower());
                                    target.Condition = "$(" + targetEnablePropName + ") == 'true'";

                                    // Add these strings in to a resource file to be used at run time
                                    resWriter.AddResource(targetEnablePropName + "_Text", deployedTarget.Text);
                                    resWriter.AddResource(targetEnablePropName + "_Desc", deployedTarget.Description);
                                    resWriter.AddResource(targetEnablePropName + "_ExecOrder", deployedTarget.ExecutionOrder.ToString());
                                    resWriter.AddResource(targetEnablePropName + "_Enabled", deployedTarget.Enabled.ToString());

                                    foreach (DeploymentTask deployTask in deployedTarget.Tasks)
                                    {
                                        // Each assembly path is recorded once.
                                        if (!files.Contains(deployTask.AssemblyFile))
                                            files.Add(deployTask.AssemblyFile);

                                        // Display text, description, metadata and order are stored
                                        // under the task GUID, and Load reads them back by the
                                        // TaskGuid parameter.
                                        resWriter.AddResource(deployTask.TaskGuid.ToString("N") + "_Text", deployTask.Text);
                                        resWriter.AddResource(deployTask.TaskGuid.ToString("N") + "_Desc", deployTask.Description);
                                        resWriter.AddResource(deployTask.TaskGuid.ToString("N") + "_MetaData", deployTask.MetaData);
                                        resWriter.AddResource(deployTask.TaskGuid.ToString("N") + "_ExecOrder", deployTask.ExecutionOrder.ToString());

                                        // The UsingTask points at Bin plus the assembly's file
                                        // name. The dependency copy below puts the file there, and
                                        // the execution domain's base is that folder.
                                        if (!addedTasks.Contains(deployTask.Type.ToLower() + deployTask.AssemblyFile.ToLower()))
                                        {
                                            addedTasks.Add(deployTask.Type.ToLower() + deployTask.AssemblyFile.ToLower(), deployTask.AssemblyFile);
                                            deploymentProj.AddUsingTask(deployTask.Type, Path.Combine("Bin", Path.GetFileName(deployTask.AssemblyFile)), string.Empty);
                                        }

                                        // The TaskGuid parameter links the task element to its
                                        // resource entries.
                                        ProjectTaskElement task = target.AddTask(deployTask.Type.Trim());
                                        task.SetParameter("TaskGuid", deployTask.TaskGuid.ToString("N"));

                                        ProcessProperties(deploymentProj, testOnlyPropGroup, addedProperties, deployTask, task);
                                        ProcessResources(deployTask, resWriter);
                                    }
                                }
                            }

                            //Set dependencies for target Deploy
                            if (fullDependency.Length > 0)
                                fullDependency.Remove(fullDependency.Length - 1, 1);

                            // For example, three targets A, B and C give "A;B;C".
                            deployTarget.DependsOnTargets = fullDependency.ToString();


                            // Each resource group becomes one item group. Every resource is
                            // written as Name.Group.res in UTF-8 under Resources, and its item
                            // records the relative path along with Name and Group metadata for
                            // Load.
                            foreach (string groupName in Resources.Groups)
                            {
                                // add  logical group to be dealt with later
                                ProjectItemGroupElement resourceGroup = deploymentProj.AddItemGroup();
                                foreach (DeploymentPackageResource packageResource in Resources.GetResourcesForGroup(groupName))
                                {
                                    string resourceFileName = packageResource.Name + "." + groupName + ".res";
                                    string resourceFilePath = Path.Combine(resFolderPath, resourceFileName);
                                    EnsureDirectoryExists(resourceFilePath);
                                    using (StreamWriter writer = new StreamWriter(resourceFilePath, false, Encoding.UTF8))
                                    {
                                        writer.Write(packageResource.Value);
                                        writer.Flush();
                                        writer.Close();
                                    }

                                    ProjectItemElement item = resourceGroup.AddItem("PackageResource", @"Resources\" + resourceFileName);
                                    item.AddMetadata("Name", packageResource.Name);
                                    item.AddMetadata("Group", groupName);
                                }
                            }

                            // Task assemblies join any dependencies already in the list, including
                            // the BinTemp copies made by Load.
                            foreach (string fileName in files)
                                Dependencies.Add(new DeploymentPackageDependency(fileName));

                            // A missing source file makes Save throw FileNotFoundException. Bin
                            // was emptied at the start, so a file already there means two
                            // dependencies share a file name; the first one copied is kept, and
                            // the existing copy is only made writable.
                            foreach (DeploymentPackageDependency dependency in Dependencies)
                            {
                                //copy each assembly file in to the "Bin" sub directory
                                string destFile = Path.Combine(binFolderPath, Path.GetFileName(dependency.DependencyFile));
                                if (!File.Exists(dependency.DependencyFile))
                                    throw new FileNotFoundException(string.Format(SourceCode.Framework.Resources.ErrorDependencyFileNotFound, dependency.DependencyFile), dependency.DependencyFile);

                                if (!File.Exists(destFile))
                                    CopyFile(dependency.DependencyFile, destFile);
                                else
                                    RemoveReadOnly(destFile);
                            }

                            //Delete temporary files
                            {
                                // BinTemp is the staging copy made by Load. It is removed once no
                                // dependency refers to it any longer.
                                string tmpFile = Path.Combine(folderPath, "BinTemp");
                                // BinTemp is deleted only when no dependency's folder resolves to
                                // it.
                                bool tmpInUse = false;
                                foreach (DeploymentPackageDependency dependency in Dependencies)
                                    if (string.Equals(Path.GetDirectoryName(Path.GetFullPath(dependency.DependencyFile)), Path.GetFullPath(tmpFile), StringComparison.OrdinalIgnoreCase))
                                        tmpInUse = true;
                                if (!tmpInUse && Directory.Exists(tmpFile))
                                    Directory.Delete(tmpFile, true);
                            }
                        }
                    }
                }
                finally
                {
                    // The project is written even if a step above threw, so a partial project can
                    // be left on disk. The path is recorded only outside Execute, so the temporary
                    // save from Execute does not become the package's file.
                    if (deploymentProj != null)
                    {
                        deploymentProj.Save(destinationPath);
                        if (!_isExecuting)
                        {
                            _packageFile = destinationPath;
                            _existOnDisk = true;
                        }
                    }
                    if (proj != null)
                    {
                        // Project(ProjectRootElement) registers the project in the global
                        // collection, so it is unloaded here to keep it from staying loaded there.
                        ProjectCollection.GlobalProjectCollection.UnloadProject(proj);
                        proj = null;
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. "%" is replaced first, so the percent signs
        /// introduced by later replacements are not escaped again. For example, "50% $x;" becomes
        /// "50%25 %24x%3B".
        /// </summary>
        internal string EscapeMSBuildSpecialChars(string rawString)
        {
            if (string.IsNullOrEmpty(rawString))
            {
                return rawString;
            }

            string[,] specialChars = new string[,] { { "$", "%24" }, { "@", "%40" }, { "'", "%27" }, { ";", "%3B" }, { "?", "%3F" } };

            StringBuilder builder = new StringBuilder(rawString);
            builder.Replace("%", "%25");

            for (int i = 0; i < specialChars.GetLength(0); i++)
            {
                if (!string.IsNullOrEmpty(specialChars[i, 0]) && !string.IsNullOrEmpty(specialChars[i, 1]))
                {
                    builder.Replace(specialChars[i, 0], specialChars[i, 1]);
                }
            }
            
            return builder.ToString();
        }

        /// <summary>
        /// Deletes every file in the tree and writes each failure to Trace. The folder itself is
        /// deleted, non-recursively, only when all file deletions succeeded.
        /// </summary>
        private void DeleteDirectory(string directory)
        {
            bool failed = false;
            foreach (string fileName in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch(Exception exception)
                {
                    failed = true;
                    System.Diagnostics.Trace.WriteLine(exception);
                }
            }

            if (!failed)
                Directory.Delete(directory, false);
        }

        /// <summary>
        /// Clears the read-only attribute on every file in the tree so DeleteDirectory can remove
        /// them.
        /// </summary>
        private void RemoveAllReadonly(string directory)
        {
            foreach (string fileName in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                RemoveReadOnly(fileName);
            }
        }

        private void CopyFile(string source, string destination)
        {
            // Copies without overwriting, so File.Copy throws if the destination already exists.
            CopyFile(source, destination, false);
        }

        /// <summary>
        /// Null or empty paths throw ArgumentNullException. When overwriting, the read-only
        /// attribute on the destination is cleared first, since File.Copy cannot replace a
        /// read-only file. The copy is also made writable so later Save calls can delete or replace
        /// it.
        /// </summary>
        private void CopyFile(string source, string destination, bool overwrite)
        {
            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentNullException("source");
            }
            else if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentNullException("destination");
            }

            if (overwrite)
                RemoveReadOnly(destination);

            // if file destination dir does not exit 
            // create it
            EnsureDirectoryExists(destination);
            File.Copy(source, destination, overwrite);
            RemoveReadOnly(destination);
        }

        private void EnsureDirectoryExists(string destination)
        {
            // For a bare file name, the directory part is empty and nothing is created.
            string folderPath = Path.GetDirectoryName(destination);

            if (!String.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// A missing file is ignored. The attribute is XORed only after the read-only bit is
        /// confirmed set, so only that bit is cleared.
        /// </summary>
        private void RemoveReadOnly(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            if (File.Exists(filename))
            {
                // Get file attributes.
                FileAttributes attributes = File.GetAttributes(filename);
                // Check whether the file is read-only.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // if yes, clear the read-only attribute
                    File.SetAttributes(filename, attributes ^ FileAttributes.ReadOnly);
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// A second call returns at once because _isDisposed is set after the first call completes.
        /// </summary>
        public void Dispose()
        {
            //do not re-enter, ignore 2nd dispose call
            if (_isDisposed)
                return;

            //normal dispose
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// When disposing is true, owned targets, environments and resources are disposed and their
        /// collections cleared. The references and strings are set to null in either case.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            //dispose the owned objects and clear their collections
            if (disposing)
            {
                if (_targets != null)
                {
                    foreach (Object obj in _targets)
                    {
                        ((DeploymentTarget)obj).Dispose();
                    }
                    _targets.Clear();
                }

                if (_dependencies != null)
                {
                    foreach (Object obj in _targets)
                    {
                        ((DeploymentTarget)obj).Dispose();
                    }
                    _targets.Clear();
                }

                if (_environments != null)
                {
                    foreach (Object obj in _environments)
                    {
                        ((DeploymentEnvironment)obj).Dispose();
                    }
                    _environments.Clear();
                }

                if (_resources != null)
                {
                    foreach (Object obj in _resources)
                    {
                        ((DeploymentPackageResource)obj).Dispose();
                    }
                    _resources.Clear();
                }
                //_propertiesContainer (IDeploymentProperties) //holds reference only
            }
            _targets = null;
            _dependencies = null;
            _environments = null;
            _resources = null;
            _propertiesContainer = null;
            
            _selectedEnvironment = null;

            _workflowManagementConnectionString = null;
            _deploymentLabelName = null;
            _deploymentLabelDescription = null;
            _smartObjectConnectionString = null;
        }

        /// <summary>
        /// The collections are created by the constructor and set to null by Dispose, so the
        /// package cannot be used after disposal.
        /// </summary>
        DeploymentTargetCollection _targets;        
        DeploymentPackageDependencyCollection _dependencies;
        DeploymentEnvironmentCollection _environments;
        DeploymentPackageResourceCollection _resources;
        string _selectedEnvironment;
        bool _testOnly;
        IDeploymentProperties _propertiesContainer;
        /// <summary>
        /// Set by Save when it runs outside Execute. Execute runs this file directly when
        /// _existOnDisk is true.
        /// </summary>
        string _packageFile;
        bool _existOnDisk;
        /// <summary>
        /// True only while Execute runs. Save checks it so the temporary save does not replace
        /// _packageFile.
        /// </summary>
        bool _isExecuting;

        bool _isDisposed;
        /// <summary>
        /// True once Dispose() has completed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
