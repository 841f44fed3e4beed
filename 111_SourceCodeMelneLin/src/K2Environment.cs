/*
 * Holds the studio's active project and drives its lifecycle: new and open replace every loaded
 * project with one, save writes all of them, and deploy runs in two phases. DeployProject saves,
 * raises OnCompileStarted, shows the shared progress window and runs CompileAll on a
 * BackgroundWorker. The completion handler either shows the errors or calls DeployAll, which runs
 * the export wizard once per project. ExportWizardComplete passes the finished wizard's arguments
 * back through _deploymentWizardInitializationArgs, and the SmartObject resources are patched
 * against their deployed definitions before the package is deployed. TargetFrameworkMoniker is
 * read from the file when a project opens and written back on create and save.
 */
#region Using Directives

using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Client;
using SourceCode.Framework.Deployment;
using SourceCode.Configuration;
using SourceCode.Framework;
using ItemChangeEventArgs = SourceCode.Framework.ItemChangeEventArgs;
using SourceCode.ProjectSystem;
using SourceCode.Logging;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework.Design;
using SourceCode.MelneLin.Environment.Forms;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment.Project;
using SourceCode.MelneLin.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Windows.Forms;

#endregion

namespace SourceCode.MelneLin
{
	/// <summary>
	/// Environment service for the studio host; the service provider given to the constructor is
	/// also passed to the EnvironmentServiceProvider base.
	/// </summary>
	public class K2Environment : EnvironmentServiceProvider, IK2Environment, IDisposable
	{

		/// <summary>
		/// Private _deployThread 
		/// </summary>
		private System.Threading.Thread _deployThread;

		/// <summary>
		/// Private _inProgressWindow 
		/// </summary>
		private InProgressWindow _inProgressWindow;
		/// <summary>
		/// Private _deploymentWizardInitializationArgs 
		/// </summary>
		private DeploymentWizardInitializationArgs _deploymentWizardInitializationArgs;

		/// <summary>
		/// Built on first access through BuildLogger and cleared again by Dispose.
		/// </summary>
		private Microsoft.Build.Framework.ILogger _buildlogger;

		/// <summary>
		/// private IK2ApplicationManager 
		/// </summary>
		private K2ApplicationManager _applicationManager;

		/// <summary>
		/// private K2ServiceProvider 
		/// </summary>
		private K2ServiceProvider _serviceProvider;

		/// <summary>
		/// private Project 
		/// </summary>
		private Project _activeProject;

		/// <summary>
		/// private ProjectItemDesignerLoader
		/// </summary>
		private ProjectItemDesignerLoader _activeItem;

		/// <summary>
		/// private Guid
		/// </summary>
		private Guid _activeProjectFileGuid;

		/// <summary>
		/// Framework version being targeted by the current project
		/// </summary>
		private FrameworkName _targetFrameworkMoniker;

		/// <summary>
		/// Occurs when the active project is changed on the environment
		/// </summary>
		public event EventHandler ActiveProjectChanged;

		/// <summary>
		/// Occurs when the active item is changed on the environment
		/// </summary>
		public event EventHandler ActiveItemChanged;

		/// <summary>
		/// Occurs when the framework version is changed on the environment
		/// </summary>
		public event EventHandler OnTargetFrameworkMonikerChanged;

		/// <summary>
		/// Occurs when the compilation of the projects has started
		/// </summary>
		public event EventHandler OnCompileStarted;

