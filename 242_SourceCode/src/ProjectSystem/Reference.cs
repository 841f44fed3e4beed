using System;
using SourceCode.Framework;
using Resources = SourceCode.Framework.Resources;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SourceCode.Framework.Collections;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using System.Runtime.Remoting;
using SourceCode.Framework.Deployment;

namespace SourceCode.ProjectSystem
{
#if (!_BUILD_VSI)
	/// <summary>
	/// Represents the physical file information. 
	/// A build item with item name of "Reference" is instantiated as a
	/// <see cref="Reference"/> object.
	/// </summary>
#endif
	public abstract class Reference : ProjectBuildItem, IReference, IDisposable
	{
		private Boolean _copyLocal;
		private Boolean _hasCopyLocalChanged;
		private String _originalPath;

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether the reference's path was found.
		/// </summary>
#endif
		abstract public Boolean Resolved { get; }

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether this reference exists in 
		/// the global assembly cache.
		/// </summary>
#endif
		abstract public Boolean GlobalAssemblyCache { get; }

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets a value indicating whether the reference is strongly named or not.
		/// </summary>
#endif
		abstract public Boolean StrongName { get; }

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets the name of the assembly reference.
		/// </summary>
#endif
		abstract public String Name { get; }

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of a <see cref="ProjectReference"/> 
		/// and associates it with the given <see cref="ProjectItem"/> object.
		/// </summary>
#endif
		public Reference(ProjectItem buildItem)
			: base(buildItem)
		{ }

#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of a <see cref="ProjectReference"/>. 
		/// </summary>
#endif
		protected internal Reference()
			: base()
		{ }

		/// <summary>
		/// Called after the object is populated from the build item.
		/// </summary>
		protected override void OnPopulateFromBuildItem()
		{
			base.OnPopulateFromBuildItem();

			if (this.BuildItem.HasMetadata("Private"))
			{
				string copyLocal = this.BuildItem.GetMetadataValue("Private");

				if (!String.IsNullOrEmpty(copyLocal))
					this.CopyLocal = Boolean.Parse(copyLocal);
			}
			else
				this._hasCopyLocalChanged = false;
		}

		protected internal static bool IsValidRelativeAssemblyPath(string path)
		{
			return IsValidRelativeAssemblyPath(path, true);
		}

