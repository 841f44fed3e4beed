using System;
using System.IO;

namespace SourceCode.Framework
{
	/// <summary>
	/// A file of a project; its content is text or a persistable object.
	/// </summary>
	public interface IProjectFile : IDisposable
	{
		string Name { get; }
		string FileName { get; set; }
		string FullFileName { get; }
		string FolderPath { get; }
		bool Excluded { get; set; }
		bool IsOpen { get; }
		bool HasLockingOwner { get; set; }
		object Content { get; set; }
		Type ContentType { get; }
		IProjectFile DependsOn { get; set; }
		IProjectFolder ParentFolder { get; }
		IBuildProject Project { get; }

		void Open(bool showDesigner);
		void Open(TextReader reader);
		void Close();
		void Save();
		void Save(TextWriter writer);
		void Remove();
		void Delete();
	}
}