		/// <summary>
		/// The build logger which will be seen in the error console
		/// </summary>
		public Microsoft.Build.Framework.ILogger BuildLogger
		{
			get
			{
				// Lazy creation: the first call builds a ProjectLogger at Minimal verbosity, and
				// later calls return that same instance until Dispose sets the field back to null.
				if (_buildlogger == null)
				{
					_buildlogger = new ProjectLogger();
					_buildlogger.Verbosity = Microsoft.Build.Framework.LoggerVerbosity.Minimal;
				}
				return _buildlogger;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public K2Environment(K2ServiceProvider ServiceProvider, K2ApplicationManager ApplicationManager)
			: base(ServiceProvider)
		{
			_serviceProvider = ServiceProvider;
			_applicationManager = ApplicationManager;
			// One progress window is created here and reused for both compile and deploy;
			// DeployProject, Deploy, worker_RunWorkerCompleted and CloseDeployProgress each open
			// or close it.
			_inProgressWindow = new InProgressWindow(_applicationManager);
		}

		/// <summary>
		/// DeployAll copies these two values into its ref outputs after deploying.
		/// </summary>
		private string _errorNum = string.Empty;
		private string _errorMsg = string.Empty;

		#region IK2Environment Members

		/// <summary>
		/// Creates a new project, removes any currently active projects,
		/// sets the ActiveProject to be the new project
		/// </summary>
		Project IK2Environment.NewProject(string Name, string Path)
		{
			// Name is appended to the corrected folder by plain concatenation rather than
			// Path.Combine, so both the validity check and the project location depend on the form
			// GetCorrectPath returns.
			string p = Shared.GetCorrectPath(Path);
			if (Shared.IsPathValid(p + Name))
			{
				// Setting null raises no ActiveItemChanged, because the setter fires only for
				// non-null items.
				ActiveItem = null;
				Project NewProject = new Project(Name, p);
				// A new project takes the environment's current moniker, whereas OpenProject reads
				// the moniker out of the loaded file.
				SetTargetFramework(NewProject);
				// Ensure any currently active projects are unloaded
				foreach (Project project in Projects)
				{
					// Old projects are unloaded before the list is cleared, and the ActiveProject
					// setter then adds the new project back, so the list ends up holding only the
					// new project.
					project.Unload();
				}
				// clear all loaded projects
				Projects.Clear();
				ActiveProject = NewProject;
				// Clears the dirty flag only on the designer loader keyed by
				// ActiveProjectFileGuid, if there is one.
				IsDirty = false;
				return NewProject;
			}
			// On an invalid path the user sees an error and the caller gets null, so callers must
			// check the result.
			Shared.ShowErrorMessage(Resource2.String_Environment_InvalidPathMsgTitle, Resource2.String_Environment_InvalidPathMsg);
			return null;
		}

		/// <summary>
		/// Opens a project, removes any currently active projects,
		/// sets the ActiveProject to be the opened project
		/// </summary>
		Project IK2Environment.OpenProject(string Name, string Path)
		{
			string p = Shared.GetCorrectPath(Path);
			if (Shared.IsPathValid(p + Name))
			{
				string fullprojectpath = p + Name;
				// Create the project
				Project newproject = new Project();
				// The new project is loaded and its framework is read before the current projects
				// are unloaded, so the old set stays in place until loading has finished.
				newproject.Load(fullprojectpath);
				// May replace TargetFrameworkMoniker and so raise OnTargetFrameworkMonikerChanged.
				GetTargetFramework(newproject);

				// Ensure any currently active projects are unloaded
				foreach (Project project in Projects)
				{
					project.Unload();
				}
				// clear all loaded projects
				Projects.Clear();
				ActiveProject = newproject;
				IsDirty = false;
				return newproject;
			}
			Shared.ShowErrorMessage(Resource2.String_Environment_InvalidPathMsgTitle, Resource2.String_Environment_InvalidPathMsg);
			return null;
		}

		/// <summary>
		/// Saves all projects being referenced in the environment
		/// </summary>
		Project IK2Environment.SaveProject()
		{
			// Saves every loaded project, not just the active one, and always returns null.
			SaveProject();
			IsDirty = false;
			return null;
		}

		/// <summary>
		/// Deploys the project to CALRELIO environment
		/// </summary>
		Project IK2Environment.DeployProject()
		{
			// Without an active project nothing is compiled and the method just returns null.
			if (ActiveProject != null)
			{
				// Saving first means the compile works on the current content of the files.
				SaveProject();

				// The compile process has now started
				if (OnCompileStarted != null)
					OnCompileStarted(this, EventArgs.Empty);

				// We need to wait while the CALRELIO processes items currently open in the CALRELIO Studio
				_inProgressWindow.OpenProgressWindow(MelneLinInProgressWindow.Compile);
				// This wait text stays up until worker_RunWorkerCompleted clears it.
				ApplicationManager.Wait = "Compiling project";

				// Start our worker thread
				System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
				worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
				worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
				// CompileAll runs on a background thread and the method returns at once. When
				// started from the UI thread, RunWorkerCompleted comes back on that thread, so the
				// deploy phase can show windows.
				worker.RunWorkerAsync();

			}
			return null;
		}

		/// <summary>
		/// Lets callers close the shared progress window from outside the deploy flow.
		/// </summary>
		void IK2Environment.CloseDeployProgress()
		{
			_inProgressWindow.CloseProgressWindow();
		}

		/// <summary>
		/// Adds a file to the active projects default folder
		/// </summary>
		void IK2Environment.AddFile(string Name, string Path)
		{
			// An existing file at the destination is kept rather than overwritten; the source path
			// is Path and Name joined by plain concatenation.
			string fileName = System.IO.Path.Combine(ActiveProject.FolderPath, Name);
			if (!File.Exists(fileName))
				File.Copy(Path + Name, fileName);
			ProjectFile NewFile = new ProjectFile();
			NewFile.FileName = Name;
			// The duplicate check runs after the copy, and it compares only the project's
			// top-level Files with case-sensitive string equality.
			foreach (ProjectFile file in ActiveProject.Files)
			{
				if (NewFile.FileName == file.FileName)
				{
					Shared.ShowErrorMessage(ActiveProject.Name, Resource2.String_Enviroment_AddFileErrMsg);
					return;
				}
			}
			// A file whose name is not already listed is added to the project's root file list.
			ActiveProject.Files.Add(NewFile);

		}

		/// <summary>
		/// Adds a file to the specified destination path
		/// </summary>
		/// <param name="Name">Name of the file</param>
		/// <param name="Path">Source folder of the file</param>
		/// <param name="DestinationPath">Destination folder of the file</param>
		void IK2Environment.AddFile(string Name, string Path, string DestinationPath)
		{
			// The copy rule matches the other overload: copy only when the destination file does
			// not exist yet.
			string fileName = System.IO.Path.Combine(DestinationPath, Name);
			if (!File.Exists(fileName))
				File.Copy(Path + Name, fileName);
			ProjectFile NewFile = new ProjectFile();
			NewFile.FileName = Name;

			// The target folder is the last path segment. For example, "C:\P\Forms\" splits with a
			// trailing empty entry, so the second-to-last segment "Forms" is used, while
			// "C:\P\Forms" yields "Forms" directly; the name is then looked up among the project's
			// top-level Folders.
			string[] dir = DestinationPath.Split('\\');
			if (dir[dir.Length - 1] == string.Empty)
				ActiveProject.Folders[dir[dir.Length - 2]].Files.Add(NewFile);
			else
				ActiveProject.Folders[dir[dir.Length - 1]].Files.Add(NewFile);
		}
		#endregion

		#region Properties
		public K2ApplicationManager ApplicationManager
		{
			get { return _applicationManager; }
			set { _applicationManager = value; }
		}

		/// <summary>
		/// Determines if the currently active designer is dirty
		/// </summary>
		public bool IsDirty
		{
			get
			{
				// True as soon as any open designer loader is dirty; with no loaders, or none
				// dirty, the result is false.
				if (ApplicationManager.DesignerLoaderItems.Count > 0)
				{
					foreach (KeyValuePair<string, ProjectItemDesignerLoader> kvp in ApplicationManager.DesignerLoaderItems)
					{
						if (kvp.Value.Dirty)
						{
							return true;
						}
					}
				}
				return false;
			}
			set
			{
				if (ApplicationManager.DesignerLoaderItems.Count > 0)
				{
					// Loaders are keyed by the Guid's default string form, so the key must match
					// ActiveProjectFileGuid.ToString().
					if (ApplicationManager.DesignerLoaderItems.ContainsKey(ActiveProjectFileGuid.ToString()))
					{
						ApplicationManager.DesignerLoaderItems[ActiveProjectFileGuid.ToString()].Dirty = value;
					}
				}
			}
		}

		public K2ServiceProvider ServiceProvider
		{
			get { return _serviceProvider; }
			set { _serviceProvider = value; }
		}

		/// <summary>
		/// Gets or sets the active project for the environment
		/// </summary>
		public Project ActiveProject
		{
			get { return _activeProject; }
			set
			{
				// A non-null value is added to Projects, while null removes the previous active
				// project; in both cases the field is replaced and ActiveProjectChanged is raised.
				if (value != null)
				{
					Projects.Add(value);
				}
				else if (_activeProject != null)
				{
					Projects.Remove(_activeProject);
				}
				_activeProject = value;
				OnActiveProjectChanged();
				// Hooks the item events of the new project and its folders recursively; for null,
				// AddProjectEvents does nothing because both type tests fail.
				AddProjectEvents(_activeProject);
			}
		}

		/// <summary>
		/// Gets or sets the active item for the environment
		/// </summary>
		public ProjectItemDesignerLoader ActiveItem
		{
			get { return _activeItem; }
			set
			{
				_activeItem = value;
				// ActiveItemChanged is raised only when a non-null item is set.
				if (_activeItem != null)
				{
					OnActiveItemChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the active project file guid for the environment
		/// </summary>
		public Guid ActiveProjectFileGuid
		{
			get { return _activeProjectFileGuid; }
			set { _activeProjectFileGuid = value; }
		}

		/// <summary>
		/// Holds the framework version being targeted by the current project
		/// </summary>
		internal FrameworkName TargetFrameworkMoniker
		{
			get { return _targetFrameworkMoniker; }
			set
			{
				// Assigns and raises the event when the value differs or when no moniker is set
				// yet. For example, the first assignment always fires, and assigning an equal
				// FrameworkName again does nothing.
				if ((_targetFrameworkMoniker != null && !_targetFrameworkMoniker.Equals(value)) || _targetFrameworkMoniker == null)
				{
					_targetFrameworkMoniker = value;
					// Fire the event telling the environment that the  Framework version has been udpated
					if (OnTargetFrameworkMonikerChanged != null)
						OnTargetFrameworkMonikerChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Unhooks the removed folder's own add/remove handlers or the removed file's
		/// PropertyChanged handler, then refreshes listeners through ActiveProjectChanged.
		/// </summary>
		void ActiveProject_ItemRemoved(object sender, ItemChangeEventArgs e)
		{
			if (e.Item is ProjectFolder)
			{
				((ProjectFolder)e.Item).ItemAdded -= new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemAdded);
				((ProjectFolder)e.Item).ItemRemoved -= new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemRemoved);
			}
			if (e.Item is ProjectFile)
			{
				((ProjectFile)e.Item).PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(K2Environment_PropertyChanged);
			}
			OnActiveProjectChanged();
		}

		/// <summary>
		/// Folders added later get ItemAdded and ItemRemoved here; AnyItemPropertyChanged is
		/// attached only through AddProjectEvents.
		/// </summary>
		void ActiveProject_ItemAdded(object sender, ItemChangeEventArgs e)
		{
			if (e.Item is ProjectFolder)
			{
				((ProjectFolder)e.Item).ItemAdded += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemAdded);
				((ProjectFolder)e.Item).ItemRemoved += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemRemoved);
			}
			if (e.Item is ProjectFile)
			{
				((ProjectFile)e.Item).PropertyChanged += new EventHandler<PropertyChangedEventArgs>(K2Environment_PropertyChanged);

				// This method ensures that the file's relative includes are in sync with fullfilename, when its added to the project.
				EnsureRelativePathingForFile((ProjectFile)e.Item);
			}
			OnActiveProjectChanged();
		}
		
		private void EnsureRelativePathingForFile(ProjectFile projectFile)
		{
			// Files with no build item or a non-rooted path need no rewrite, so they are left as
			// they are.
			if (projectFile == null || projectFile.BuildItem == null || !Shared.IsPathRooted(projectFile.FullFileName))
				return;

			// In the current existence, all the files are getting the content tag, so ensuring the project item group with 'content' tag.
			Microsoft.Build.Evaluation.ProjectItem projectItem = _activeProject.GetMSBuildItem("Content", projectFile.FullFileName);
			

			if(projectItem != null)
			{
				// The rooted full name becomes a path relative to the project folder and is
				// written back as the MSBuild Include.
				string relativePath = Shared.MakeRelativeIfRooted(projectFile.FullFileName, _activeProject.FolderPath);

				projectItem.UnevaluatedInclude = relativePath;

				// This ensures that, fullfilename is synced to relative path. Just to be sure
				projectFile.BuildItem = projectItem;
			}
		}

		private void ActiveProject_AnyItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Both names are compared case-insensitively and either one refreshes the project
			// views.
			if (e.PropertyName.Equals("Excluded", StringComparison.InvariantCultureIgnoreCase))
			{
				OnActiveProjectChanged();
			}

			if (e.PropertyName.Equals("Included", StringComparison.InvariantCultureIgnoreCase))
			{
				OnActiveProjectChanged();
			}
		}

		void K2Environment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Unlike the handler above, these names are compared ordinally and
				// case-sensitively; the active handler's file is recorded as LastActivated before
				// the refresh.
				if (e.PropertyName.Equals("ItemInclude") || e.PropertyName.Equals("ItemExlcude"))
				{
					if (ApplicationManager.ActiveFileTypeHandler.FullFileName != null)
					{
						ApplicationManager.LastActivated = ApplicationManager.ActiveFileTypeHandler.FullFileName;
					}
					OnActiveProjectChanged();
				}
			}
			catch (Exception ex)
			{
				// Exceptions are published rather than rethrown, so a failing refresh does not
				// escape the event raiser.
				using (K2ExceptionManager manager = new K2ExceptionManager())
				{
					manager.PublishException(ex);
				}
			}
		}

		private void OnActiveProjectChanged()
		{
			if (ActiveProjectChanged != null)
				ActiveProjectChanged(this, EventArgs.Empty);
		}

		private void OnActiveItemChanged()
		{
			if (ActiveItemChanged != null)
				ActiveItemChanged(this, EventArgs.Empty);
		}

		private void InitializeEnvironments(DeploymentPackage package)
		{
			// The settings service comes from the project and is required; without it a
			// MissingServiceException is thrown.
			IEnvironmentLibraryService evironmentLibraryService = ActiveProject.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
			if (evironmentLibraryService == null)
			{
				throw new MissingServiceException(typeof(IEnvironmentLibraryService));
			}

			// The settings manager is initialized only once but refreshed on every call, so the
			// package sees the current template.
			if (!evironmentLibraryService.EnvironmentSettingsManager.HasInitialized)
			{
				evironmentLibraryService.EnvironmentSettingsManager.InitializeSettingsManager();
			}
			evironmentLibraryService.EnvironmentSettingsManager.Refresh();


			// When a template exists, the package's environments are replaced by the template's,
			// and each field is copied as a property keyed by field name; without a template the
			// package keeps its environments.
			if (evironmentLibraryService.EnvironmentSettingsManager.CurrentTemplate != null)
			{
				package.Environments.Clear();
				foreach (EnvironmentInstance environment in evironmentLibraryService.EnvironmentSettingsManager.CurrentTemplate.Environments)
				{
					evironmentLibraryService.EnvironmentSettingsManager.GetEnvironmentFields(environment);
					DeploymentEnvironment deploymentEnvironment = package.AddEnvironment(environment.EnvironmentName);
					foreach (EnvironmentField field in environment.EnvironmentFields)
					{
						deploymentEnvironment.Properties[field.FieldName] = field.Value;
					}
				}
			}

			// Applies only when no environment is selected yet. The connection strings become
			// "$Field=" plus a field name, for example "$Field=Server1", and
			// EnsureSmartObjectProperties later resolves such a reference against the selected
			// environment's properties.
			if (string.IsNullOrEmpty(package.SelectedEnvironment) && evironmentLibraryService.EnvironmentSettingsManager.CurrentEnvironment != null)
			{
				package.SelectedEnvironment = evironmentLibraryService.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentName;

				// The default field's name is read without a null check, so the current
				// environment must define one.
				EnvironmentField environmentField = evironmentLibraryService.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(WorkflowManagementServerField));
				package.WorkflowManagementConnectionString = "$Field=" + environmentField.FieldName;

				environmentField = evironmentLibraryService.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
				package.SmartObjectConnectionString = "$Field=" + environmentField.FieldName;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a new folder for the active project
		/// </summary>
		public void NewFolder()
		{
			// A cancelled dialog is closed, an accepted one with a non-empty name adds a top-level
			// folder, and the form is disposed in every case.
			frmProcessContent NewFolder = new frmProcessContent();
			NewFolder.Titel = Resource2.String_Env_FolderTitel;
			NewFolder.Function = Resource2.String_Env_FolderFunction + " ";
			NewFolder.ShowDialog();

			if (NewFolder.DialogResult != DialogResult.Cancel)
			{
				if (NewFolder.FunctionName != string.Empty)
				{
					ProjectFolder newFolder = new ProjectFolder(NewFolder.FunctionName);
					try
					{
						ApplicationManager.Wait = "Adding folder";

						ActiveProject.Folders.Add(newFolder);

						ApplicationManager.Wait = string.Empty;
						// Raises ActiveItemChanged even though the active item itself is
						// unchanged, so listeners refresh.
						OnActiveItemChanged();
					}
					catch (Exception ex)
					{
						// On failure the full exception text is shown and the method continues to
						// dispose the form.
						Shared.ShowErrorMessage(string.Empty, ex.ToString());
					}
				}
			}
			else
			{
				NewFolder.Close();
			}
			NewFolder.Dispose();
			NewFolder = null;
		}

		/// <summary>
		/// Creates a new folder for the active project within a specified folder
		/// </summary>
		/// <param name="ParentFolder">Name of the folder that receives the new folder</param>
		public void NewFolder(string ParentFolder)
		{
			frmProcessContent NewFolder = new frmProcessContent();
			NewFolder.Titel = Resource2.String_Env_FolderTitel;
			NewFolder.Function = Resource2.String_Env_FolderFunction + " ";
			NewFolder.ShowDialog();

			if (NewFolder.DialogResult != DialogResult.Cancel)
			{
				if (NewFolder.FunctionName != string.Empty)
				{
					ProjectFolder newFolder = new ProjectFolder(NewFolder.FunctionName);
					ApplicationManager.Wait = "Adding folder";
					// The parent is looked up by name among the top-level folders only, and this
					// overload has no try/catch around the add.
					ActiveProject.Folders[ParentFolder].Folders.Add(newFolder);
					ApplicationManager.Wait = string.Empty;
					OnActiveItemChanged();
				}
			}
			else
			{
				NewFolder.Close();
			}
			NewFolder.Dispose();
			NewFolder = null;
		}

		/// <summary>
		/// Saves all projects in the environment
		/// </summary>
		private void SaveProject()
		{
			// Each project gets the environment's framework written in before SaveAll, so the
			// saved file records TargetFrameworkMoniker.
			foreach (Project NextProject in Projects)
			{
				try
				{
					ApplicationManager.Wait = "Saving project";

					SetTargetFramework(NextProject);
					NextProject.SaveAll();

					ApplicationManager.Wait = string.Empty;
				}
				catch
				{
					// Trap if we cannot save read only error
					if (Shared.CheckReadOnly(NextProject.FullFileName, false))
					{
						FileInfo projfile = new FileInfo(NextProject.FullFileName);
						// When the project file is read-only, every file returned by
						// GetAllFiles(true) is reset to Normal attributes and the save is tried
						// once more; a failure of that retry leaves SaveProject through the
						// exception.
						foreach (IProjectFile file in NextProject.GetAllFiles(true))
						{
							FileInfo fileinfo = new FileInfo(file.FullFileName);
							fileinfo.Attributes = FileAttributes.Normal;
						}
						ApplicationManager.Wait = "Saving project";

						NextProject.SaveAll();

						ApplicationManager.Wait = string.Empty;
					}
					else
					{
						// For any other save failure a modal notice is shown and the loop moves on
						// to the next project.
						using (frmErrorMsg Msg = new frmErrorMsg())
						{
							Msg.Error = Resource2.String_msg_Prjnotsaved;
							Msg.MsgTitel = Resource2.String_msg_SavedfailedNotice;
							Msg.MessageType = frmErrorMsg.MesseageboxType.Ok.ToString();
							Msg.ShowDialog();
						}
					}
				}
			}
		}

		/// <summary>
		/// Completion of the compile phase on the UI side. A null argument reports "No results
		/// received", a worker exception reports its message, and a failed compile shows its
		/// results. Only a successful compile leads on to DeployAll.
		/// </summary>
		public void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			string ErrNum = string.Empty;
			string ErrMsg = string.Empty;
			DeploymentResults deploymentResults = null;
			if (e == null)
			{
				deploymentResults = new DeploymentResults();
				deploymentResults.Output.Add("No results received");
				DisplayDeploymentErrorWindow(deploymentResults);
				return;
			}
			// The null-argument branch above returns before these two lines, so only the later
			// paths reset the wait text and the progress window.
			ApplicationManager.Wait = string.Empty;
			_inProgressWindow.CloseProgressWindow();

			if (e.Error != null)
			{
				deploymentResults = new DeploymentResults();
				deploymentResults.Output.Add(e.Error.Message);
				DisplayDeploymentErrorWindow(deploymentResults);
				return;
			}
			deploymentResults = (DeploymentResults)e.Result;

			if (!deploymentResults.Successful)
			{
				DisplayDeploymentErrorWindow(deploymentResults);
				return;
			}

			// Deploys with a zero window handle, and the error number and message it returns are
			// not read afterwards.
			DeployAll(IntPtr.Zero, ref ErrNum, ref ErrMsg);
		}

		/// <summary>
		/// Runs on the worker thread; the compile results reach worker_RunWorkerCompleted through
		/// e.Result.
		/// </summary>
		public void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Do not access the form's BackgroundWorker reference directly.
			// Instead, use the reference provided by the sender parameter.
			e.Result = CompileAll();
		}

