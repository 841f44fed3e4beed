/*
 * Wraps an MSBuild project file with the .k2proj extension as a persistable project that owns a
 * lazily created collection of sub-projects, and supplies a name-keyed collection of such
 * projects. A new project is generated as an in-memory MSBuild template, saved to disk, unloaded
 * from the build engine and then loaded back from the file. Loading pulls SubProject items into
 * the sub-project collection. Description, MetaData, Language and TargetFrameworkVersion are read
 * from and written to MSBuild properties, and the first two plus the framework version are cached
 * in fields. Saving, unloading, disposal, cloning and location changes are passed on to the
 * sub-projects, and deployment saves a package under the intermediate output path before executing
 * it with the build logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Xml;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace SourceCode.ProjectSystem
{
	public sealed class Project : BuildProject, IProject
	{
		/// <summary>
		/// Created on first access through SubProjects; Unload and Dispose clear it and set it to
		/// null, so a later access builds a new, empty collection.
		/// </summary>
		SubProjectCollection _subProjects;
		string _description;
		string _metaData;
		string _longfileName;
		/// <summary>
		/// Cache for GetTargetFrameworkVersion; once it is non-empty, the value is returned without
		/// reading the project file again.
		/// </summary>
		string _targetFrameworkVersion;

		public Project()
		{
			this.IsPublicCreatable = false;
		}

		/// <summary>
		/// The file path is path\name.k2proj, so name Orders and path Work give Work\Orders.k2proj;
		/// an existing file there raises an IOException rather than being overwritten.
		/// </summary>
		public Project(string name, string path)
			: base(Path.Combine(path, name) + ".k2proj")
		{
			if (File.Exists(ProjectFile))
				throw new IOException(Framework.Resources.ErrorProjectFileAlreadyExist);

			Name = name;
			CreateBuildProject();
		}

		protected override void Dispose(bool disposing)
		{
			// Sub-projects are disposed only on the explicit dispose path, while the fields below
			// are released in either case.
			if (disposing)
			{
				if (_subProjects != null)
				{
					foreach (ISubProject item in _subProjects)
						item.Dispose();

					_subProjects.Clear();
				}
			}

			_description = null;
			_metaData = null;
			_subProjects = null;
			_targetFrameworkVersion = null;
			base.Dispose(disposing);
		}

		public override void Unload()
		{
			if (_subProjects != null)
			{
				// Each sub-project is unloaded before the collection is emptied and dropped, so
				// base.Unload runs with no sub-projects attached.
				foreach (SubProject item in _subProjects)
					item.Unload();

				_subProjects.Clear();
			}
			_subProjects = null;

			base.Unload();
		}

		protected internal override Framework.PersistableObject CreateNonPublicInstance(String name)
		{
			// Lets the persistence layer obtain a SubProject by type name; any other name goes to
			// the base class.
			if (name == "SubProject")
				return new SubProject();

			return base.CreateNonPublicInstance(name);
		}

		public override T Clone<T>()
		{
			// The copy receives a clone of each sub-project, not the same instances.
			Project project = base.Clone<Project>();

			foreach (SubProject subProject in this.SubProjects)
				project.SubProjects.Add(subProject.Clone<SubProject>());

			return project as T;
		}

		public override string FolderPath
		{
			get { return base.FolderPath; }
		}

		public String LongFileName
		{
			// An empty or null stored value falls back to FileName, so the getter never returns
			// the empty override.
			get { return String.IsNullOrEmpty(_longfileName) ? this.FileName : _longfileName; }
			set { OnNotifyPropertyChanged("LongFileName", ref _longfileName, value); }
		}

		internal void Load(Microsoft.Build.Evaluation.Project buildProject)
		{
			Load(buildProject, true);
		}

		public override void Load(Microsoft.Build.Evaluation.Project buildProject, bool loadItems)
		{
			try
			{
				// IsLoading is raised only after the base load, so it covers just the sub-project
				// pass.
				base.Load(buildProject, loadItems);
				this.IsLoading = true;
				LoadSubProjects();
			}
			catch { throw; }
			finally
			{
				// Runs even when loading throws: this project is registered as host object under
				// ProjectCompilation and WorkflowCompiler, and IsLoading is cleared.
				SetHostObject("ProjectCompilation", "WorkflowCompiler", this);
				this.IsLoading = false;
			}
		}

		internal override void LocationChanged()
		{
			base.LocationChanged();

			// The base update runs first, then each sub-project recomputes its own location.
			foreach (SubProject subProject in this.SubProjects)
				subProject.LocationChanged();
		}

		void LoadSubProjects()
		{
			// Items the collection already contains are skipped, and an item whose Add throws is
			// dropped silently, so one bad entry does not stop the load.
			var items = GetMSBuildItemsByName("SubProject");

			foreach (ProjectItem projectItem in items)
			{
				SubProject subProject = new SubProject(projectItem);
				if (!this.SubProjects.Contains(subProject))
				{
					try { this.SubProjects.Add(subProject); }
					catch (Exception) { }
				}

			}
		}

		internal void EnsureName(IProjectFileContent item)
		{
			// Only unnamed items get a name, built from the item's type name and unique among this
			// project's Files.
			if (String.IsNullOrEmpty(item.Name))
				item.Name = NameCreationService.GenerateUniqueName(this.Files, item.GetType().Name);
		}

		#region Public Interface

		public IEnvironment Environment
		{
			// Null when the container is not an IEnvironment, which also makes ContainedList null.
			get { return this.Container as IEnvironment; }
		}

		public SupportedLanguages DefaultLanguage
		{
			get
			{
				// A missing Language property or C# in any letter case reads as CSharp; every
				// other value, not only VB, reads as VisualBasic.
				if (String.IsNullOrEmpty(this.MSBuildProject.GetPropertyValue("Language")) || String.Compare(this.MSBuildProject.GetPropertyValue("Language"), "C#", StringComparison.OrdinalIgnoreCase) == 0)
					return SupportedLanguages.CSharp;

				return SupportedLanguages.VisualBasic;
			}
			set
			{
				// Other enum values leave the Language property unchanged.
				switch (value)
				{
					case SupportedLanguages.CSharp:
						this.MSBuildProject.SetProperty("Language", "C#");
						break;
					case SupportedLanguages.VisualBasic:
						this.MSBuildProject.SetProperty("Language", "VB");
						break;
				}
			}
		}

		//TargetFrameworkVersion
		public string GetTargetFrameworkVersion()
		{
			// Works only while the cache is empty and an MSBuild project exists. If the file on
			// disk has no TargetFrameworkVersion under a PropertyGroup, the property is set to
			// v3.5 unless it already reads v3.5 in any case. Errors in that step are ignored. The
			// current property is then cached, and an empty value becomes v3.5 and is written
			// back.
			if (String.IsNullOrEmpty(_targetFrameworkVersion) && this.MSBuildProject != null)
			{
				try
				{
					XmlDocument subProjectDocument = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while the
					// project file is parsed.
					subProjectDocument.XmlResolver = null;
					if (File.Exists(this.FullFileName))
					{
						subProjectDocument.Load(this.FullFileName);
					}
					// local-name() matches the elements whatever XML namespace the MSBuild file
					// declares.
					if ((subProjectDocument.DocumentElement != null ? subProjectDocument.DocumentElement.SelectSingleNode("*[local-name() = 'PropertyGroup']/*[local-name() = 'TargetFrameworkVersion']") : null) == null)
					{
						if (((IDeploymentProperties)this).GetProperty("TargetFrameworkVersion").ToLower() != "v3.5")
						{
							SetTargetFrameworkVersion("v3.5");
						}
					}
					subProjectDocument = null;
				}
				catch { }
				_targetFrameworkVersion = ((IDeploymentProperties)this).GetProperty("TargetFrameworkVersion");
				//default new CALRELIO projects to .NET 3.5
				if (String.IsNullOrEmpty(_targetFrameworkVersion))
				{
					_targetFrameworkVersion = "v3.5";
					SetTargetFrameworkVersion(_targetFrameworkVersion);
				}
			}
			return _targetFrameworkVersion;
		}

		private static bool MatchSupportedTargetFrameworkVersion(string version)
		{
			// Traced examples: v3.5, v4.0 and v4.5.1 match, while 4.5 without the v or v4.0.30319
			// do not.
			Regex rx = new Regex(@"^v([0-9]?).([0-9]?).([0-9]?)$");
			return rx.Match(version).Success;
		}

		public void SetTargetFrameworkVersion(FrameworkName frameworkName)
		{
			if (frameworkName == null)
				throw new ArgumentNullException("frameworkName");
			SetTargetFrameworkVersion(string.Format("v{0}", frameworkName.Version.ToString()));
		}

		public void SetTargetFrameworkVersion(string version)
		{
			// Null or empty writes v3.5; a string failing the format check throws and leaves the
			// property unchanged.
			if (String.IsNullOrEmpty(version))
				((IDeploymentProperties)this).SetProperty("TargetFrameworkVersion", "v3.5");//default to lowest version of .NET available to CALRELIO from 3.5 framework
			else
				if (MatchSupportedTargetFrameworkVersion(version))
					((IDeploymentProperties)this).SetProperty("TargetFrameworkVersion", version);
				else
					throw new Exception("Parameter version not in correct format. Example: v3.5");
		}

		public static IEnumerable<FrameworkName> GetSupportedFrameworks()
		{
			// Reads the framework setup keys under HKLM read-only. 3.5 is listed when its key has
			// a non-empty Version and Install equal to 1. Under v4\Full, the same test always
			// lists 4.0; Release 378389 adds 4.5, Release 378575 adds both 4.5 and 4.5.1, and any
			// other Release adds nothing more.
			IList<FrameworkName> foundFrameworks = new List<FrameworkName>();
			using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP", false))
			{
				using (RegistryKey dotnet35Key = regKey.OpenSubKey("v3.5"))
				{
					if (dotnet35Key != null)
					{
						string versionName = (string)dotnet35Key.GetValue("Version");
						// Install defaults to 0 when absent, which leaves that version out.
						int installed = (int)dotnet35Key.GetValue("Install", 0);
						if (!String.IsNullOrEmpty(versionName))
						{
							if (1.Equals(installed))
							{
								var fw35 = new FrameworkName(".NETFramework", new Version(3, 5));
								if (!foundFrameworks.Contains(fw35))
									foundFrameworks.Add(fw35);
							}
						}
					}
				}

				using (RegistryKey dotnet40Key = regKey.OpenSubKey("v4"))
				{
					if (dotnet40Key != null)
					{
						using (RegistryKey nfx40 = dotnet40Key.OpenSubKey("Full"))
						{
							if (nfx40 != null)
							{
								string versionName = (string)nfx40.GetValue("Version");
								int installed = (int)nfx40.GetValue("Install", 0);
								if (!String.IsNullOrEmpty(versionName))
								{
									if (1.Equals(installed))
									{
										var release = (int)nfx40.GetValue("Release", 0);
										if (release == 378575)
										{
											var fw45_1 = new FrameworkName(".NETFramework", new Version(4, 5, 1));
											if (!foundFrameworks.Contains(fw45_1))
												foundFrameworks.Add(fw45_1);
										}
										if (release == 378389 || release == 378575)
										{
											var fw45 = new FrameworkName(".NETFramework", new Version(4, 5));
											if (!foundFrameworks.Contains(fw45))
												foundFrameworks.Add(fw45);
										}
										var fw40 = new FrameworkName(".NETFramework", new Version(4, 0));
										if (!foundFrameworks.Contains(fw40))
											foundFrameworks.Add(fw40);
									}
								}
							}
						}
					}
				}
			}
			// Ordering by FullName as strings puts v3.5 before v4.0, v4.5 and v4.5.1.
			return foundFrameworks.OrderBy(f => f.FullName).ToArray();
		}
		#endregion

		public override void SaveAll()
		{
			// Sub-projects are saved before the project file itself.
			foreach (SubProject item in SubProjects)
				item.SaveAll();

			base.SaveAll();
		}

		protected internal override IEnumerable ContainedList
		{
			get
			{
				return this.Environment != null ? this.Environment.Projects : null;
			}
		}

		public String Description
		{
			get
			{
				// An empty value is never cached, so an empty Description is reread from MSBuild
				// on every get; MetaData below works the same way.
				if (string.IsNullOrEmpty(_description))
					_description = this.MSBuildProject.GetPropertyValue("Description");

				return _description;
			}
			set
			{
				// The field is updated and change-notified first, then written to the MSBuild
				// Description property.
				OnNotifyPropertyChanged("Description", ref _description, value);
				this.MSBuildProject.SetProperty("Description", _description);
			}
		}

		public String MetaData
		{
			get
			{
				if (string.IsNullOrEmpty(_metaData))
					_metaData = this.MSBuildProject.GetPropertyValue("MetaData");

				return _metaData;
			}
			set
			{
				OnNotifyPropertyChanged("MetaData", ref _metaData, value);
				this.MSBuildProject.SetProperty("MetaData", _metaData);
			}
		}

		string ISubProjectContainer.Folder
		{
			get { return FolderPath; }
		}

		ISubProjectCollection ISubProjectContainer.SubProjects
		{
			get { return SubProjects; }
		}

		public SubProjectCollection SubProjects
		{
			get
			{
				if (_subProjects == null)
					_subProjects = new SubProjectCollection(this);

				return _subProjects;
			}
		}

		public Microsoft.Build.Evaluation.Project CreateProjectCore(string name)
		{
			// Without a version argument, new projects target v4.0.
			return CreateProjectCore(name, "v4.0");
		}

		public Microsoft.Build.Evaluation.Project CreateProjectCore(string name, string targetFrameworkVersion)
		{
			// Builds the MSBuild XML: Configuration defaults to Debug when unset, identity
			// properties include a new braced GUID and Language C#, and the Debug and Release
			// groups differ only in debug information and output path.
			ProjectPropertyGroupElement propertyGroup = null;
			ProjectRootElement root = ProjectRootElement.Create();

			propertyGroup = root.AddPropertyGroup();
			var propertyElement = propertyGroup.AddProperty("Configuration", "Debug");
			propertyElement.Condition = " '$(Configuration)' == '' ";

			propertyGroup.AddProperty("Name", name);
			propertyGroup.AddProperty("SchemaVersion", "2.0");
			propertyGroup.AddProperty("ProjectGuid", Guid.NewGuid().ToString("B"));
			propertyGroup.AddProperty("OutputType", "Library");
			propertyGroup.AddProperty("RootNamespace", name);
			propertyGroup.AddProperty("AssemblyName", name);
			propertyGroup.AddProperty("Language", "C#");
			// An empty version omits the property entirely.
			if (!String.IsNullOrEmpty(targetFrameworkVersion))
				propertyGroup.AddProperty("TargetFrameworkVersion", targetFrameworkVersion);

			propertyGroup = root.AddPropertyGroup();
			propertyGroup.Condition = " '$(Configuration)' == 'Debug' ";
			propertyGroup.AddProperty("IncludeDebugInformation", "true");
			propertyGroup.AddProperty("OutputPath", "bin\\Debug\\");
			propertyGroup.AddProperty("EnableUnmanagedDebugging", "false");

			propertyGroup = root.AddPropertyGroup();
			propertyGroup.Condition = " '$(Configuration)' == 'Release' ";
			propertyGroup.AddProperty("IncludeDebugInformation", "false");
			propertyGroup.AddProperty("OutputPath", "bin\\Release\\");
			propertyGroup.AddProperty("EnableUnmanagedDebugging", "false");

			// Only an exact v4.0 or v3.5 imports the v3.5 targets file; any other string, such as
			// v4.5, imports the v1.0 one.
			if (targetFrameworkVersion == "v4.0" || targetFrameworkVersion == "v3.5")
				root.AddImport(@"$(MSBuildExtensionsPath)\SourceCode\v3.5\ProjectSystem.targets");
			else
				root.AddImport(@"$(MSBuildExtensionsPath)\SourceCode\v1.0\ProjectSystem.targets");

			root.DefaultTargets = "Build";
			// Evaluated in this project's build engine with its global properties and default
			// tools version; nothing is written to disk here.
			return new Microsoft.Build.Evaluation.Project(root, this.BuildEngine.GlobalProperties, this.BuildEngine.DefaultToolsVersion, this.BuildEngine);
		}

		protected override Microsoft.Build.Evaluation.Project CreateBuildProject()
		{
			String projectName = Path.GetFileNameWithoutExtension(ProjectFile);
			String projectFolder = Path.GetDirectoryName(ProjectFile);

			if (!Directory.Exists(projectFolder))
				Directory.CreateDirectory(projectFolder);

			string frameworkVersion = GetTargetFrameworkVersion();
			// An empty framework version falls back to v4.0.
			var buildProject = CreateProjectCore(projectName, string.IsNullOrEmpty(frameworkVersion) ? "v4.0" : frameworkVersion);
			string projectFilePath = Path.Combine(projectFolder, projectName.Trim()) + ".k2proj";
			buildProject.Save(projectFilePath);

			// The template is removed from the engine before the saved file is loaded, so the same
			// path can be loaded into that engine again.
			this.BuildEngine.UnloadProject(buildProject);

			Load(this.ProjectFile);

			// The returned object is the unloaded template, not the project that Load attached.
			return buildProject;
		}

		IProjectFolderCollection IProjectFoldersContainer.Folders
		{
			get { return this.Folders; }
		}

		#region Deployment

		public DeploymentResults Deploy()
		{
			var package = CreateDeploymentPackage();
			return Deploy(package);
		}

		public DeploymentResults Deploy(DeploymentPackage package)
		{
			// With IntermediateOutputPath obj\Debug\, the package goes to the project folder's
			// obj\Debug\Deployment, and the project name is passed to Save.
			var deploymentPath = Path.Combine(this.FolderPath, this.MSBuildProject.GetPropertyValue("IntermediateOutputPath"));
			deploymentPath = Path.Combine(deploymentPath, "Deployment");

			package.Save(deploymentPath, this.Name);

			return package.Execute(this.BuildLogger);
		}

		public DeploymentPackage CreateDeploymentPackage()
		{
			DeploymentPackage package = new DeploymentPackage(this);
			CreateDeploymentPackage(package);
			return package;
		}

		public void CreateDeploymentPackage(DeploymentPackage package)
		{
			((IDeployable)this).PrepareForDeployment(package);
		}

		#endregion Deployment

		protected override bool OnCanCreateBuildItem()
		{
			// Projects are not created as build items, and OnResolveBuildItem below is likewise a
			// no-op.
			return false;
		}

		protected override void OnResolveBuildItem()
		{
			;
		}

		#region Software Improvement Program

		public Boolean SoftwareImprovementProgram()
		{
			bool subscribed = false;
			try
			{
				string key = @"SOFTWARE\SourceCode\Installer";
				string valueName = @"softwareimprovementprogram";
				// Only the value 1 counts; a missing key, a missing value or a non-int value is
				// caught and reported as not subscribed.
				int value = (int)Registry.LocalMachine.OpenSubKey(key).GetValue(valueName);
				if (value == 1)
				{
					subscribed = true;
				}
				else
				{
					subscribed = false;
				}
			}
			catch
			{
				subscribed = false;
			}
			return subscribed;
		}
		#endregion
	}

	/// <summary>
	/// Project names are compared without regard to case, so Orders and ORDERS count as duplicates
	/// in Add and Insert.
	/// </summary>
	public class ProjectCollection : PersistableObjectList<Project>, IProjectCollection
	{

		#region Constructors

		public ProjectCollection(IEnvironment environment)
		{
			// Parent stays null when the environment is not a PersistableContainerObject.
			this.Parent = environment as PersistableContainerObject;
		}

		#endregion

		public new Project this[string name]
		{
			get
			{
				// A null or empty name returns null, but a non-empty unknown name throws
				// KeyNotFoundException.
				if (string.IsNullOrEmpty(name))
					return null;

				int i = GetItemIndexByName(name);
				if (i == -1)
					throw new KeyNotFoundException(string.Format(Resources.ErrorItemNotFoundInCollection, name));

				return this[i];
			}
		}

		new public int Add(Project item)
		{
			// Items with a null name skip the duplicate check.
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			return base.Add(item);
		}

		public override void Insert(int index, Project item)
		{
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			base.Insert(index, item);
		}

		protected int GetItemIndexByName(string name)
		{
			// A linear, ordinal case-insensitive scan that returns the first match or -1.
			for (int i = 0; i < InnerList.Count; i++)
				if (string.Compare(((Project)InnerList[i]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return i;

			return -1;
		}

		public override bool Contains(Project item)
		{
			// A non-empty name not in the list gives false at once; otherwise the stored project
			// with that name is tested, so a different object with the same name counts as
			// contained.
			if (!string.IsNullOrEmpty(item.Name) && GetItemIndexByName(item.Name) == -1)
				return false;

			return base.Contains(this[item.Name]);
		}

		public override void Remove(Project item)
		{
			base.Remove(item);
		}

		int IProjectCollection.Add(IProject item)
		{
			return this.Add((Project)item);
		}

		void IProjectCollection.Remove(IProject item)
		{
			this.Remove((Project)item);
		}

		bool IProjectCollection.Contains(IProject item)
		{
			return this.Contains((Project)item);
		}

		bool IProjectCollection.Contains(string name)
		{
			// Unlike the string indexer, an unknown name returns false here instead of throwing.
			return GetItemIndexByName(name) == -1 ? false : true;
		}

		IProject IProjectCollection.this[int index]
		{
			get { return this[index]; }
		}

		IProject IProjectCollection.this[string name]
		{
			get { return this[name]; }
		}
	}
}
