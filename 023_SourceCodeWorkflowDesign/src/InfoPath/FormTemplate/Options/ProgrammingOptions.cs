/*
 * Holds the form's programming options: one task pane option built over the same manifest, with
 * this object as its parent. Dispose disposes that child before clearing its own references.
 */
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Programming options.
	/// </summary>
	public class ProgrammingOptions : DesignerObject {
		ManifestFile _manifest;
		TaskPaneOption _taskPane;

		internal ProgrammingOptions(ManifestFile manifest, FormOptions parent) {
			this.SetParent(parent);
			_manifest = manifest;
			// Built in the constructor, so TaskPane is non-null until disposal; TaskPaneOption
			// reaches the solution through this parent chain.
			_taskPane = new TaskPaneOption(manifest, this);
		}

		#region Public Properties
		/// <summary>
		/// Gets the task pane.
		/// </summary>
		/// <value>The task pane.</value>
		public TaskPaneOption TaskPane {
			get {
				return _taskPane;
			}
		}
		#endregion

		#region Internal Properties
		internal FormOptions Parent {
			get {
				return base.Parent as FormOptions;
			}
		}
		#endregion
		#region Override Methods
		protected override void Dispose(bool disposing) {
			if(_taskPane != null) {
				_taskPane.Dispose();
			}
			_taskPane = null;
			_manifest = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
