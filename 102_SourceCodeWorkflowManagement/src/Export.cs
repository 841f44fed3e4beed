/*
 * Gathers what an export carries: a name, a description and XML text, plus lists of references,
 * resources and paths. AddReference reads a file from disk into a Reference holding its bytes,
 * path and last write time, then appends it. The internal Add appends a Reference that has already
 * been built.
 */
using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using System.IO;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class Export
	{

		#region private
		internal List<Reference> _references = new List<Reference>();
        internal  List<Resource> _resources = new List<Resource>();
		private string _xml;
		private string _name;
		private string _description;
		public List<string> _path = new List<string>();
		#endregion

		#region properties
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		public string Xml
		{
			get { return _xml; }
			set { _xml = value; }
		}

		/// <summary>
		/// Counts the resources, not the references that the indexer below returns.
		/// </summary>
		public int Count
		{
			get { return _resources.Count; }
		}

		public string FullName { get; set; }
		public Guid ProcessGuid { get; set; }

		/// <summary>
		/// Positional access to references only; an index outside 0 to Count-1 of the reference
		/// list throws ArgumentOutOfRangeException.
		/// </summary>
		internal Reference this[int index]
		{
			get { return _references[index]; }
		}
		#endregion

		public Export()
		{ }


		public void AddReference(string ReferencePath)
		{
			Reference reference = new Reference();
			FileInfo fileinfo = new FileInfo(ReferencePath);
			// OpenRead throws if the file is missing or unreadable, and in that case no Reference
			// is added.
			using (FileStream fStream = fileinfo.OpenRead())
			{
				// The buffer is sized from the stream length so the file's contents are read into
				// one array.
				Byte[] bytes = new Byte[(int)fStream.Length];
				fStream.Read(bytes, 0, (int)fStream.Length);
				if (bytes != null)
				{
					reference.FileBytes = bytes;
					reference.FileName = fileinfo.Name;
					reference.FileName = ReferencePath;
					reference.Path = ReferencePath;
					// Keeps the file's last write time so the export records when the referenced
					// file was last changed.
					reference.ModifiedDate = fileinfo.LastWriteTime;
					_references.Add(reference);
				}
				fStream.Close();
			}
			fileinfo = null;
		}

		internal void Add(Reference reference)
		{
			if (_references == null)
				_references = new List<Reference>();
			_references.Add(reference);
		}
	}

}
