/*
 * Serializable holder for one resource file: its bytes, file name, path, last write time, an
 * assembly string and a debug-symbols flag. All are public get/set properties with no checks.
 * Export keeps a list of these and reports how many there are through its Count.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class Resource
	{

		#region private
		private byte[] _fileBytes;
		private string _fileName;
		private DateTime _modifiedDate;
		private string _path;
		private string _assembly;
		private bool _debugSymbols;
		#endregion

		#region properties
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public DateTime ModifiedDate
		{
			get { return _modifiedDate; }
			set { _modifiedDate = value; }
		}
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		public byte[] FileBytes
		{
			get { return _fileBytes; }
			set { _fileBytes = value; }
		}

        public bool DebugSymbols
        {
            get { return _debugSymbols; }
            set { _debugSymbols = value; }
        }
      
        public string Assembly
        {
            get { return _assembly; }
            set { _assembly = value; }
        }

	
		#endregion

		#region internal
        /// <summary>
        /// The constructor sets nothing, so FileBytes and the strings start null, ModifiedDate
        /// starts at DateTime.MinValue and DebugSymbols starts false.
        /// </summary>
        public Resource()
        {}
        #endregion
	}
}
