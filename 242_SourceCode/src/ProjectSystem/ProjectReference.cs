using System;
using SourceCode.Framework;
using Resources = SourceCode.Framework.Resources;
using System.IO;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using System.Reflection;
using System.ComponentModel;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;

namespace SourceCode.ProjectSystem
{
#if (!_BUILD_VSI)
	/// <summary>
	/// Represents a reference to another project
	/// </summary>
#endif
	public class ProjectReference : Reference
	{
		private string _fullDllPath;
		private string _fullProjectPath;
		private string _name;
		private Guid _projectGuid = Guid.Empty;
		private SubProject _referencedProject;
		private AssemblyName _resolvedAssemblyName;

		internal const string MSBuildItemName = "ProjectReference";
		internal const string MSBuildMetadataGuid = "Project";
		internal const string MSBuildMetadataHintPath = "HintPath";
		internal const string MSBuildMetadataName = "Name";
		internal const string ResolveMSBuildTarget = "ResolveProjectReferences";

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
#endif
		public ProjectReference()
			: base()
		{
			this.ItemName = MSBuildItemName;
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of a <see cref="ProjectReference"/> 
		/// and associates it with the given <see cref="ProjectItem"/> object.
		/// </summary>
#endif
		public ProjectReference(ProjectItem buildItem)
			: base(buildItem)
		{
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of a <see cref="ProjectReference"/> 
		/// and associates it with the given <see cref="ProjectItem"/> object.
		/// </summary>
		/// <param name="projectFile">Name of the project file.</param>
#endif
		public ProjectReference(string projectFile)
			: this()
		{
			this.ItemInclude = projectFile;
		}

		internal override void LocationChanged()
		{
			// we don't care, we have our own logic for mapping the path.
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a copy of this object.
		/// </summary>
		/// <returns>The clone of this object.</returns>
#endif
		public override T Clone<T>()
		{
			ProjectReference clone = (ProjectReference)base.Clone<ProjectReference>();
			clone._fullProjectPath = this._fullProjectPath;
			if (!System.IO.Path.IsPathRooted(clone.ItemInclude))
				clone.ItemInclude = BuildProject.GetFullPathFromProject(this.GetParentFolder(), this.ItemInclude);
			else
				clone.ItemInclude = this.ItemInclude;

			clone._fullDllPath = this._fullDllPath;
			clone._projectGuid = this._projectGuid;
			clone._name = this._name;

			return clone as T;
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Releases the unmanaged resources used by an object and optionally releases the 
		/// managed resources.
		/// </summary>
		/// <param name="disposing">Indicates if the managed resources should be released.</param>
#endif
		protected override void Dispose(bool disposing)
		{
			_referencedProject = null;
            _resolvedAssemblyName = null;

			base.Dispose(disposing);
		}

		private void EnsureResolvedAssembly()
		{
			if (_resolvedAssemblyName == null && File.Exists(_fullDllPath))
				_resolvedAssemblyName = AssemblyName.GetAssemblyName(_fullDllPath);
		}

		/// <summary>
		/// Called when the attached build item is loaded.
		/// </summary>
		protected override void OnBuildItemLoaded()
		{
			// Partly resolve the reference to other reference objects
			this.ResolveFromMSBuild();
		}

		/// <summary>
		/// Called when a new build item is about to be created.
		/// </summary>
		/// <returns>
		/// True when a build item can be created; otherwise false.
		/// </returns>
		protected override bool OnCanCreateBuildItem()
		{
			if (System.IO.Path.IsPathRooted(ItemInclude))
			{
				//Make project path relative to project.
				string tmp = BuildProject.MakeRelativePath(ItemInclude, this.Project.FolderPath);
				//Make project path relative to project.
				ItemInclude = BuildProject.MakeRelativePath(ItemInclude, this.Project.FolderPath);
			}

			return true;
		}

		/// <summary>
		/// When implemented in a derived class, populates this object 
		/// with content from the specified loader.
		/// </summary>
		/// <param name="content">The loader that contains the serialized 
		/// information.</param>
		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ReferencedProjectFile"))
			{
				_fullProjectPath = content.GetPropertyAsString("ReferencedProjectFile");

				if (this.ItemInclude == null)
					this.ItemInclude = _fullProjectPath;
			}
		}

		/// <summary>
		/// Populates this object with values from the attached build item.
		/// </summary>
		protected override void OnPopulateFromBuildItem()
		{
			base.OnPopulateFromBuildItem();

			if (this.BuildItem.HasMetadata(MSBuildMetadataName))
				_name = this.BuildItem.GetMetadataValue(MSBuildMetadataName);

			if (this.BuildItem.HasMetadata(MSBuildMetadataGuid))
				_projectGuid = new Guid(this.BuildItem.GetMetadataValue(MSBuildMetadataGuid));
		}

		/// <summary>
		/// Called when the attached build item is about to be resolved.
		/// </summary>
		protected override void OnResolveBuildItem()
		{
			_referencedProject = null;
			_resolvedAssemblyName = null;

			if (this.Project != null)
				this.Project.BuildTarget(ResolveMSBuildTarget);

			this.ResolveFromMSBuild();
		}

		/// <summary>
		/// When implemented in a derived class, populates this serialization 
		/// information with the data needed 
		/// to serialize the target object.
		/// </summary>
		/// <param name="content">The storer that contains the serialized information.</param>
		protected internal override void OnSave(ISerializationInfo content)
		{
		    if (System.IO.Path.IsPathRooted(base.ItemInclude) && !String.IsNullOrEmpty(GetParentFolder()))
		        base.ItemInclude = BuildProject.MakeRelativePath(base.ItemInclude, GetParentFolder());
			
			base.OnSave(content);
		}

		/// <summary>
		/// Updates the attached build item with the current state of the
		/// object.
		/// </summary>
		protected override void OnUpdateBuildItem()
		{
			base.OnUpdateBuildItem();

            this.BuildItem.SetMetadataValue(MSBuildMetadataName, this.Name);
            this.BuildItem.SetMetadataValue(MSBuildMetadataGuid, _projectGuid.ToString("B"));

            // lets not use HintPath anymore since shared projects will cause problems.
            if (this.BuildItem.HasMetadata(MSBuildMetadataHintPath))
                this.BuildItem.RemoveMetadata(MSBuildMetadataHintPath);
		}

		/// <summary>
		/// Gets the fully qualified name of the assembly.
		/// </summary>
		public override string FullName
		{
			get
			{
				if (_resolvedAssemblyName != null)
					return _resolvedAssemblyName.FullName;

				return base.FullName;
			}
		}

		private void ResolveFromContainer()
		{
			// try resolving through its container.
			if (_referencedProject == null || _referencedProject.Container == null)
			{
				ISubProjectContainer subProjectContainer = this.FindContainerOfType<ISubProjectContainer>();
				
				if (subProjectContainer != null)
				{
					foreach (ISubProject item in subProjectContainer.SubProjects)
					{
						if (String.Compare(item.Name, this.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
						{
							_referencedProject = (SubProject)item;
							break;
						}
					}
				}
			}
		}

		private void ResolveFromDisk()
		{
			// try resolving from our path
			if (_referencedProject == null)
			{
				string fullProjectPath = this.ItemInclude;

				// something weird happens when calling project.BuildEngine.GetLoadedProjects.
				// This causes the msbuildproject to be reloaded which causes the build item to be
				// lost, hence, resolve the full project path here
				// We need to make an exception for parent objects of the reference, it can also be a SubProject
				if (this.Parent is IProjectFileContent)
					fullProjectPath = BuildProject.GetFullPathFromProject(((IProjectFileContent)this.Parent).FolderPath, this.ItemInclude);
				else
					if (this.Project != null)
						fullProjectPath = BuildProject.GetFullPathFromProject(this.Project.FolderPath, this.ItemInclude);

				if (File.Exists(fullProjectPath) && 
					String.Compare(System.IO.Path.GetExtension(fullProjectPath), ".sln", true) != 0)
				{
					_referencedProject = new SubProject();
					_referencedProject.Load(fullProjectPath, false);
				}
			}
		}

		private void ResolveFromMSBuild()
		{
			this.ResolveFromContainer();
			this.ResolveFromDisk();

			if (_referencedProject != null)
			{
				// resolve from MSBuild project output path and update _fullDllPath
				_fullDllPath = BuildProject.GetFullPathFromProject(_referencedProject.FolderPath, _referencedProject.OutputPath);
				
				if (File.Exists(_fullDllPath))
					_resolvedAssemblyName = AssemblyName.GetAssemblyName(_fullDllPath);

				_projectGuid = _referencedProject.ProjectGuid;
			}
			else
				_projectGuid = Guid.Empty;
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether it is in the Global 
		/// Assembly Cache.
		/// </summary>
#endif
		public override bool GlobalAssemblyCache
		{
			get
			{
				this.EnsureResolvedAssembly();

				return _resolvedAssemblyName != null && Fusion.IsAssemblyInstalled(_resolvedAssemblyName,this.IncludeCLR40GlobalAssemblyCache());
			}
		}

		internal protected override string ItemInclude
		{
			get
			{
				return base.ItemInclude;
			}
			set
			{
				base.ItemInclude = value;

                if (System.IO.Path.IsPathRooted(base.ItemInclude) && !String.IsNullOrEmpty(GetParentFolder()))
		            base.ItemInclude = BuildProject.MakeRelativePath(base.ItemInclude, GetParentFolder());
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets the type of the compile build item.
		/// </summary>
#endif
		internal protected override string ItemName
		{
			get
			{
				return base.ItemName;
			}
			set
			{
				if (String.Compare(value, ProjectReference.MSBuildItemName, 
					StringComparison.CurrentCultureIgnoreCase) != 0)
						throw new InvalidOperationException(Resources.ErrorInvalidBuildItemName);

				base.ItemName = value;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets the name of the DLL.
		/// </summary>
#endif
		public override string Name
		{
			get
			{
				if (_name == null)
					_name = System.IO.Path.GetFileNameWithoutExtension(this.ItemInclude);

				return _name;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets physical path of the referenced project's dll.
		/// </summary>
#endif
		public override string Path
		{
			get
			{
				return _fullDllPath;
			}
			protected internal set
			{
				_fullDllPath = value;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a referenced <see cref="SubProject"/> object.
		/// </summary>
#endif
		public SubProject ReferencedProject
		{
			get
			{
				if (_referencedProject == null && this.BuildItem != null)
					this.ResolveBuildItem();

				return _referencedProject;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether the project referenced was found.
		/// </summary>
#endif
		public override bool Resolved
		{
			get
			{
				return _referencedProject != null;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether the strong name of the 
		/// object's assembly is present.
		/// </summary>
#endif
		public override bool StrongName
		{
			get
			{
				this.EnsureResolvedAssembly();

				byte[] keyToken = null;

				if (_resolvedAssemblyName != null)
				{
					keyToken = _resolvedAssemblyName.GetPublicKeyToken();
				}

				try
				{
					return (keyToken != null && keyToken.Length > 0);
				}
				finally
				{
					keyToken = null;
				}
			}
		}
	}
}