		/// <summary>
		/// Compiles all projects in the environment
		/// </summary>
		public DeploymentResults CompileAll()
		{
			// Compiles the projects in order and stops at the first failure. The result is the
			// failing project's results, or the last project's when all succeed, or null when
			// there are no projects.
			DeploymentResults deploymentResults = null;
			foreach (Project project in Projects)
			{
				deploymentResults = project.Compile();
				if (!deploymentResults.Successful)
					break;
			}
			return deploymentResults;
		}

		/// <summary>
		/// Deploys all projects in the environment
		/// </summary>
		public void DeployAll(System.IntPtr intPtr, ref string ErrNum, ref string ErrMsg)
		{
			try
			{
				// This is disabled to prevent multiple deploy in the studio
				ApplicationManager.K2Host.KryptonHeaderGroup.Enabled = false;
				ApplicationManager.K2RibbonService.KryptonRibbon.Enabled = false;

				foreach (Project project in Projects)
				{
					// Projects deploy in list order, and a throw from one stops the rest.
					Deploy(project, intPtr);
				}

				ErrNum = _errorNum;
				ErrMsg = _errorMsg;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				ApplicationManager.K2Host.KryptonHeaderGroup.Enabled = true;
				ApplicationManager.K2RibbonService.KryptonRibbon.Enabled = true;

			}


		}

