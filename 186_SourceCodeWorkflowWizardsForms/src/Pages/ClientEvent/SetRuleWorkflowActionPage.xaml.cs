/*
 * A client-event wizard page that loads data into RuleActionsControl when shown, saves it when
 * left, and validates with it before the base validation runs.
 */
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
	/// <summary>
	/// Interaction logic for SetRuleWorkflowActionPage.xaml
	/// </summary>
	public partial class SetRuleWorkflowActionPage : ClientEventWizardPageBase
	{
		#region Construction

		public SetRuleWorkflowActionPage()
		{
			InitializeComponent();
		}

		internal SetRuleWorkflowActionPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
			: base(clientEventItem, formsWizard)
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Public Properties

		internal bool Activated { get; set; }

		#endregion Public Properties

		#region Events

		/// <summary>
		/// Internal so code outside the page's activation cycle can load the rule actions into the
		/// control.
		/// </summary>
		internal void Activate()
		{
			RuleActionsControl.LoadData();
		}

		/// <summary>
		/// Writes the control's edits back; OnDeactivate calls it before the base deactivation
		/// runs.
		/// </summary>
		internal void Deactivate()
		{
			RuleActionsControl.SaveData();
		}

		protected override bool OnDeactivate()
		{
			Deactivate();
			return base.OnDeactivate();
		}

		protected override bool OnActivate()
		{
			Activate();
			return base.OnActivate();
		}

		protected override bool OnValidate()
		{
			// Short-circuits: if the rule actions fail, base validation is not run.
			return RuleActionsControl.Validate() && base.OnValidate();
		}

		#endregion Events
	}
}
