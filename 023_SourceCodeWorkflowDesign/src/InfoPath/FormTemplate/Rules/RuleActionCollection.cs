using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A collection of actions to be taken when a condition controlling the rule is satisfied.
	/// </summary>
	/// <remarks>
	/// Each rule can contain multiple actions.
	/// </remarks>
	public class RuleActionCollection : DesignerCollection<IRuleAction> {
		/// <summary>
		/// Initializes a new instance of the <see cref="RuleActionCollection"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public RuleActionCollection(Rule parent)
			: base(parent) {
		}

		#region Public Properties
		/// <summary>
		/// Gets a value indicating whether [contains invalid actions].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [contains invalid actions] value contains invalid actions;
		/// 	<c>false</c> otherwise.
		/// </value>
		public bool ContainsInvalidActions {
			get {
				// True when at least one action reports IsValid as false; an empty collection
				// gives false.
				return FindAll(action => !action.IsValid).Count > 0;
			}
		}

		#endregion
	}
}
