using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Browser-specific options for the form.
	/// </summary>
	public class BrowserOptions : DesignerObject {
		ManifestFile _manifest;
		ToolbarCommandCollection _toolbarCommands;

		internal BrowserOptions(ManifestFile manifest, FormOptions parent) {
			// The parent is set before reading toolbar commands so the commands can reach this
			// object's parent chain.
			SetParent(parent);
			_manifest = manifest;
			// Commands are read once at construction; later manifest changes are not reflected
			// here.
			_toolbarCommands = _manifest.GetToolbarCommands(this);
		}

		#region public properties
		/// <summary>
		/// It gets the toolbar commands present in the solution.
		/// </summary>
		/// <value>The toolbar commands.</value>
		public ToolbarCommandCollection ToolbarCommands {
			get {
				return _toolbarCommands;
			}
		}
		#endregion
		#region internal properties
		internal FormOptions Parent {
			get {
				return base.Parent as FormOptions;
			}
		}
		#endregion
		#region overriden methods
		protected override void Dispose(bool disposing) {
			_manifest = null;
			_toolbarCommands = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
