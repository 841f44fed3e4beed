using System;
using System.IO;
using System.Reflection;
using Microsoft.Build.Evaluation;
using SourceCode.Framework;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// A reference to an assembly, kept as an MSBuild "Reference" item: the include is the
	/// assembly name and the HintPath metadata holds the file, relative to the project, when the
	/// assembly does not come from the global assembly cache.
	/// </summary>
	public class AssemblyReference : Reference
	{
		internal const string MSBuildItemName = "Reference";
		internal const string MSBuildMetadataHintPath = "HintPath";
		internal const string MSBuildMetadataRequiredTargetFramework = "RequiredTargetFramework";

		private string _path;
		private string _hintPath;
		private string _requiredFramework;
		private AssemblyName _resolvedAssemblyName;

		public AssemblyReference()
			: base()
		{
			this.ItemName = MSBuildItemName;
		}

		public AssemblyReference(ProjectItem buildItem)
			: base(buildItem)
		{ }

		/// <summary>
		/// Creates a reference to an assembly file, or to an assembly by name when
		/// <paramref name="assembly"/> is not a file.
		/// </summary>
		public AssemblyReference(string assembly)
			: this()
		{
			if (File.Exists(assembly))
			{
				_path = System.IO.Path.GetFullPath(assembly);
				_resolvedAssemblyName = AssemblyName.GetAssemblyName(_path);
				this.ItemInclude = _resolvedAssemblyName.FullName;
			}
			else
				this.ItemInclude = assembly;
		}

		protected override void OnPopulateFromBuildItem()
		{
			base.OnPopulateFromBuildItem();

			if (this.BuildItem.HasMetadata(MSBuildMetadataHintPath))
				_hintPath = this.BuildItem.GetMetadataValue(MSBuildMetadataHintPath);

			if (this.BuildItem.HasMetadata(MSBuildMetadataRequiredTargetFramework))
				_requiredFramework = this.BuildItem.GetMetadataValue(MSBuildMetadataRequiredTargetFramework);
		}

		protected override void OnBuildItemLoaded()
		{
			base.OnBuildItemLoaded();
			this.ResolveBuildItem();
		}

		/// <summary>
		/// Looks for the file: first at the hint path, then in the global assembly cache, then in
		/// the framework folder.
		/// </summary>
		protected override void OnResolveBuildItem()
		{
			string path = null;

			if (!String.IsNullOrEmpty(_hintPath))
			{
				path = BuildProject.GetFullPathFromProject(this.GetParentFolder(), _hintPath);
				if (!File.Exists(path))
					path = null;
			}

			if (path == null && !String.IsNullOrEmpty(_path) && File.Exists(_path))
				path = _path;

			if (path == null)
			{
				AssemblyName assemblyName = this.GetAssemblyName();
				if (assemblyName != null)
				{
					path = Fusion.GetAssemblyPathFromAssemblyName(assemblyName);
					if (path == null)
					{
						string frameworkFile = System.IO.Path.Combine(Fusion.GetCurrentFrameworkPath(), assemblyName.Name + ".dll");
						if (File.Exists(frameworkFile))
							path = frameworkFile;
					}
				}
			}

			_path = path;
			_resolvedAssemblyName = path != null ? AssemblyName.GetAssemblyName(path) : null;
		}

		protected override void OnUpdateBuildItem()
		{
			base.OnUpdateBuildItem();

			if (!String.IsNullOrEmpty(_path) && !this.GlobalAssemblyCache && this.Project != null)
				this.BuildItem.SetMetadataValue(MSBuildMetadataHintPath, BuildProject.MakeRelativePath(_path, this.Project.FolderPath));
			else if (this.BuildItem.HasMetadata(MSBuildMetadataHintPath))
				this.BuildItem.RemoveMetadata(MSBuildMetadataHintPath);

			if (!String.IsNullOrEmpty(_requiredFramework))
				this.BuildItem.SetMetadataValue(MSBuildMetadataRequiredTargetFramework, _requiredFramework);
		}

		private AssemblyName GetAssemblyName()
		{
			if (String.IsNullOrEmpty(this.ItemInclude))
				return null;

			try
			{
				return new AssemblyName(this.ItemInclude);
			}
			catch (FileLoadException)
			{
				return null;
			}
		}

		private void EnsureResolved()
		{
			if (_resolvedAssemblyName == null)
				this.ResolveBuildItem();
		}

		public override bool Resolved
		{
			get
			{
				this.EnsureResolved();
				return _resolvedAssemblyName != null;
			}
		}

		public override bool GlobalAssemblyCache
		{
			get
			{
				AssemblyName assemblyName = _resolvedAssemblyName ?? this.GetAssemblyName();
				return assemblyName != null && Fusion.IsAssemblyInstalled(assemblyName, this.IncludeCLR40GlobalAssemblyCache());
			}
		}

		public override bool StrongName
		{
			get
			{
				this.EnsureResolved();
				byte[] keyToken = _resolvedAssemblyName != null ? _resolvedAssemblyName.GetPublicKeyToken() : null;
				return keyToken != null && keyToken.Length > 0;
			}
		}

		/// <summary>
		/// Gets the simple name of the assembly, such as "System.Web".
		/// </summary>
		public override string Name
		{
			get
			{
				AssemblyName assemblyName = this.GetAssemblyName();
				return assemblyName != null ? assemblyName.Name : this.ItemInclude;
			}
		}

		public override string FullName
		{
			get
			{
				if (_resolvedAssemblyName != null)
					return _resolvedAssemblyName.FullName;

				return this.ItemInclude;
			}
		}

		/// <summary>
		/// Gets or sets the lowest framework version the assembly needs, such as "3.5".
		/// </summary>
		public string RequiredFramework
		{
			get { return _requiredFramework; }
			set { this.OnNotifyPropertyChanged("RequiredFramework", ref _requiredFramework, value); }
		}

		public override string Path
		{
			get { return _path; }
			protected internal set { _path = value; }
		}

		protected internal override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!String.IsNullOrEmpty(_path))
				content.SetProperty("Path", _path);
		}

		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Path"))
				_path = content.GetPropertyAsString("Path");
		}

		public override T Clone<T>()
		{
			AssemblyReference clone = base.Clone<AssemblyReference>();
			clone._path = _path;
			clone._hintPath = _hintPath;
			clone._requiredFramework = _requiredFramework;
			clone._resolvedAssemblyName = _resolvedAssemblyName;

			return clone as T;
		}
	}
}