		private static bool IsValidRelativeAssemblyPath(string path, bool relativeOnly)
		{
			string extension = System.IO.Path.GetExtension(path);
			if (String.Compare(extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(extension, ".ocx", StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(extension, ".tlb", StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(extension, ".exe", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (relativeOnly)
				{
					if (path.IndexOf(".\\", (StringComparison.OrdinalIgnoreCase)) > -1 || path.IndexOf("..\\", (StringComparison.OrdinalIgnoreCase)) > -1)
					{
						return Regex.Match(path, @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$").Success;
					}
				}
				else if (path.IndexOf(":\\", StringComparison.OrdinalIgnoreCase) > -1 || path.IndexOf(".\\", StringComparison.OrdinalIgnoreCase) > -1 || path.IndexOf("..\\", StringComparison.OrdinalIgnoreCase) > -1)
				{
					return Regex.Match(path, @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$").Success;
				}
				
			}
			return false;
		}

		protected internal static bool IsValidAssemblyPath(string path)
		{
			return IsValidRelativeAssemblyPath(path, false);
		}

		protected String GetParentFolder()
		{
				if (this.Parent != this.Project && this.Parent is ISubProjectContainer)
					return ((ISubProjectContainer)this.Parent).Folder;
				else if (this.Parent == this.Project && this.Parent != null) 
					return this.Project.FolderPath;
				else
					return String.Empty;
		}

		protected override void OnUpdateBuildItem()
		{
			base.OnUpdateBuildItem();

			if (this.CopyLocal)
				this.BuildItem.SetMetadataValue("Private", "true");
			else
			{
				if (this.BuildItem.HasMetadata("Private"))
					this.BuildItem.RemoveMetadata("Private");
			}
		}


#if (!_BUILD_VSI)
		/// <summary>
		/// Gets or sets a value indicating whether to copy the assembly to
		/// the local bin folder. This value will always be true even if 
		/// it has been set to false if the assembly is not in the global
		/// assembly cache.
		/// </summary>
#endif
		public Boolean CopyLocal
		{
			get
			{
				if (this.GlobalAssemblyCache && !_hasCopyLocalChanged)
					_copyLocal = false;
				else if (!_hasCopyLocalChanged)
					_copyLocal = true;

				return _copyLocal;
			}
			set
			{
				_hasCopyLocalChanged = true;
				this.OnNotifyPropertyChanged<bool>("CopyLocal", ref _copyLocal, value);
			}
		}

		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();

			// validate that the reference exists, MSBuild will not handle this!
			if (!Resolved)
				ResolveBuildItem();

			if (!Resolved)
				errors.Add(new ValidationError(String.Format(
					Resources.ErrorAssemblyReferenceCouldNotBeResolved, Name), this));

			CopyReferenceToBinFolder(errors);

			return errors;
		}

		private void CopyReferenceToBinFolder(ValidationErrorCollection errors)
		{
			if (this.Project != null && !String.IsNullOrEmpty(this.Path) && !(Parent is SubProject))
			{
				bool ok = true;
				string localBinFolder = System.IO.Path.Combine(this.Project.FolderPath, "bin");

				if (CopyLocal)
				{
					// Circumvent full paths by comparing relative paths to each other
					if (BuildProject.MakeRelativePath(System.IO.Path.GetDirectoryName(this.Path), this.Project.FolderPath) !=
						BuildProject.MakeRelativePath(localBinFolder, this.Project.FolderPath))
					{
						if (!Directory.Exists(localBinFolder))
							Directory.CreateDirectory(localBinFolder);

						string tmpPath = System.IO.Path.Combine(localBinFolder, System.IO.Path.GetFileName(this.Path));

						FileInfo localFileInfo = new FileInfo(tmpPath);
						FileInfo originalFileInfo = new FileInfo(this.Path);

						if (originalFileInfo.Exists)
						{
							if (localFileInfo.Exists)
							{
								if (originalFileInfo.LastWriteTime > localFileInfo.LastWriteTime)
								{
									IDocumentService documentService = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
									if (documentService != null)
									{
										documentService.CheckOutDocument(tmpPath);
										localFileInfo.Refresh();
									}
								}
							}

							if (localFileInfo.Exists && ((int)localFileInfo.Attributes & (int)FileAttributes.ReadOnly) == (int)FileAttributes.ReadOnly)
							{
								if (errors != null)
								{
									errors.Add(new ValidationError(
										String.Format(Resources.ValidationWarningReferenceReadOnly, localFileInfo.FullName), true, this));
								}
								ok = false;
							}
							else
							{
								try
								{
									originalFileInfo.CopyTo(tmpPath, true);
								}
								catch (IOException ex)
								{
									ok = false;
									if (errors != null)
									{
										errors.Add(new ValidationError(String.Format(Resources.ValidationWarningReferenceCopyLocation, ex.Message), localFileInfo.Exists, this));
									}
								}
							}
						}
						else
						{
							ok = false;
							if (errors != null)
							{
								errors.Add(new ValidationError(String.Format(Resources.ValidationWarningReferenceLocationCannotBeFound, this.Path), localFileInfo.Exists, this));
							}
						}

						if (ok)
						{
							this.OriginalPath = this.Path;
							this.Path = tmpPath;
						}
					}
				}
				else if (!String.IsNullOrEmpty(this.OriginalPath))
				{
					this.Path = this.OriginalPath;
				}
			}
		}

		protected internal override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (this._hasCopyLocalChanged)
				content.SetProperty("CopyLocal", this.CopyLocal);

			if (!String.IsNullOrEmpty(this._originalPath))
				content.SetProperty("OriginalPath", this.OriginalPath);

			CopyReferenceToBinFolder(null);
		}

		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("CopyLocal"))
				this.CopyLocal = content.GetPropertyAsBoolean("CopyLocal");

			if (content.HasProperty("OriginalPath"))
				this.OriginalPath = content.GetPropertyAsString("OriginalPath");
		}

		/// <summary>
		/// Creates a copy of this object.
		/// </summary>
		/// <returns>The clone of this object.</returns>
		public override T Clone<T>()
		{
			try
			{
				this.IsPublicCreatable = true;

				Reference clone = base.Clone<Reference>();
				clone.CopyLocal = this.CopyLocal;
				clone._hasCopyLocalChanged = this._hasCopyLocalChanged;
				clone._originalPath = this._originalPath;

				return clone as T;
			}
			finally
			{
				this.IsPublicCreatable = false;
			}
		}

#if (!_BUILD_VSI)
		/// <summary>
		/// Gets physical path of the referenced object.
		/// </summary>
#endif
		virtual public String Path
		{
			get
			{
				return String.Empty;
			}
			protected internal set
			{
				throw new NotSupportedException();
			}
		}

		public String OriginalPath
		{
			get { return _originalPath; }
			internal set { _originalPath = value; }
		}

		virtual public String FullName
		{
			get
			{
				return String.Empty;
			}
		}

		IBuildProject IReference.Project
		{
			get
			{
				return Project;
			}
		}

		String IReference.Path
		{
			get
			{
				return Path;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected internal sealed override IEnumerable ContainedList
		{
			get
			{
				if (Parent != null && Parent is IReferenceContainer)
					return ((IReferenceContainer)Parent).References;

				return null;
			}
		}

        /// <summary>
        /// Method that returns whether CLR 4.0 should be included in the test of the GlobalAssemblyCache in the GlobalAssemblyCache getter method.
        /// </summary>
        /// <returns>True if the TargetFrameworkVersion is 4.0 or later.  False if it is not.</returns>
        public bool IncludeCLR40GlobalAssemblyCache()
        {
            bool includeCLR40GlobalAssemblyCache = true;

            // Get to the project to see if the targetFrameworkVersion is 4.0 or greater.
            PersistableObject p = this.Parent;
            while (p != null && !(p is IProject))
                p = p.Container;

            if (p is IProject) 
            {
                string targetFrameworkVersion = (p as IProject).GetTargetFrameworkVersion();
                if (!String.IsNullOrEmpty(targetFrameworkVersion))              
                {
                    includeCLR40GlobalAssemblyCache = Version.Parse(targetFrameworkVersion.Replace("v", String.Empty)) >= new Version(4, 0);
                }
            }
            return includeCLR40GlobalAssemblyCache;
        }
	}

#if (!_BUILD_VSI)
	/// <summary>
	/// Represents a specialized collection of <see cref="Reference"/> objects.
	/// </summary>
#endif
	public sealed class ReferenceCollection :
		PersistableObjectCollectionBase<PersistableContainerObject, Reference>, IReferenceCollection
	{
#if (!_BUILD_VSI)
		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		/// <param name="parent">The parent object of this collection.</param>
#endif
		public ReferenceCollection(PersistableContainerObject parent)
			: base(parent)
		{ }

		public override void Insert(int index, Reference item)
		{
			if (item.Name != null && GetItemIndexByName(item.Name) > -1 && !Parent.IsLoading)
			{
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
			}

			base.Insert(index, item);
		}

		public override int Add(Reference item)
		{
			if (item.Name != null && GetItemIndexByName(item.Name) > -1 && !Parent.IsLoading)
			{
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
			}

			return base.Add(item);
		}

		public override bool Contains(Reference item)
		{
			return base.Contains(item.Name);
		}

		protected override int GetItemIndexByName(string name)
		{
			for (int r = 0; r < this.InnerList.Count; r++)
			{
				if (String.Compare(((Reference)this.InnerList[r]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return r;
			}

			return -1;
		}

		#region IReferenceCollection Members

		int IReferenceCollection.Add(IReference item)
		{
			return Add((Reference)item);
		}

		void IReferenceCollection.Remove(IReference item)
		{
			Remove((Reference)item);
		}

		IReference IReferenceCollection.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		IReference IReferenceCollection.this[string name]
		{
			get
			{
				return this[name];
			}
		}

		bool IReferenceCollection.Contains(IReference item)
		{
			return Contains((Reference)item);
		}

		#endregion

	}
}
