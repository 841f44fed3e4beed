using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// Holds the name, path and GUID of a project. The values are fixed at construction, since
	/// there are no setters.
	/// </summary>
	public class EnvironmentProject : IDisposable
	{
		#region Members

		private string _name;
		private string _fullFileNamed;
		private Guid _projectGuid;

		#endregion

		#region Constructors

		public EnvironmentProject(string name, string fullFileName, Guid projectGuid)
		{
			_name = name;
			_fullFileNamed = fullFileName;
			_projectGuid = projectGuid;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the project.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the full file name of the project.
		/// </summary>
		public string FullFileName
		{
			get { return _fullFileNamed; }
		}

		/// <summary>
		/// Gets the project guid.
		/// </summary>
		public Guid ProjectGuid
		{
			get{return _projectGuid;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clears only the name. FullFileName and ProjectGuid still return their values after
		/// Dispose, and no resources are released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_name = null;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases resources used by this object.
		/// </summary>
		public void Dispose()
		{
			// There is no finalizer in this class, so SuppressFinalize matters only for a derived
			// class that adds one.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
