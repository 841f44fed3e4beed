using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// An assignment action sets the value of a field or group on the form template.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the action is taken.
	/// </remarks>
	public class AssignmentAction : RuleAction {
		string _targetField;
		string _expression;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignmentAction"/> class.
		/// </summary>
		/// <param name="targetField">The XPath to the target field.</param>
		/// <param name="expression">The expression that sets the value (it can be an XPath expression pointing to another field).</param>
		public AssignmentAction(string targetField, string expression) {
			// A null target field is rejected; an empty string still passes this check.
			ValidateArgument(ValidateThat.IsNotNull, "targetField", targetField);

			_targetField = targetField;
			// An empty expression is stored as null, so Expression reads null for both null and
			// empty input.
			if(!string.IsNullOrEmpty(expression))
				_expression = expression;
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the XPath to the target field.
		/// </summary>
		public string TargetField {
			get {
				return _targetField;
			}
			set {
				// Equal values return early so no change event is raised; the check runs before
				// validation, so setting null reaches CompareTo first.
				if(_targetField.CompareTo(value) == 0)
					return;

				ValidateArgument(ValidateThat.IsNotNull, "TargetField", value);
				PropertyEventArgs e = new PropertyEventArgs("TargetField", _targetField, value);
				// Listeners are told of the change before the field is updated, so they see the
				// old value in the object.
				OnPropertyChanging(e);

				_targetField = value;
			}
		}

		/// <summary>
		/// Gets or sets the expression that sets the value (it can be an XPath expression pointing to another field).
		/// </summary>
		public string Expression {
			get {
				return _expression;
			}
			set {
				// string.Compare handles nulls, so moving between null and a value still counts as
				// a change.
				if(string.Compare(_expression, value) == 0)
					return;

				PropertyEventArgs e = new PropertyEventArgs("Expression", _expression, value);
				OnPropertyChanging(e);

				_expression = value;
			}
		}

		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {
			_targetField = null;
			_expression = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
