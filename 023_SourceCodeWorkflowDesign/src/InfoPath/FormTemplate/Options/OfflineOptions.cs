using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Options to help users work offline.
	/// </summary>
	public class OfflineOptions : DesignerObject {
		ManifestFile _manifest;

		internal OfflineOptions(ManifestFile manifest, FormOptions parent) {
			this.SetParent(parent);
			_manifest = manifest;
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets a value indicating whether queries from "receive data" data connections are automatically executed as the form opens when the Microsoft Office InfoPath client cannot connect to the network, but an internal cache exists. 
		/// This setting has no affect when the form template opens user computer.
		/// </summary>
		public bool CacheQueries {
			get {
				// Reads and writes go straight to the manifest.
				return _manifest.CacheQueries;
			}
			set {
				_manifest.CacheQueries = value;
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
		#region overriden Methods
		protected override void Dispose(bool disposing) {

			_manifest = null;

			base.Dispose(disposing);

		}
		#endregion
	}
}
