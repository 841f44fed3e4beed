/*
 * Provides the wizard page for editing an EventAction's name, description, batch flag and, for
 * outcome actions, whether the action finishes or only updates. OnActivate calls LoadData to copy
 * the model into the controls. OnValidate calls ValidData and, only when it passes, calls SaveData
 * to write the controls back to the model. For SharePoint events, CheckSharePointEventItem sets
 * the batch box and disables the Finish and Update choices. ValidData can itself change the model:
 * choosing Update may give the activity a DefaultOutcomeSucceedingRule before the outcome-usage
 * check runs.
 */
using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.Outcome
{
	/// <summary>
	/// Interaction logic for ActionItemPage.xaml
	/// </summary>
	public partial class ActionItemPage : WizardPage
	{

		#region Fields

		/// <summary>
		/// Host service supplied at construction; Dispose clears it.
		/// </summary>
		private IWizardHostService _host;

		/// <summary>
		/// When true, LoadData starts from an empty name and a checked batch box instead of reading
		/// the existing EventAction values.
		/// </summary>
		private bool _newitem;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// InitializeComponent must run first, because InitializeResources and InitializeK2TextBox
		/// work on the controls it creates from the XAML.
		/// </summary>
		public ActionItemPage(EventAction eventaction, IWizardHostService host, bool newitem) : base(eventaction)
		{
			this.InitializeComponent();

			InitializeResources();

			InitializeK2TextBox();

			this.Host = host;

			this.NewItem = newitem;

			this.PageHelpIndex = "39002";
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Yields null when DataObject is not an EventAction; the other methods cast DataObject
		/// directly rather than using this property.
		/// </summary>
		public EventAction PageEventAction
		{
			get { return this.DataObject as EventAction; }
		}
				
		public IWizardHostService Host
		{
			get { return _host; }
			set { _host = value; }
		}

		public bool NewItem
		{
			get { return _newitem; }
			set { _newitem = value; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Reloads the controls on every activation, so values that never passed OnValidate are
		/// replaced by the model's values.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// A failed validation leaves the name, description, batch and finish values unchanged,
		/// because SaveData is skipped.
		/// </summary>
		protected override bool OnValidate()
		{
			bool valid = this.ValidData();

			if (valid)
			{
				SaveData();
			}

			return valid;
		}

		#endregion Methods

		#region Overridden

		/// <summary>
		/// A resource load failure is shown to the user as an error message, not thrown, so
		/// construction of the page still completes.
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.Outcome.Resources.Resource"))
				{
					resManager.InitializeResources(this);
				}
			}
			catch (Exception ex)
			{
				// Load general resource
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
											ModalWindowIconTypes.Error,
											SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
											ex.Message.ToString(),
											ModalWindowButtonTypes.Ok);
			}
		}

		#endregion Overridden

		#region CALRELIO Textbox

		/// <summary>
		/// Limits both text boxes to plain value parts and replaces their default info text with a
		/// shared message.
		/// </summary>
		public void InitializeK2TextBox()
		{
			this.k2txtName.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
			this.k2txtName.OverrideInfoMessage = true;
			this.k2txtName.InfoMessage = Wizards.Resources.k2textbox_TypeText;

            this.k2txtDescription.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.k2txtDescription.OverrideInfoMessage = true;
            this.k2txtDescription.InfoMessage = Wizards.Resources.k2textbox_TypeText;
		}

		#endregion CALRELIO Textbox

		#region Load /Save/ Validate Data

		/// <summary>
		/// The name comes from the model only for existing items. The description is always read
		/// from the model. The Finish and Update choices are shown only for an OutcomeAction, with
		/// exactly one of them checked, following FinishAction.
		/// </summary>
		public void LoadData()
		{
			if (!NewItem)
			{
				k2txtName.K2Field = new K2Field(new ValueTypePart((DataObject as EventAction).Name));

				// For SharePoint events, the batch value is set by CheckSharePointEventItem, which
				// also disables the action choices.
				if ((this.DataObject as EventAction).Event is SharePointEvent)
				{
					this.CheckSharePointEventItem();
				}
				else
				{
					this.chkActionItemPage_Batchable.IsChecked = (this.DataObject as EventAction).BatchProcessed;
				}
			}
			else
			{
				k2txtName.K2Field = new K2Field();
				this.chkActionItemPage_Batchable.IsChecked = true;

				if ((this.DataObject as EventAction).Event is SharePointEvent)
				{
					this.CheckSharePointEventItem();
				}
				else
				{
					this.chkActionItemPage_Batchable.IsChecked = true;
				}
			}

			k2txtDescription.K2Field = new K2Field(new ValueTypePart((this.DataObject as EventAction).Description));

			if ((this.DataObject as EventAction).ActionItem is OutcomeAction)
			{
				this.radActionItemPage_ActionFinish.IsChecked = ((this.DataObject as EventAction).ActionItem as OutcomeAction).FinishAction;
				this.radActionItemPage_ActionFinish.Visibility = System.Windows.Visibility.Visible;

				this.radActionItemPage_ActionUpdate.IsChecked = !((this.DataObject as EventAction).ActionItem as OutcomeAction).FinishAction;
				this.radActionItemPage_ActionUpdate.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.radActionItemPage_ActionFinish.Visibility = System.Windows.Visibility.Hidden;
				this.radActionItemPage_ActionUpdate.Visibility = System.Windows.Visibility.Hidden;
			}

			// Runs after the visibility block, so on SharePoint events the Finish and Update
			// choices always end up disabled, even when they are shown.
			if ((this.DataObject as EventAction).Event is SharePointEvent)
			{
				this.CheckSharePointEventItem();
			}
			else
			{
				this.chkActionItemPage_Batchable.IsEnabled = true;
			}
		}

		/// <summary>
		/// Example: a new item on a SharePoint event gets a checked batch box and disabled Finish
		/// and Update choices; an existing one gets its stored BatchProcessed value instead.
		/// </summary>
		private void CheckSharePointEventItem()
		{
			if ((this.DataObject as EventAction).Event is SharePointEvent)
			{
				if (this.NewItem)
				{
					this.chkActionItemPage_Batchable.IsChecked = true;
				}
				else
				{
					this.chkActionItemPage_Batchable.IsChecked = (this.DataObject as EventAction).BatchProcessed;
				}

				this.radActionItemPage_ActionFinish.IsEnabled = false;
				this.radActionItemPage_ActionUpdate.IsEnabled = false;
			}
		}

		/// <summary>
		/// Clears any earlier name error first. The name is then checked in this order: not empty,
		/// then accepted by StandardValidation, and, only when Update is chosen, not used by any
		/// outcome of the activity's outcome rule. Only the first failure found is shown.
		/// </summary>
		public bool ValidData()
		{
			bool flag = true;

			base.HideK2Error(this.k2txtName);

			// Name must not be empty
			if (this.k2txtName.IsEmpty)
			{
				this.ShowK2Error(this.k2txtName, SourceCode.Workflow.Wizards.Outcome.Resources.Resource.errActionItemPage_Name);
				flag = false;
			}
			else
			{
				string errorMsg = string.Empty;
				if (!StandardValidation.IsValidK2ObjectName(this.DataObject as EventAction, this.k2txtName.DesignTimeValue, out errorMsg))
				{
					this.ShowK2Error(this.k2txtName, errorMsg);
					flag = false;
				}
				else if (this.radActionItemPage_ActionUpdate.IsChecked.Value == true)
				{
					// A missing succeeding rule, or one that is not an OutcomeSucceedingRule, is
					// replaced here, so the cast below cannot be null. The change is kept even
					// when the next check fails.
					if ((this.DataObject as EventAction).Event.Activity.SucceedingRule != null)
					{
						if (!((this.DataObject as EventAction).Event.Activity.SucceedingRule is OutcomeSucceedingRule))
						{
							(this.DataObject as EventAction).Event.Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
						}
					}
					else
					{
						(this.DataObject as EventAction).Event.Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
					}

                    if (!SourceCode.Workflow.Design.Outcome.Common.ActionNotUsedInOutcome(this.DataObject as EventAction, ((this.DataObject as EventAction).Event.Activity.SucceedingRule as OutcomeSucceedingRule)))
					{
						// The message is formatted with the caption of the Update choice.
						this.ShowK2Error(this.k2txtName, string.Format(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.errActionItempage_UpdateActionFromFinishToUpdateUsedInOutcomes, this.radActionItemPage_ActionUpdate.Content));
						flag = false;
					}
				}
			}

			return flag;
		}

		/// <summary>
		/// FinishAction is written only for an OutcomeAction. Update is stored as FinishAction
		/// being false, not as a value of its own.
		/// </summary>
		public void SaveData()
		{
		    string existingName = (this.DataObject as EventAction).Name;

            (this.DataObject as EventAction).Name = k2txtName.DesignTimeValue;

		    (this.DataObject as EventAction).Description = k2txtDescription.DesignTimeValue;
			
            (this.DataObject as EventAction).BatchProcessed = chkActionItemPage_Batchable.IsChecked.Value;

			if ((this.DataObject as EventAction).ActionItem is OutcomeAction)
			{
				((this.DataObject as EventAction).ActionItem as OutcomeAction).FinishAction = this.radActionItemPage_ActionFinish.IsChecked.Value;
			}
		}

		#endregion Load /Save/ Validate Data
		
		#region Private

		/// <summary>
		/// Puts keyboard focus in the name box once the page has loaded.
		/// </summary>
		private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			k2txtName.Focus();
		}

		#endregion Private

		/// <summary>
		/// Releases the host reference before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            _host = null;

			base.Dispose(disposing);
		}
		
	} // End: Class
} // End: Namespace
