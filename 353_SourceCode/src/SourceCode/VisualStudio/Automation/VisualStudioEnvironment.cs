using System;
using System.Collections.Generic;
using System.Text;
using EnvDTE;

namespace SourceCode.VisualStudio.Automation
{
	/// <summary>
	/// Wraps the IDE automation object. It is either passed in directly or looked up lazily through
	/// the service provider given to the base class.
	/// </summary>
	public class VisualStudioEnvironment : SourceCode.ProjectSystem.EnvironmentServiceProvider
	{
		/// <summary>
		/// Local constant to use as the environment name used to instantiate the Helper class.
		/// </summary>
		private const string RegisteredEnvironmentName = "VisualStudio";
		/// <summary>
		/// Name of the variable in the DTE.Globals collection to use to hold a reference to the
		/// VisualStudioEnvironment class instance that instantiated it.
		/// </summary>
		private const string GlobalVariableName = "VisualStudioEnvironment";
		/// <summary>
		/// Holder of the DTE object that this object encapsulates.
		/// </summary>
		private DTE _dteObject;
		/// <summary>
		/// Holder of the projects that were instantiated to perform operations on, this is simply
		/// a collection of automation Project objects, referenced by a wrapper class called ProjectNode.
		/// </summary>
		private SourceCode.ProjectSystem.ProjectCollection _projects;

		#region Constructor(s)
		/// <summary>
		/// This constructor does not register the instance in DTE.Globals, so
		/// AttachToRunningVSEnvironment will not find a wrapper built this way.
		/// </summary>
		internal VisualStudioEnvironment(IServiceProvider provider)
			: base(provider)
		{
			_projects = new SourceCode.ProjectSystem.ProjectCollection(this);
		}
		#endregion

	
		#region Properties
		public DTE DTEObject
		{
			get
			{
                // A successful lookup is cached. A failed lookup throws and caches nothing, so
                // every later access tries the service again.
                if (_dteObject == null)
                {
                    _dteObject = GetService(typeof(DTE)) as DTE;
                    if (_dteObject == null)
                    {
                        throw new System.InvalidOperationException(
                            String.Format(System.Globalization.CultureInfo.CurrentUICulture,
                               SR.GetString("MissingServiceException"),
                               typeof(IVsExtensibility).FullName));
                    }
                }
				return _dteObject;
			}
		}
		#endregion

		#region Constructor(s)
		/// <summary>
		/// Constructor that wraps an existing Visual Studio environment
		/// instead of creating a new one.
		/// </summary>
		/// <param name="dte">The automation object of the environment.</param>
		internal VisualStudioEnvironment(DTE dte)
		{
			if (dte == null)
				throw new ArgumentNullException("dte");

			_dteObject = dte;
			// Storing this wrapper in Globals lets AttachToRunningVSEnvironment hand back the same
			// instance for this IDE instead of creating a second one. Turning persistence off
			// keeps the entry for the session only, so the live object reference is never saved.
			_dteObject.Globals[GlobalVariableName] = this;
			_dteObject.Globals.set_VariablePersists(GlobalVariableName, false);
			_projects = new SourceCode.ProjectSystem.ProjectCollection(this);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Walks relativePath one segment at a time and returns the item for the last segment. For
		/// example, "A\B" finds A under projectItems, then B under A. The path is split only on
		/// DirectorySeparatorChar, so other separators stay inside a segment name. An empty path
		/// throws.
		/// </summary>
		internal ProjectItem FindOrCreateContainer(ProjectItems projectItems, string relativePath, bool createIfNotExists)
		{
			if (String.IsNullOrEmpty(relativePath))
				throw new ArgumentNullException("relativePath");

			ProjectItems containingItems = projectItems;
			string[] folders = relativePath.Split(System.IO.Path.DirectorySeparatorChar);
			ProjectItem foundItem = null;
			
			foreach (string folder in folders)
			{
				foundItem = null;
				try
				{
					// ProjectItems.Item throws for an unknown name instead of returning null, so
					// the catch below is the not-found path.
					foundItem = containingItems.Item(folder);
				}
				catch
				{
					if (!createIfNotExists)
						throw new Exception(SR.GetString("ErrorItemNotFoundInProject"));
				}

				if (foundItem == null && createIfNotExists)
				{
					// Add a new folder ProjectItem to the project
					string path;
					// The parent's directory is needed only for the AddFromDirectory fallback. A
					// Project exposes FileName, while a ProjectItem exposes the 1-based
					// get_FileNames.
					if (containingItems.Parent is EnvDTE.Project)
						path = System.IO.Path.GetDirectoryName(((EnvDTE.Project)containingItems.Parent).FileName);
					else
						path = System.IO.Path.GetDirectoryName(((EnvDTE.ProjectItem)containingItems.Parent).get_FileNames(1));

					try
					{
						// If AddFolder throws, the folder is added from its path on disk under the
						// parent's directory instead.
						foundItem = containingItems.AddFolder(folder, Microsoft.VisualStudio.VSConstants.GUID_ItemType_PhysicalFolder.ToString("B"));
					}
					catch
					{
						foundItem = containingItems.AddFromDirectory(System.IO.Path.Combine(path, folder));
					}
				}
				containingItems = foundItem.ProjectItems;
			}

			return foundItem;
		}
		/// <summary>
		/// Any missing destination folders are created before the wizard runs. Only
		/// wizardResultFailure returns false; every other result returns true.
		/// </summary>
		internal bool RunNewItemTemplateWizard(Project project, string destination, string itemName, string wizardFilePath, bool silent)
		{
			ProjectItems projectItems = project.ProjectItems;
			ProjectItem destinationItem = null;

			if (!String.IsNullOrEmpty(destination))
			{
				destinationItem = FindOrCreateContainer(projectItems, destination, true);
				if (destinationItem == null)
					throw new NullReferenceException(SR.GetString("ErrorItemNotFoundInProject"));
				projectItems = destinationItem.ProjectItems;
			}

			// The context array is positional, and the wizard reads it in this order: wizard type,
			// project unique name, target ProjectItems, project file, item name, IDE install
			// directory, silent flag.
			object[] args = new object[7];
			args[0] = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}"; // WizardType_AddItem;
			args[1] = project.UniqueName;
			args[2] = projectItems;
			args[3] = project.FileName;
			args[4] = itemName;
			// The install path passed to the wizard is the directory of the IDE executable.
			args[5] = System.IO.Path.GetDirectoryName(DTEObject.FullName);
			args[6] = silent;

			// Try to get an instance of the IVsExtensibility interface and if we do not
			// succeed in that then bail with an exception.
			IVsExtensibility ivsExt =
				(IVsExtensibility)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsExtensibility));
            if (ivsExt == null)
            {
                throw new System.InvalidOperationException(
                    String.Format(System.Globalization.CultureInfo.CurrentUICulture,
                       SR.GetString("MissingServiceException"),
                       typeof(IVsExtensibility).FullName));
            }

