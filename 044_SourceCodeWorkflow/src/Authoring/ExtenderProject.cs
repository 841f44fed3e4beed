/*
 * A sub-project that belongs to a Process. Its save methods simply call the base, delete also
 * removes its folder, and it reports the process's extender projects as its containing list.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Build.Execution;
using SourceCode.ProjectSystem;

namespace SourceCode.Workflow.Authoring
{
	public class ExtenderProject : SubProject
	{
		#region Constructors

		public ExtenderProject( string name ) : base( name ){}
		public ExtenderProject() : base() {}

		#endregion

		#region Public properties

		/// <summary>
		/// The as cast gives null when there is no container or it is not a Process.
		/// </summary>
		public Process Process{ get{ return Container as Process; } }

		public override void Save()
		{
			base.Save ();
		}

		public override void SaveAll()
		{
			base.SaveAll ();
		}

		public override void SaveAs(string fileName)
		{
			base.SaveAs (fileName);
		}

		public override void Save(TextWriter writer)
		{
			base.Save (writer);
		}

		public override void Delete()
		{
			// The path is read first so the folder can still be removed after the base delete.
			var extenderDir = FolderPath;
			base.Delete();
			try
			{
				// Without the recursive flag, only an empty folder is removed. A non-empty one
				// raises an IOException, which is ignored.
				if (Directory.Exists (extenderDir))
					Directory.Delete (extenderDir);
			}
			catch (IOException){}
		}

		public override string FolderPath
		{
			get{return base.FolderPath; }
		}
		#endregion

		#region Internals

		internal void ClearBuildItems()
		{
			EnsureMSBuildProject ();
			throw new Exception ("ClearBuildItems");
		}
		#endregion

		#region Overridden methods/properties

		protected override string SerializationName
		{
			get { return "ExtenderProject"; }
		}

		protected override IEnumerable ContainedList
		{
			get{ return Container != null && Container is Process ? (Container as Process).ExtenderProjects : null; }
		}
		#endregion
	}
}
