/*
 * Holds one referenced file, with its bytes, name, path and last write time, and writes it to or
 * reads it from an ArchiveX. Only code in this assembly can create one or set its fields; FileName
 * is the only member readable from outside.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class Reference
	{
		private byte[] _fileBytes;
		private string _fileName;
		private DateTime _modifiedDate;
		private string _path;


		internal string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		internal DateTime ModifiedDate
		{
			get { return _modifiedDate; }
			set { _modifiedDate = value; }
		}
		public string FileName
		{
			get { return _fileName; }
			internal set { _fileName = value; }
		}

		internal byte[] FileBytes
		{
			get { return _fileBytes; }
			set { _fileBytes = value; }
		}

		internal Reference()
		{
		}

		/// <summary>
		/// Reads path, modified date, file name and then bytes. Save must write them in this same
		/// order, or the values land in the wrong fields.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			this._path = ax.GetString();
			this._modifiedDate = ax.GetDateTime();
			this._fileName = ax.GetString();
			this.FileBytes = ax.GetByteArray();
		}

		internal void Save(ArchiveX ax)
		{
			ax.AddString(_path);
			ax.AddDateTime(_modifiedDate);
			ax.AddString(_fileName);
			ax.AddByteArray(_fileBytes);
			ax.Update();
		}
	}
}
