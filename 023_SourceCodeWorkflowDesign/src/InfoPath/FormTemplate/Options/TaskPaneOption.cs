using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Options;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Gets and sets task pane option for this form options.
	/// </summary>
	public class TaskPaneOption : DesignerObject {
		private ManifestFile _manifest;
		private ResourceFile _file;
		internal TaskPaneOption(ManifestFile manifest, ProgrammingOptions parent) {
			SetParent(parent);
			_manifest = manifest;
		}

		#region public properties
		/// <summary>
		/// Gets a value indicating whether [use task pane].
		/// </summary>
		/// <value><c>true</c> if [use task pane]; otherwise, <c>false</c>.</value>
		public bool UseTaskPane {
			get {
				// The task pane counts as in use only when the manifest holds a non-empty caption.
				if(string.IsNullOrEmpty(Caption))
					return false;

				return true;
			}
		}

		/// <summary>
		/// Gets the task pane caption.
		/// </summary>
		public string Caption {
			get {
				return _manifest.TaskPaneCaption;
			}
		}

		/// <summary>
		/// Gets the file that contains the content of the task pane.
		/// </summary>
		public ResourceFile File {
			get {
				// Returns null when no reference is set or the named resource file is not in the
				// solution, instead of failing.
				if(string.IsNullOrEmpty(_manifest.TaskPaneReference))
					return null;

				// Walks from the programming options through form options up to the solution to
				// reach its resource files.
				if(Parent.Parent.Parent.ResourceFiles.Contains(_manifest.TaskPaneReference, false) == false)
					return null;

				return Parent.Parent.Parent.ResourceFiles[_manifest.TaskPaneReference];
			}
		}
		#endregion

		#region internal properties
		internal ProgrammingOptions Parent {
			get {
				return base.Parent as ProgrammingOptions;
			}
		}
		#endregion

		#region public methods
		public void SetTaskPane(string caption, ResourceFile file) {
			ValidateArgument(ValidateThat.IsNotNull, "caption", caption);
			ValidateArgument(ValidateThat.IsNotNull, "file", file);
			// The file must already be added to the resource file collection; only its name is
			// stored in the manifest.
			ValidateArgument("NoParent", "file", file);
			_manifest.SetTaskPane(caption, file.Name);
		}

		public void DeleteTaskPane() {
			_manifest.DeleteTaskPane();
		}
		#endregion
		protected override void ValidateArgument(string key, string name, object value) {
			// The NoParent check throws when the file has no parent; other keys fall through to
			// base validation.
			if(key.CompareTo("NoParent") == 0 && (value as ResourceFile).Parent == null)
				throw new System.ArgumentException("The file has not been added as a resource to the form template. First add the file to the resource file collection.", name);
			base.ValidateArgument(key, name, value);
		}

		#region overriden methods
		protected override void Dispose(bool disposing) {
			_manifest = null;
			_file = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
