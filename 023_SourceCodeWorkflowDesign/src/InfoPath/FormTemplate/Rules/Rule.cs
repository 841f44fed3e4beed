using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// The rule class represents the rule information stored in a rule file.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the actions are taken.
	/// </remarks>
	public class Rule : DesignerNameSetObject , IRule {
		bool _isEnabled;
		string _condition;
		RuleActionCollection _actions;

		/// <summary>
		/// Initializes a new instance of the <see cref="Rule"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="condition">The condition.</param>
		/// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
		public Rule(string name, string condition, bool isEnabled)
			: base(name) {

			// The condition may be null here.
			_condition = condition;
			_isEnabled = isEnabled;

			// Actions are owned by this rule and disposed with it.
			_actions = new RuleActionCollection(this);
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the condition.
		/// </summary>
		/// <value>The condition.</value>
		public string Condition {
			get {
				return _condition;
			}
			set {
				// An unchanged value returns early so no change event is raised.
				if(string.Compare(_condition, value) == 0)
					return;

				PropertyEventArgs e = new PropertyEventArgs("Condition", _condition, value);
				OnPropertyChanging(e);

				_condition = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled {
			get {
				return _isEnabled;
			}
			set {
				if(_isEnabled == value)
					return;

				PropertyEventArgs e = new PropertyEventArgs("IsEnabled", _isEnabled, value);
				OnPropertyChanging(e);

				_isEnabled = value;
			}
		}

		/// <summary>
		/// Gets the actions.
		/// </summary>
		public RuleActionCollection Actions {
			get {
				return _actions;
			}
		}

		public RuleSet Parent {
			get {
				return base.Parent as RuleSet;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks if the specified name exists in the collection.
		/// </summary>
		/// <param name="name">The name to check for.</param>
		/// <returns></returns>
		public override bool NameExists(string name) {
			// A rule not yet placed in a rule set never reports a name clash.
			if(Parent == null)
				return false;

			// Name uniqueness is checked only among rules of the same rule set.
			return Parent.Rules.Contains(name);
		}


		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {

			// Actions are disposed only on explicit disposal, not from a finalizer path.
			if(disposing && _actions != null) {
				_actions.Dispose();
			}

			_condition = null;
			_actions = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
