/*
 * Declares a project that is loaded from a path or from XML text, saved to its file, to a writer
 * or under a new name, compiled into DeploymentResults and disposed. It also holds folders, files,
 * references and deployment properties.
 */
using System;
using System.IO;
using SourceCode.Framework.Deployment;

namespace SourceCode.Framework
{
	/// <summary>
	/// A project backed by an MSBuild project file.
	/// </summary>
	public interface IBuildProject : IProjectFoldersContainer, IProjectFilesContainer, IDeployable, IDeploymentProperties, IDisposable
	{
		string Name { get; set; }
		string FileName { get; }
		string FullFileName { get; }
		Guid Guid { get; }
		Guid ProjectGuid { get; }
		string OutputPath { get; }
		IReferenceCollection References { get; }

		IProjectFolder GetFolderFromPath(string path);
		void Load(string path);
		void LoadFromXml(string fileName, string projectXml);
		void Save();
		void Save(TextWriter writer);
		void SaveAs(string fileName);
		void SaveAll();
		void Remove();
		void Delete();
		DeploymentResults Compile();
	}
}
