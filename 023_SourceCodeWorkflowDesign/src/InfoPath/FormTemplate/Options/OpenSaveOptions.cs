/*
 * Exposes the form's on-load rules through the manifest. The constructor checks whether the
 * manifest's format version supports rules and, if so, asks the manifest for an existing on-load
 * rule set among the solution's rule sets. OpenRules rethrows the stored exception when rules are
 * unsupported. Otherwise it creates the rule set on first read if none was found.
 */
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options {
	/// <summary>
	/// Options for opening and saving the form.
	/// </summary>
	public class OpenSaveOptions : DesignerObject {
		private ManifestFile _manifest;

		FeatureNotSupportedException _openRulesEx;
		RuleSet _openRules;

		internal OpenSaveOptions(ManifestFile manifest, FormOptions parent) {
			// SetParent must run first, because the rule lookup below reaches the solution through
			// Parent.Parent.
			SetParent(parent);
			_manifest = manifest;

			_openRulesEx = Utilities.IsFeatureSupported(_manifest.FormatVersion, Features.Rules);
			if(_openRulesEx == null)
				_openRules = _manifest.GetOnLoadRuleSet(Parent.Parent.GetRuleSets());
		}

		#region Public Properties
		/// <summary>
		/// Gets the rules.
		/// </summary>
		public RuleCollection OpenRules {
			get {
				if(_openRulesEx != null) {
					throw _openRulesEx;
				}

				// Reading this property when no on-load rule set exists adds one through the
				// manifest, so a plain read can change the form.
				if(_openRules == null) {
					InitializeOpenRuleSet();
				}
				return _openRules.Rules;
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

		#region  Private Methods
		private void InitializeOpenRuleSet() {
			if(_openRules == null) {
				_openRules = _manifest.AddOnLoadRuleSet(Parent.Parent.RuleSets);
			}
		}
		#endregion
		#region Override Methods
		protected override void Dispose(bool disposing) {
			_manifest = null;
			_openRules = null;
			_openRulesEx = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
