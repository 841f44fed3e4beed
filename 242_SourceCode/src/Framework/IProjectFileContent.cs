using System.IO;
using SourceCode.Framework.Deployment;

namespace SourceCode.Framework
{
	/// <summary>
	/// A persistable object that is the content of a project file.
	/// </summary>
	public interface IProjectFileContent
	{
		string Name { get; set; }
		string FileName { get; }
		string FolderPath { get; }
		string FullFileName { get; }
		bool ContainedByProjectFile { get; }
		IProjectFile ProjectFile { get; set; }
		IProjectFolder Folder { get; }
		IBuildProject Project { get; }

		void ExcludedChanged(bool excluded);
		void Delete();
		void Save();
		void Save(TextWriter writer);
		void SaveAs(string fileName);
		void SetOutputLogger(IEngineProxy logger);
		DeploymentResults Compile();
	}
}
