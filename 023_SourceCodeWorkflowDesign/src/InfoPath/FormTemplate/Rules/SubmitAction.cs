using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A submit action submits the form template data through a web service or a SharePoint form library.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the action is taken.
	/// </remarks>
	public class SubmitAction : RuleAction {
		DataAdapter _adapter;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubmitAction"/> class.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		public SubmitAction(DataAdapter adapter) {
			// The adapter must be non-null and already added to the data connection collection.
			ValidateArgument(ValidateThat.IsNotNull, "adapter", adapter);
			ValidateArgument("AdapterNoParent", "adapter", adapter);
			_adapter = adapter;
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the adapter.
		/// </summary>
		public DataAdapter Adapter {
			get {
				return _adapter;
			}
			set {
				// Compared before the null check, so a null new value reaches Equals.
				if(_adapter.Equals(value))
					return;

				ValidateArgument(ValidateThat.IsNotNull, "Adapter", value);
				// Unlike QueryAction, the adapter itself is checked for a parent.
				ValidateArgument("AdapterNoParent", "Adapter", value);
				PropertyEventArgs e = new PropertyEventArgs("Adapter", _adapter, value);
				OnPropertyChanging(e);

				_adapter = value;
			}
		}

		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {

			_adapter = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
