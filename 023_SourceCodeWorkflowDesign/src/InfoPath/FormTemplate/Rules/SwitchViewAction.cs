using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A switch view action switches the user interface (UI) of the form template to a selected view.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the action is taken.
	/// </remarks>
	public class SwitchViewAction : RuleAction {
		Views.View _view;

		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchViewAction"/> class.
		/// </summary>
		/// <param name="view">The view.</param>
		public SwitchViewAction(Views.View view) {
			// A null view is rejected; the view is held by reference, not copied.
			ValidateArgument(ValidateThat.IsNotNull, "view", view);
			_view = view;
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the view.
		/// </summary>
		public Views.View View {
			get {
				return _view;
			}
			set {
				// Compared before validation, so an equal view returns without raising a change
				// event.
				if(_view.Equals(value))
					return;

				ValidateArgument(ValidateThat.IsNotNull, "View", value);
				PropertyEventArgs e = new PropertyEventArgs("View", _view, value);
				OnPropertyChanging(e);

				_view = value;

			}
		}

		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {

			_view = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