		/// <summary>
		/// Deploys a specific project to the CALRELIO environment
		/// </summary>
		private void Deploy(Project project, System.IntPtr intPtr)
		{
			// The field is reset first so that a cancelled wizard leaves it null and the deploy
			// step below is skipped.
			_deploymentWizardInitializationArgs = null;
			if (project == null)
				return;

			// The export wizard is found by its resource name in the configured wizard list; if
			// none is created the deploy aborts with an exception.
			IWizard exportWizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards[Resource2.String_Env_ExportWizard]);
			if (exportWizard == null)
			{
				throw new Exception(Resource2.String_Env_WizardExeption);
			}

			// A wizard that is not IDisposable gives a null here, which a using block accepts and
			// skips on exit.
			using (exportWizard as IDisposable)
			{
				DeploymentPackage newPackage = new DeploymentPackage(project);

				DeploymentWizardInitializationArgs deployInitializationArgs = new DeploymentWizardInitializationArgs(newPackage);

				// Runs modally over the main form. Only a Finish result counts as not cancelled.
				WizardHostResults exportResult = new SourceCode.Workflow.DesignerFramework.WizardService().RunWizard(ApplicationManager.MainForm.Handle, (IPropertyWizard)exportWizard, deployInitializationArgs, ServiceProvider, false, null);
				// On Finish this stores the same args instance passed to the wizard, so the deploy
				// uses newPackage as the wizard left it.
				ExportWizardComplete(new WizardInitializeArgs[] { deployInitializationArgs }, exportResult != WizardHostResults.Finish);

				if (_deploymentWizardInitializationArgs != null)
				{
					_inProgressWindow.OpenProgressWindow(MelneLinInProgressWindow.Deploy);
					ApplicationManager.Wait = "Deploying project";

					// The order matters: the package is filled with resources first, its
					// SmartObject resources are then patched, and only then is it deployed.
					project.CreateDeploymentPackage(_deploymentWizardInitializationArgs.DeploymentPackage);
					EnsureSmartObjectProperties(_deploymentWizardInitializationArgs.DeploymentPackage);
					DeploymentResults deployResults = project.Deploy(_deploymentWizardInitializationArgs.DeploymentPackage);
					ApplicationManager.Wait = string.Empty;
					_inProgressWindow.CloseProgressWindow();
					// A failed deploy sets the status message, shows the results and returns; a
					// success only sets the message.
					if (!deployResults.Successful)
					{
						ApplicationManager.Message = "Deploy failed";
						DisplayDeploymentErrorWindow(deployResults);
						return;
					}
					ApplicationManager.Message = "Deployment Succeeded";
				}
			}
		}

