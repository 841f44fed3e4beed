using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Contains the various options for a form.
	/// </summary>
	public class FormOptions : DesignerObject {
		CompatibilityOptions _compatibility;
		FeatureNotSupportedException _compatibilityEx;
		BrowserOptions _browser;
		FeatureNotSupportedException _browserEx;
		OfflineOptions _offline;
		FeatureNotSupportedException _offlineEx;
		SecurityTrustOptions _securityTrust;
		VersioningOptions _versioning;
		OpenSaveOptions _openSave;
		SubmitOptions _submit;
		ProgrammingOptions _programming;

		public FormOptions(ManifestFile manifest, TemplateFile template, ISolution parent) {
			SetParent(parent);

			// Each optional feature is checked against the manifest format version; when
			// unsupported, the exception is kept and the option object is never built.
			_compatibilityEx = Utilities.IsFeatureSupported(manifest.FormatVersion, Features.CompatibilityOptions);
			if(_compatibilityEx == null)
				_compatibility = new CompatibilityOptions(manifest, this);

			_browserEx = Utilities.IsFeatureSupported(manifest.FormatVersion, Features.BrowserOptions);
			if(_browserEx == null)
				_browser = new BrowserOptions(manifest, this);

			_offlineEx = Utilities.IsFeatureSupported(manifest.FormatVersion, Features.OfflineOptions);
			if(_offlineEx == null)
				_offline = new OfflineOptions(manifest, this);

			// These options are built for every format version.
			_securityTrust = new SecurityTrustOptions(manifest, this);
			_versioning = new VersioningOptions(manifest, template, this);
			_openSave = new OpenSaveOptions(manifest, this);
			_submit = new SubmitOptions(manifest, this);
			_programming = new ProgrammingOptions(manifest, this);
		}

		#region Public Properties
		/// <summary>
		/// Browser-compatibility options for the form.
		/// </summary>
		/// <exception cref="FeatureNotSupportedException">Thrown if the feature is not supported by the format version.</exception>
		public CompatibilityOptions Compatibility {
			get {
				if(_compatibilityEx != null) {
					// Throws the stored exception on every access, so callers must catch it rather
					// than test for null.
					throw _compatibilityEx;
				}
				return _compatibility;
			}
		}

		/// <summary>
		/// Browser-specific options for the form.
		/// </summary>
		/// <exception cref="FeatureNotSupportedException">Thrown if the feature is not supported by the format version.</exception>
		public BrowserOptions Browser {
			get {
				if(_browserEx != null) {
					throw _browserEx;
				}
				return _browser;
			}
		}

		/// <summary>
		/// Options to help users work offline.
		/// </summary>
		/// <exception cref="FeatureNotSupportedException">Thrown if the feature is not supported by the format version.</exception>
		public OfflineOptions Offline {
			get {
				if(_offlineEx != null) {
					throw _offlineEx;
				}
				return _offline;
			}
		}

		/// <summary>
		/// Options for changing the security and trust permissions.
		/// </summary>
		public SecurityTrustOptions SecurityTrust {
			get {
				return _securityTrust;
			}
		}

		/// <summary>
		/// Options for changing the form version.
		/// </summary>
		public VersioningOptions Versioning {
			get {
				return _versioning;
			}
		}

		/// <summary>
		/// Options for opening and saving the form.
		/// </summary>
		public OpenSaveOptions OpenSave {
			get {
				return _openSave;
			}
		}

		/// <summary>
		/// Options for submitting the form.
		/// </summary>
		public SubmitOptions Submit {
			get {
				return _submit;
			}
		}

		/// <summary>
		/// Options for customizing the programmability of the form.
		/// </summary>
		public ProgrammingOptions Programming {
			get {
				return _programming;
			}
		}
		#endregion

		#region Internal Properties
		internal Solution Parent {
			get {
				return base.Parent as Solution;
			}
		}
		#endregion
		#region Override Methods
		protected override void Dispose(bool disposing) {
			// Child options are disposed only on explicit disposal; fields are cleared in both
			// cases.
			if(disposing) {
				if(_browser != null) {
					_browser.Dispose();
				}
				if(_compatibility != null) {
					_compatibility.Dispose();
				}
				if(_offline != null) {
					_offline.Dispose();
				}
				if(_openSave != null) {
					_openSave.Dispose();
				}
				if(_programming != null) {
					_programming.Dispose();
				}
				if(_securityTrust != null) {
					_securityTrust.Dispose();
				}
				if(_submit != null) {
					_submit.Dispose();
				}
				if(_versioning != null) {
					_versioning.Dispose();
				}
			}

			_browser = null;
			_browserEx = null;
			_compatibility = null;
			_compatibilityEx = null;
			_offline = null;
			_offlineEx = null;
			_openSave = null;
			_programming = null;
			_securityTrust = null;
			_submit = null;
			_versioning = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
