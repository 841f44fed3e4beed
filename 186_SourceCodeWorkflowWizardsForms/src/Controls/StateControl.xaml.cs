/*
 * Lets the user either name a new form state or pick an existing one, checks that choice and
 * records it on the shared forms wizard. Validate rejects empty or reserved names and names
 * already on the server form, and asks for confirmation before replacing a state that is already
 * configured. When the result is valid, it creates the wizard's state as a sub-state of the form's
 * base state if that state is missing. SaveData then writes the state ID and name into the wizard
 * data, and the two radio handlers keep the choices mutually exclusive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Windows.Controls.Primitives;
using SourceCode.Workflow.Design.Forms;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	/// <summary>
	/// Interaction logic for StateControl.xaml
	/// </summary>
	public partial class StateControl : BaseControl
	{
		public StateControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns true when the control is disabled, so only the sub-state creation step applies
		/// then, and returns false when neither radio button is checked.
		/// </summary>
		internal override bool Validate()
		{
			var isValid = true;

			if (IsEnabled)
			{
				var wizardData = FormsWizard.WizardData;
				if (radCreateState.IsChecked != null && radCreateState.IsChecked.Value)
				{
					if (txtCreateState.IsEmpty)
					{
						FormsWizard.Host.ShowK2Error(txtCreateState, Strings.errPleaseSupplyValue);
						isValid = false;
					}
					//PM-212476: API reserved words
					else if (txtCreateState.DesignTimeValue.Equals("_base", StringComparison.InvariantCultureIgnoreCase))
					{
						FormsWizard.Host.ShowK2Error(txtCreateState, Strings.errStateNameInvalid);
						isValid = false;
					}
					else if (IsConfigured && wizardData.StateID == Guid.Empty && !String.IsNullOrEmpty(txtCreateState.DesignTimeValue) && !txtCreateState.DesignTimeValue.Equals(FormsWizard.StateName, StringComparison.InvariantCultureIgnoreCase))
					{
						var answer = VisualDesigners.WizardHost.ModalWindow.ShowMessage(FormsWizard.Host.WindowHandle, ModalWindowIconTypes.Question, Strings.strWarning, Strings.wrnChangeSelectedState, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);

						if (answer == ModalWindowButtonTypes.No)
						{
							LoadData();
							isValid = false;
						}

						if (answer == ModalWindowButtonTypes.Yes)
						{
							FormsWizard.ClearStateConfiguration();
						}
					}
					else if (!IsConfigured && FormsWizard.ServerForm != null && FormsWizard.ServerForm.States.Contains(txtCreateState.DesignTimeValue))
					{
						FormsWizard.Host.ShowK2Error(txtCreateState, String.Format(Strings.errStateAlreadyExistsOnForm, txtCreateState.DesignTimeValue, FormsWizard.ServerForm.Name));
						isValid = false;
					}
				}
				else if (radExistingState.IsChecked != null && radExistingState.IsChecked.Value)
				{
					if (cboExistingState.SelectedIndex == -1)
					{
						FormsWizard.Host.ShowK2Error(cboExistingState, Strings.errPleaseSupplyValue);
						isValid = false;
					}
					else
					{
						var selectedState = (StateModel)cboExistingState.SelectedItem;
						// Compares names case-sensitively, unlike the new-state branch.
						if (IsConfigured && selectedState.Name != FormsWizard.StateName)
						{
							var answer = VisualDesigners.WizardHost.ModalWindow.ShowMessage(FormsWizard.Host.WindowHandle, ModalWindowIconTypes.Question, Strings.strWarning, Strings.wrnChangeSelectedState, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
							if (answer == ModalWindowButtonTypes.No)
							{
								LoadData();
								isValid = false;
							}

							if (answer == ModalWindowButtonTypes.Yes)
							{
								FormsWizard.ClearStateConfiguration();
							}
						}
					}
				}
				else
				{
					isValid = false;
				}
			}

			if (isValid)
			{
				// Uses the wizard's current StateName. For example, a name "Review" absent from
				// ServerForm.States is created under BaseState, while "_base" is skipped.
				if (FormsWizard.ServerForm != null)
				{
					if (!String.IsNullOrEmpty(FormsWizard.StateName))
					{
						if (!FormsWizard.ServerForm.States.Contains(FormsWizard.StateName) && FormsWizard.StateName != "_base")
						{
							FormsWizard.ServerForm.BaseState.CreateSubState(FormsWizard.StateName);
						}
					}
				}
			}

			return isValid;
		}

		internal override void SaveData()
		{
			var wizardData = FormsWizard.WizardData;

			if (radExistingState.IsChecked != null && radExistingState.IsChecked.Value)
			{
				var stateModel = (StateModel)cboExistingState.SelectedItem;
				wizardData.StateID = stateModel.ID;
				FormsWizard.StateName = stateModel.Name;
			}
			else
			{
				// An empty ID marks a new state, identified only by the text field's name.
				wizardData.StateID = Guid.Empty;
				FormsWizard.StateName = ((K2FieldPart)txtCreateState.K2Field).DesignTimeValue;
			}

			base.SaveData();
		}

		internal override void LoadData()
		{
			// Clears any earlier error on the name field before reloading values.
			FormsWizard.Host.HideK2Error(txtCreateState);
			base.LoadData();
		}

		private void radCreateState_Checked(object sender, RoutedEventArgs e)
		{
			radExistingState.IsChecked = false;

			// The handler can run before the wizard or its data is available, in which case only
			// the radio exclusion is applied.
			if (FormsWizard == null || FormsWizard.WizardData == null)
				return;

			FormsWizard.WizardData.StateID = Guid.Empty;
			FormsWizard.StateName = string.Empty;
		}

		private void radExistingState_Checked(object sender, RoutedEventArgs e)
		{
			radCreateState.IsChecked = false;
		}

		private void cboExistingState_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectionChanged();
		}

		/// <summary>
		/// Empty hook called on every combo box selection change, which derived controls can
		/// override.
		/// </summary>
		protected virtual void SelectionChanged()
		{
		}
	}
}
