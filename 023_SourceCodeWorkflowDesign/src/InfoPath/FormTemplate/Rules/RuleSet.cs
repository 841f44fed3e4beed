using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A rule set defines client and server rules for an InfoPath form template.
	/// </summary>
	/// <remarks>
	/// Rules can have four kinds of actions, 
	/// two of which are performed on the local computer—Assignment action and SwitchView action,
	/// and two of which are performed on the server—Submit action and Query action.
	/// A rule is made up of one or more actions. The condition for the rule determines whether the items are taken.
	/// Rule sets that are specified to run when data is loaded and rule sets that are specified to run when data is submitted cannot specify server-side actions.
	/// Attempting to do so will result in an error.
	/// Server-side rules include query actions and submit actions.
	/// </remarks>
	public class RuleSet : DesignerNameObject {
		RuleCollection _rules;
		ManifestFile _manifest;

		/// <summary>
		/// Initializes a new instance of the <see cref="RuleSet"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public RuleSet(string name)
			: base(name) {

			// Rules are owned by this set and disposed with it.
			_rules = new RuleCollection(this);
		}

		#region Public Properties
		/// <summary>
		/// Gets the rules.
		/// </summary>
		public RuleCollection Rules {
			get {
				return _rules;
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

		#region Internal Methods
		internal void SetManifest(ManifestFile manifest) {
			// A null manifest is rejected; until one is set HasDependencies reports false.
			if(manifest == null)
				throw new ArgumentNullException("manifest");

			_manifest = manifest;
		}
		#endregion
		#region Public Methods
		public override bool HasDependencies() {
			if(_manifest == null)
				return false;

			// Dependency lookup is delegated to the manifest, keyed by this rule set.
			return _manifest.HasDependencies(this);
		}

		/// <summary>
		/// Checks if the specified name exists in the collection.
		/// </summary>
		/// <param name="name">The name to check for.</param>
		/// <returns></returns>
		public override bool NameExists(string name) {
			if(Parent == null)
				return false;

			// Name uniqueness is checked among rule sets of the same solution; an unparented set
			// never clashes.
			return Parent.RuleSets.Contains(name);
		}
		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {

			// Rules are disposed only on explicit disposal.
			if(disposing && _rules != null) {
				_rules.Dispose();
			}

			_rules = null;
			_manifest = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
