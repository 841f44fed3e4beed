using System;
using System.Collections.Generic;
using Microsoft.Build.Evaluation;
using SourceCode.Framework;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Base for the project items that hold files and folders: projects and project folders.
	/// </summary>
	public abstract class ProjectItemContainer : ProjectBuildItem, IProjectFoldersContainer, IProjectFilesContainer
	{
		private ProjectFileCollection _files;
		private ProjectFolderCollection _folders;

		protected ProjectItemContainer()
			: base()
		{ }

		protected ProjectItemContainer(ProjectItem buildItem)
			: base(buildItem)
		{ }

		/// <summary>
		/// Gets the full path of the folder on disk.
		/// </summary>
		public abstract string FolderPath { get; }

		public ProjectFileCollection Files
		{
			get
			{
				if (_files == null)
					_files = new ProjectFileCollection(this);
				return _files;
			}
		}

		public ProjectFolderCollection Folders
		{
			get
			{
				if (_folders == null)
					_folders = new ProjectFolderCollection(this);
				return _folders;
			}
		}

		IProjectFileCollection IProjectFilesContainer.Files
		{
			get { return this.Files; }
		}

		IProjectFolderCollection IProjectFoldersContainer.Folders
		{
			get { return this.Folders; }
		}

		/// <summary>
		/// Creates a file that is not yet attached; add it to <see cref="Files"/>.
		/// </summary>
		public IProjectFile CreateNewFile()
		{
			return new ProjectFile();
		}

		/// <summary>
		/// Creates a folder that is not yet attached; add it to <see cref="Folders"/>.
		/// </summary>
		public IProjectFolder CreateNewFolder()
		{
			return new ProjectFolder();
		}

		public abstract void Save();

		/// <summary>
		/// Saves every folder below this one and every file in it, then this item itself.
		/// </summary>
		public virtual void SaveAll()
		{
			foreach (ProjectFolder folder in this.Folders)
				folder.SaveAll();

			foreach (ProjectFile file in this.Files)
				file.Save();

			this.Save();
		}

		/// <summary>
		/// Called when the project is unloaded; projects release their MSBuild state here.
		/// </summary>
		public virtual void Unload()
		{
		}

		/// <summary>
		/// Returns the files of this item and, when recursive, of every folder below it.
		/// </summary>
		public IList<IProjectFile> GetAllFiles(bool recursive)
		{
			List<IProjectFile> files = new List<IProjectFile>();
			foreach (ProjectFile file in this.Files)
				files.Add(file);

			if (recursive)
			{
				foreach (ProjectFolder folder in this.Folders)
					files.AddRange(folder.GetAllFiles(true));
			}
			return files;
		}

		/// <summary>
		/// Returns the files with the given extension (without its dot, any case), such as "KPRX".
		/// </summary>
		public IList<IProjectFile> GetAllFiles(string extension, bool recursive)
		{
			return new List<IProjectFile>(GetAllFiles(recursive)).FindAll(file => string.Equals(System.IO.Path.GetExtension(file.FileName).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Returns the folders of this item and, when recursive, every folder below them.
		/// </summary>
		public IProjectFolder[] GetAllFolders(bool recursive)
		{
			List<IProjectFolder> folders = new List<IProjectFolder>();
			foreach (ProjectFolder folder in this.Folders)
			{
				folders.Add(folder);
				if (recursive)
					folders.AddRange(folder.GetAllFolders(true));
			}
			return folders.ToArray();
		}

		public T[] FindFilesOfType<T>(bool recursive)
		{
			return this.FindFilesOfType<T>(recursive, false);
		}

		/// <summary>
		/// Returns the contents of type T of the files of this item (and of the folders below it,
		/// when recursive). Files that are not open are opened, unless only open files are asked for.
		/// </summary>
		public T[] FindFilesOfType<T>(bool recursive, bool openFilesOnly)
		{
			List<T> contents = new List<T>();
			foreach (IProjectFile file in this.GetAllFiles(recursive))
			{
				if (!typeof(T).IsAssignableFrom(file.ContentType))
					continue;

				if (!file.IsOpen)
				{
					if (openFilesOnly)
						continue;
					file.Open(false);
				}

				if (file.Content is T)
					contents.Add((T)file.Content);
			}
			return contents.ToArray();
		}

		protected override void Dispose(bool disposing)
		{
			_files = null;
			_folders = null;

			base.Dispose(disposing);
		}
	}
}