		/// <summary>
		/// Ensures that the SmartObject properties are set correctly
		/// </summary>
		private void EnsureSmartObjectProperties(DeploymentPackage package)
		{
			string field = string.Empty;
			string environment = string.Empty;
			string connectionString = string.Empty;

			// Strips the reference prefix, so "$Field=Server1" gives "Server1". Without the
			// prefix, field stays empty.
			if (package.SmartObjectConnectionString.Contains("$Field="))
			{
				field = package.SmartObjectConnectionString.Replace("$Field=", string.Empty);
			}
			environment = package.SelectedEnvironment;
			// The field name is looked up in the selected environment's properties to get the real
			// connection string; an empty result ends in the exception at the bottom naming the
			// environment and field.
			DeploymentEnvironment env = package.Environments[environment];
			if (env != null)
			{
				connectionString = env.Properties[field];
			}

			if (!string.IsNullOrEmpty(connectionString))
			{
				List<DeploymentPackageResource> smartObjectResources = new List<DeploymentPackageResource>();
				foreach (DeploymentPackageResource resource in package.Resources)
				{
					// Only resources whose Group is exactly "SmartObjects" (case-sensitive) are
					// patched.
					if (resource.Group.Equals("SmartObjects"))
					{
						smartObjectResources.Add(resource);
					}
				}

				SmartObjectManagementServer server = new SmartObjectManagementServer();
				try
				{
					server.CreateConnection();
					server.Connection.Open(connectionString);

					foreach (DeploymentPackageResource resource in smartObjectResources)
					{
						SourceCode.SmartObjects.Authoring.SmartObjectDefinition package_so = SourceCode.SmartObjects.Authoring.SmartObjectDefinition.Create(resource.Value);

						string deployedSmartObject = string.Empty;
						try
						{
							// Any failure to fetch the deployed definition is treated as not yet
							// deployed, and that resource is left unchanged.
							deployedSmartObject = server.GetSmartObjectDefinition(false, package_so.Guid);
						}
						catch (Exception)
						{
							deployedSmartObject = string.Empty;
						}

						if (!string.IsNullOrEmpty(deployedSmartObject))
						{
							SourceCode.SmartObjects.Authoring.SmartObjectDefinition deployed_so = SourceCode.SmartObjects.Authoring.SmartObjectDefinition.Create(deployedSmartObject);
							// For every package property that also exists on the server,
							// UserRequired is copied from the deployed definition, so the server's
							// setting is kept across redeploys; the resource is then rewritten as
							// XML.
							foreach (SourceCode.SmartObjects.Authoring.SmartPropertyDefinition package_property in package_so.Properties)
							{
								if (deployed_so.Properties.ContainsName(package_property.Name))
								{
									SourceCode.SmartObjects.Authoring.SmartPropertyDefinition deployedProperty = deployed_so.Properties[package_property.Name];
									if (deployedProperty != null)
									{
										package_property.UserRequired = deployedProperty.UserRequired;
									}
								}
							}
							resource.Value = package_so.ToXml();
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					// Closes the connection if it is open; errors from closing are swallowed,
					// while errors from the patching above still propagate.
					if (server != null)
					{
						try
						{
							if (server.Connection != null && server.Connection.IsConnected)
							{
								server.Connection.Close();
							}
						}
						catch { }
					}
					server = null;
				}
				return;
			}
			throw new Exception(string.Format(Resource2.String_Environment_InvalidConnectionString, environment, field));
		}

		public void CreateDeployPackage()
		{
			// Compiles the active project first; a failed compile ends the method without any
			// message.
			DeploymentResults results = _activeProject.Compile();
			if (results.Successful)
			{
				DeploymentPackage package = new DeploymentPackage(_activeProject);

				InitializeEnvironments(package);
				// Builds the output folder as project folder, then IntermediateOutPutPath, then
				// "Deployment". For example, "C:\P" and "obj\Debug\" give
				// "C:\P\obj\Debug\Deployment"; a rooted property value replaces the project folder
				// in Path.Combine.
				string outputFolder = _activeProject.GetMSBuildProperty("IntermediateOutPutPath");
				outputFolder = Path.Combine(_activeProject.FolderPath, outputFolder);
				outputFolder = Path.Combine(outputFolder, "Deployment");
				ApplicationManager.Wait = "Creating deployment package";

				_activeProject.CreateDeploymentPackage(package);
				package.Save(outputFolder, _activeProject.Name);
				ApplicationManager.Wait = string.Empty;
			}
		}

		private void ExportWizardComplete(WizardInitializeArgs[] arguments, bool cancelled)
		{
			// Only a finished wizard stores its first argument, which Deploy then checks before
			// deploying.
			if (!cancelled)
			{
				_deploymentWizardInitializationArgs = (DeploymentWizardInitializationArgs)arguments[0];
			}
		}

		private void DisplayDeploymentErrorWindow(DeploymentResults deploymentResults)
		{
			// Shows the results modally over the main form and disposes the form afterwards.
			using (frmDeploymentResultErrorMsg frmErr = new frmDeploymentResultErrorMsg(deploymentResults))
			{
				frmErr.ShowDialog(ApplicationManager.MainForm);
			}
		}
		#endregion

		/// <summary>
		/// Hooks ItemAdded, ItemRemoved and AnyItemPropertyChanged on a project or folder and
		/// recurses into its subfolders, so every nesting level reports changes; other types are
		/// ignored.
		/// </summary>
		private void AddProjectEvents(PersistableObject persistableObject)
		{
			if (persistableObject is Project)
			{
				Project proj = (Project)persistableObject;
				proj.ItemAdded += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemAdded);
				proj.ItemRemoved += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemRemoved);
				proj.AnyItemPropertyChanged += new EventHandler<PropertyChangedEventArgs>(ActiveProject_AnyItemPropertyChanged);
				foreach (ProjectFolder folder in proj.Folders)
				{
					AddProjectEvents(folder);
				}
			}
			if (persistableObject is ProjectFolder)
			{
				ProjectFolder proj = (ProjectFolder)persistableObject;
				proj.ItemAdded += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemAdded);
				proj.ItemRemoved += new EventHandler<ItemChangeEventArgs>(ActiveProject_ItemRemoved);
				proj.AnyItemPropertyChanged += new EventHandler<PropertyChangedEventArgs>(ActiveProject_AnyItemPropertyChanged);
				foreach (ProjectFolder folder in proj.Folders)
				{
					AddProjectEvents(folder);
				}
			}
		}

		private void SetTargetFramework(Project project)
		{
			// Writes the environment's current moniker into the project, which is null if no
			// project has set one yet.
			project.SetTargetFrameworkVersion(TargetFrameworkMoniker);
		}

		private void GetTargetFramework(Project project)
		{
			// For example, a stored version of "v4.5" becomes the moniker
			// ".NETFramework,Version=v4.5"; a null version leaves the current moniker unchanged.
			var versionNumber = project.GetTargetFrameworkVersion();
			if (versionNumber != null)
			{
				TargetFrameworkMoniker = new FrameworkName(string.Format(".NETFramework,Version={0}", versionNumber));
			}
		}

		#region EnvironmentServiceProvider Members

		/// <summary>
		/// The environment exposes no contained list to the base provider.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			get { return null; }
		}

		#endregion

		#region IEnvironment Members

		/// <summary>
		/// The visible state of the environment
		/// </summary>
		public override bool Visible
		{
			// Visibility is delegated entirely to the main form.
			get
			{
				return ApplicationManager.MainForm.Visible;
			}
			set
			{
				ApplicationManager.MainForm.Visible = value;
			}
		}

		/// <summary>
		/// Shuts down the environment
		/// </summary>
		public override void Quit()
		{
			// Ends the application's message loops; this environment's Dispose is not called here.
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// Returns the name of the environment
		/// </summary>
		public override string Name
		{
			get { return Resource2.String_Enviroment_K2Env; }
		}

		/// <summary>
		/// Returns the path to the application that is running
		/// </summary>
		public override string ApplicationPath
		{
			get { return Application.StartupPath; }
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Disposes the object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Cleanup has run, so the finalizer is suppressed.
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;
		/// <summary>
		/// Drops only the cached build logger, so a later BuildLogger access creates a fresh one.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
			}
			_buildlogger = null;
		}
		#endregion
	}
}
