using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Options;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Compatibility options for the form.
	/// </summary>
	public class CompatibilityOptions : DesignerObject {
		private ManifestFile _manifest;
		internal CompatibilityOptions(ManifestFile manifest, FormOptions parent) {
			SetParent(parent);
			_manifest = manifest;
		}

		#region Public Peroperties
		/// <summary>
		/// Gets or sets a value indicating whether form is designed to be browser-compatible.
		/// </summary>
		/// <value><c>true</c> if this instance is web enabled; otherwise, <c>false</c>.</value>
		public bool IsWebEnabled {
			get {
				// Reads and writes go straight to the manifest; nothing is cached in this object.
				return _manifest.IsWebEnabled;
			}
			set {
				_manifest.IsWebEnabled = value;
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
			_manifest = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
