using System;
using System.Collections;
using Microsoft.Build.Framework;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using System.Collections.Generic;
using Resources = SourceCode.Framework.Resources;
using MSBuildCollections = Microsoft.Build.Collections;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Permissions;
using Microsoft.Build.Utilities;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Represents a sub project in a Visual Studio solution.
	/// </summary>
	public class SubProject : BuildProject, ISubProject, ITaskHost, IProjectFoldersContainer, IDisposable, IProjectFilesContainer, IDeploymentProperties, IDeployable, IUnloadableFileContent, IServiceProvider, IReferenceContainer
	{
		internal const string MSBuildItemName = "SubProject";

		internal const string MSBuildMetadataTypeGuid = "TypeGuid";
		internal const string MSBuildMetadataTemplate = "Template";
		internal const string MSBuildMetadataVisible = "Visible";
		internal const string MSBuildMetadataInstanceGuid = "InstanceGuid";

		internal const string MSBuildMetadataProjectTypeGuids = "ProjectTypeGuids";
		internal const string MSBuildMetadataProjectGuid = "ProjectGuid";

		private string _projectTemplateData = String.Empty;
		private string _projectTypeData = String.Empty;
		private string _projectContent = String.Empty;

		private bool _visible = true;

		public SubProject()
		{
			this.ItemName = MSBuildItemName;
		}

		public SubProject(ProjectItem buildItem)
			: base(buildItem)
		{
			this.LoadProperties();
		}

		internal override void LocationChanged()
		{
			base.LocationChanged();
		}

		public SubProject(string projectFile)
			: base(projectFile)
		{
			this.ItemName = MSBuildItemName;
			this.LoadProperties();
		}

		protected internal override string SerializationName
		{
			get
			{
				return SubProject.MSBuildItemName;
			}
		}

		protected override void Dispose(bool disposing)
		{			
			_projectTemplateData = null;
			_projectTypeData = null;
			_projectContent = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets the type of the build item.
		/// </summary>
		protected internal override string ItemName
		{
			get
			{
				return base.ItemName;
			}
			set
			{
				if (String.Compare(value, SubProject.MSBuildItemName,
					StringComparison.CurrentCultureIgnoreCase) != 0)
						throw new InvalidOperationException(Resources.ErrorInvalidBuildItemName);

				base.ItemName = value;
			}
		}

		/// <summary>
		/// Populates this object with values from the attached build item.
		/// </summary>
		protected override void OnPopulateFromBuildItem()
		{
			base.OnPopulateFromBuildItem();

			this.ProjectTypeData = this.BuildItem.GetMetadataValue(SubProject.MSBuildMetadataTypeGuid);
			this.ProjectTemplateData = this.BuildItem.GetMetadataValue(SubProject.MSBuildMetadataTemplate);
			this.Visible = Boolean.Parse(this.BuildItem.GetMetadataValue(SubProject.MSBuildMetadataVisible));
			this.Guid =  new Guid(this.BuildItem.GetMetadataValue(SubProject.MSBuildMetadataInstanceGuid));
		}

		/// <summary>
		/// Updates the attached build item with the current state of the
		/// object.
		/// </summary>
		protected override void OnUpdateBuildItem()
		{
			base.OnUpdateBuildItem();

			this.BuildItem.SetMetadataValue(SubProject.MSBuildMetadataTypeGuid, this.ProjectTypeData);
			this.BuildItem.SetMetadataValue(SubProject.MSBuildMetadataTemplate, this.ProjectTemplateData);
			this.BuildItem.SetMetadataValue(SubProject.MSBuildMetadataVisible, this.Visible.ToString());
			this.BuildItem.SetMetadataValue(SubProject.MSBuildMetadataInstanceGuid, this.Guid.ToString("B"));
		}

		protected internal override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("ProjectTemplateData", this.ProjectTemplateData, true);
			content.SetProperty("ProjectTypeData", this.ProjectTypeData, true);
			content.SetProperty("ProjectContent", this.ProjectContent, true);

			if (!_visible)
				content.SetProperty(MSBuildMetadataVisible, this.Visible);
		}

		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			this.ProjectTemplateData = content.GetPropertyAsString("ProjectTemplateData");
			this.ProjectTypeData = content.GetPropertyAsString("ProjectTypeData");
			this.ProjectContent = content.GetPropertyAsString("ProjectContent");

			if (content.HasProperty(MSBuildMetadataVisible))
				this.Visible = content.GetPropertyAsBoolean(MSBuildMetadataVisible);
		}

		/// <summary>
		/// Creates a copy of this object.
		/// </summary>
		/// <returns>The clone of this object.</returns>
		public override T Clone<T>()
		{
			SubProject clone = base.Clone<SubProject>();
			clone._projectTemplateData = this._projectTemplateData;
			clone._projectTypeData = this.ProjectTypeData;
			clone._projectContent = this._projectContent;
			clone._visible = this._visible;

			return clone as T;
		}

		/// <summary>
		/// Loads an item from the specified Project.
		/// </summary>
		/// <param name="buildProject">Project object from which to load the item.</param>
		/// <param name="loadItems">Specifies whether to load the items in the project or not.</param>
		public override void Load(Microsoft.Build.Evaluation.Project buildProject, bool loadItems)
		{
			base.Load(buildProject, loadItems);
			this.LoadProperties(buildProject);
		}

		private void LoadProperties(Microsoft.Build.Evaluation.Project buildProject)
		{
			if (buildProject != null)
			{
				string projectGuid = buildProject.GetPropertyValue(MSBuildMetadataProjectTypeGuids);
				if (!String.IsNullOrEmpty(projectGuid))
				{
					int index = projectGuid.IndexOf(';');
					if (projectGuid != null)
						if (index != -1)
							projectGuid = projectGuid.Substring(0, index);
				}
				
				if (String.IsNullOrEmpty(projectGuid))
					projectGuid = buildProject.GetPropertyValue(MSBuildMetadataProjectGuid);

				if (!String.IsNullOrEmpty(projectGuid) && String.Compare(projectGuid, "$guid1$", StringComparison.OrdinalIgnoreCase) != 0)
				{
					_projectTypeData = projectGuid;
				}
			}
		}

		protected SourceCode.Framework.ISubProjectContainer ParentProjectContainer
		{
			get
			{
				return FindContainerOfType<ISubProjectContainer>();
			}
		}

		protected override void OnLoadMSBuildProject()
		{
			base.OnLoadMSBuildProject();

			if (this.MSBuildProject == null)
				LoadFromXml(this.ProjectFile, this.ProjectContent);
		}

		public override string FullFileName
		{
			get
			{
				string fileName = base.FullFileName;
				if (!String.IsNullOrEmpty(fileName) && !System.IO.Path.IsPathRooted(fileName) && ParentProjectContainer != null)
					SetFileName(BuildProject.GetFullPathFromProject(ParentProjectContainer.Folder, fileName));

				return base.FullFileName;
			}
		}

		private void LoadProperties()
		{
			if (System.IO.File.Exists(this.ProjectFile))
			{
				Microsoft.Build.Evaluation.Project project = this.MSBuildProject;

				if (project == null)
				{
					foreach (Microsoft.Build.Evaluation.Project localProject in this.BuildEngine.GetLoadedProjects(this.ProjectFile))
					{
						project = localProject;
					}
				}
				else
					return;

				bool unload = false;
				try
				{
					if (project == null)
					{
						project = new Microsoft.Build.Evaluation.Project(this.ProjectFile);

						unload = true;
					}
					else
						this.Load(project, false);

					this.LoadProperties(project);
				}
				finally
				{
					if (unload && IsOwnerOfMSBuildProject)
						Unload();
				}
			}
		}

		public override void Save()
		{
			bool save = false;
			if (Container != null)
			{
				IDocumentService documentService = ((IServiceProvider)Container).GetService(typeof(IDocumentService)) as IDocumentService;
				if (documentService != null && documentService.IsWindowOpen(FullFileName))
				{
					documentService.SaveWindow(FullFileName);
					save = true;
				}
			}

			if (!save)
				base.Save();
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets the project template data.
		/// </summary>
#endif
		public string ProjectTemplateData
		{
			get { return _projectTemplateData; }
			set { _projectTemplateData = value; }
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets a value indicating whether this sub project is visible or not.
		/// </summary>
#endif
		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets the project type data.
		/// </summary>
#endif
		public string ProjectTypeData
		{
			get { return _projectTypeData; }
			set { _projectTypeData = value; }
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets the parent project.
		/// </summary>
#endif
		public Project ParentProject
		{
			get
			{
				return this.FindContainerOfType<Project>();
			}
		}

		IProject ISubProject.ParentProject
		{
			get
			{
				return this.ParentProject;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets the project content.
		/// </summary>
#endif
		public string ProjectContent
		{
			get { return _projectContent; }
			set { _projectContent = value; }
		}

		protected internal override IEnumerable ContainedList
		{
			get
			{
				if (Container != null && Container is Project)
					return ((Project)Container).SubProjects;

				return null;
			}
		}

		protected override bool OnCanCreateBuildItem()
		{
			this.ItemName = MSBuildItemName;
			this.ItemInclude = BuildProject.MakeRelativePath(this.ProjectFile, this.Project.FolderPath);

			return true;
		}

		protected override void OnResolveBuildItem()
		{
			base.OnResolveBuildItem();
			this.LoadProperties();
		}
	}
}