			try {
				// Run the wizard by its file name and add the new item
				wizardResult res = ivsExt.RunWizardFile(wizardFilePath, IntPtr.Zero, ref args);
				// If the wizard failed we bail
				if (res == wizardResult.wizardResultFailure)
					return false;
				// Otherwise the item was added to the project
			} catch {
				throw;
			}

			return true;
		}
		/// <summary>
		/// Returns false only for wizardResultFailure. Exceptions from the wizard propagate
		/// unchanged.
		/// </summary>
		internal bool RunNewProjectTemplateWizard(string destination, string projectName, string wizardFilePath, bool exclusive, bool silent)
		{
			/*
			 * args[0] = wizTypeProject
			 * args[1] = project name
			 * args[2] = destination folder
			 * args[3] = inst path
			 * args[4] = boolean exclusive
			 * args[5] = solution name
			 * args[6] = modeless
			 */
			object[] args = new object[7];
			args[0] = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}"; // WizardType_AddProject
			args[1] = projectName;
			args[2] = destination;
			args[3] = System.IO.Path.GetDirectoryName(DTEObject.FullName);
			args[4] = exclusive;
			args[5] = System.IO.Path.GetFileNameWithoutExtension(DTEObject.Solution.FileName);
			args[6] = silent; // Run the wizard "silently"

			// Try to get an instance of the IVsExtensibility interface and if we do not
			// succeed in that then bail with an exception.
			IVsExtensibility ivsExt =
				(IVsExtensibility)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsExtensibility));
            if (ivsExt == null)
            {
                throw new System.InvalidOperationException(
                    String.Format(System.Globalization.CultureInfo.CurrentUICulture,
                       SR.GetString("MissingServiceException"),
                       typeof(IVsExtensibility).FullName));
            }

			try {
				// Run the wizard by its file name and add the new project
				wizardResult res = ivsExt.RunWizardFile(wizardFilePath, IntPtr.Zero, ref args);
				// If the wizard failed we bail
				if (res == wizardResult.wizardResultFailure)
					return false;
				// Otherwise the project was added to the solution
			} catch {
				throw;
			}

			return true;
		}
		/// <summary>
		/// The comparison is case-sensitive, so "Proj" and "proj" count as different names. Only
		/// the top-level Solution.Projects collection is enumerated.
		/// </summary>
		internal bool IsProjectNameUnique(string name)
		{
			// This method checks whether the project name is already in use in the
			// current solution and if so returns false.
			foreach (Project p in DTEObject.Solution.Projects)
			{
				if (String.Compare(p.Name, name, false) == 0)
				{
					// we've found a project in the current solution with the same name, bail
					return false;
				}
			}
			// the project name passed into this call is unique already so return true!
			return true;
		}
		internal string GetProjectTemplate(SourceCode.Framework.SupportedLanguages language)
		{
			string templatePath;

			// Asks the registered project factory for the zip template. If that yields nothing, it
			// falls back to a fixed folder under the wizard templates directory.
			RegisteredProjectType rpt = RegisteredProjectType.CreateRegisteredProjectType(this.DTEObject, new Guid[]{Guids.K2ProjectFactory});
			templatePath = rpt.GetVsTemplateFile("K2Project.zip", true);
			if (String.IsNullOrEmpty(templatePath))
			{
				templatePath = System.IO.Path.Combine(rpt.WizardTemplatesDirValue, @"K2\K2Project");
			}

			return templatePath;
		}
		internal string GetItemTemplate(SourceCode.Framework.SupportedLanguages language, string templateName)
		{
			string templatePath;

			RegisteredProjectType rpt = RegisteredProjectType.CreateRegisteredProjectType(
				this.DTEObject, new Guid[]{Guids.K2ProjectFactory});

			// If no template file is found, the template name is combined with the item templates
			// directory as the fallback path.
			templatePath = rpt.GetVsTemplateFile(templateName, false);
			if (String.IsNullOrEmpty(templatePath))
			{
				templatePath = System.IO.Path.Combine(rpt.ProjectItemTemplatesDir, templateName);
			}

			return templatePath;
		}
		#endregion

		#region Public overridden methods
		public override void Quit()
		{
			if (DTEObject == null)
				throw new System.InvalidOperationException(SR.GetString("ErrorEnvironmentNotInitialized"));

			DTEObject.Quit();
		}
		#endregion

		#region Public overridden properties
		public override bool Visible
		{
			get
			{
				if (DTEObject == null)
					throw new System.InvalidOperationException(SR.GetString("ErrorEnvironmentNotInitialized"));

				// Visible is the inverse of SuppressUI, and the setter writes the same inversion
				// back.
				return !DTEObject.SuppressUI;
			}
			set
			{
				if (DTEObject == null)
					throw new System.InvalidOperationException(SR.GetString("ErrorEnvironmentNotInitialized"));

				DTEObject.SuppressUI = !value;
			}
		}
		public override string ApplicationPath
		{
			get
			{
				if (DTEObject == null)
					throw new System.InvalidOperationException(SR.GetString("ErrorEnvironmentNotInitialized"));

				return DTEObject.Application.FileName;
			}
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// Static helper method that creates a new instance of the Visual Studio environment.
		/// </summary>
		/// <returns>Reference to the newly created environment.</returns>
		public static VisualStudioEnvironment CreateNewVSEnvironment()
		{
			// A missing ProgID registration yields a null type here rather than an exception.
			Type type = Type.GetTypeFromProgID("VisualStudio.DTE");
			if (type == null)
				throw new Exception(SR.GetString("ErrorVisualStudioNotInstalled"));

			DTE ObjInstance = null;
			try
			{
				// Creates a new IDE instance. A COM failure is rethrown with the original
				// exception kept as the inner exception.
				ObjInstance = (DTE)Activator.CreateInstance(type);
			}
			catch (Exception e)
			{
				throw new Exception(SR.GetString("ErrorNoRunningVSEnvironment"), e);
			}

			if (ObjInstance == null)
				throw new Exception(SR.GetString("ErrorNoRunningVSEnvironment"));

			return new VisualStudioEnvironment(ObjInstance);
		}

		/// <summary>
		/// Static method that attaches to an instantiated instance of the Visual Studio environment.
		/// </summary>
		/// <returns>Reference to the environment to which we attached.</returns>
		public static VisualStudioEnvironment AttachToRunningVSEnvironment()
		{
			// Returns the instance registered as active under this ProgID. When none is
			// registered, Marshal.GetActiveObject throws a COMException rather than returning
			// null.
			DTE ObjInstance = (DTE)System.Runtime.InteropServices.Marshal.GetActiveObject("VisualStudio.DTE");

			if (ObjInstance == null)
				throw new Exception(SR.GetString("ErrorNoRunningVSEnvironment"));

			// Reuses the wrapper stored by the DTE constructor, so repeated attaches within the
			// IDE share one wrapper and one project collection.
			if (ObjInstance.Globals.get_VariableExists(GlobalVariableName))
				return (VisualStudioEnvironment)ObjInstance.Globals[GlobalVariableName];
			else
				return new VisualStudioEnvironment(ObjInstance);
		}
		#endregion

		#region Public overrided Properties
		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				return null;
			}
		}

		public override string Name
		{
			get
			{
				return RegisteredEnvironmentName;
			}
		}
		#endregion

		#region Public virtual properties
		public SourceCode.Framework.IProjectCollection Projects
		{
			get
			{
				return _projects;
			}
		}
		#endregion
	}
}
