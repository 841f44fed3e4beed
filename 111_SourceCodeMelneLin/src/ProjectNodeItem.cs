using System;

namespace SourceCode.MelneLin
{
	/// <summary>
	/// The class will hold information about a workflow that will be loaded in the solution explorer. It also holds 
	/// information about the P2W file if one exists for the corresponding workflow. The GUID has not been ommitted for 
	/// the moment for legacy support just to make sure nothing breaks
	/// </summary>
	public class ProjectNodeItem : IDisposable
	{
		#region Private Fields
		/// <summary>
		/// Nothing shown here assigns this field, so Guid stays Guid.Empty unless a caller sets the
		/// property.
		/// </summary>
		private Guid _guid = Guid.Empty;
		private SourceCode.ProjectSystem.ProjectFile _projectFile = null;
		private SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader _projectItem = null;
		private bool _disposed = false;
		#endregion
 
		#region Constructor
		/// <summary>
		/// The construction takes the <see cref="SourceCode.ProjectSystem.ProjectFile"/> for the corresponding K2 workflow
		/// structure file name <c>*.k2</c> and an instance of the <see cref="SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader"/>
		/// which is the loader of the corresponding .p2w file Presentation Base File 
		/// </summary>
		/// <param name="PrjFile">Instance of the <see cref="SourceCode.ProjectSystem.ProjectFile"/></param>
		/// <param name="PrjItem">An instance of the <see cref="SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader"/></param>
		public ProjectNodeItem(SourceCode.ProjectSystem.ProjectFile PrjFile, SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader PrjItem)
		{
				// Both arguments are stored as given with no null check; a null file or loader is
				// kept and only surfaces when a caller reads the property.
				this.ProjectFile = PrjFile;
				this.ProjectItem = PrjItem;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The GUID for the <see cref="SourceCode.ProjectSystem.ProjectFile"/> represented by this 
		/// instance of the class. This still has not been ommited for legacy support reasons
		/// </summary>
		public Guid Guid 
		{ 
			get { return _guid; }
			set { _guid = value; }
		}

		/// <summary>
		/// The <see cref="SourceCode.ProjectSystem.ProjectFile"/> that is represented by this instance of the class
		/// </summary>
		public SourceCode.ProjectSystem.ProjectFile ProjectFile 
		{ 
			get { return _projectFile; }
			set { _projectFile = value; }
		}

		/// <summary>
		/// The instance of the <see cref="SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader"/> represented 
		/// by this instance of the class
		/// </summary>
		public SourceCode.MelneLin.Environment.Project.ProjectItemDesignerLoader ProjectItem 
		{ 
			get { return _projectItem; }
			set { _projectItem = value; }
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			// Dispose(true) runs before SuppressFinalize so the finalizer is skipped only after
			// the managed cleanup path has been taken.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The _disposed flag is never set to true here, so every call enters this block;
			// anything added inside must tolerate running more than once.
			if (!this._disposed)
			{
			}
		}
		#endregion
	}
}
