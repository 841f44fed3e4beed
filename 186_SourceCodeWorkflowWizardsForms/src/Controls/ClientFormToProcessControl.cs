/*
 * Edits the field mappings of a client event's submit action. LoadData merges the rule's saved
 * mappings into the wizard's SubmitActionParameters collection, Validate checks that collection,
 * and SaveData writes it back to the rule. The Add, Remove and RemoveAll overrides send the base
 * control's list edits to the same collection. SaveData replaces the rule's mappings with whatever
 * the collection holds, so it relies on LoadData having filled it first.
 */
using System.Collections.Generic;
using System.Windows.Data;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	public class ClientFormToProcessControl : FormToProcessControl
	{
		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public ClientFormToProcessControl()
		{
			// The binding path is resolved against the list's DataContext, not against this
			// control.
			this.lstBindings.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("SubmitActionParameters"));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Load data into the form
		/// </summary>
		internal override void LoadData()
		{
			// When IsConfigured is true, the saved mappings are not merged again and only the base
			// load runs.
			if(this.IsConfigured == false)
			{
				IClientEventWizardData wizardData = (IClientEventWizardData)this.FormsWizard.WizardData;
				IFormsClientEventWizard wizard = (IFormsClientEventWizard)this.FormsWizard;

				//If we have not been in this wizard before, init the current.
				if (wizard.SubmitAction == null)
				{
					// The action is stored on the wizard, so later LoadData calls skip this step
					// and reuse the same action.
					wizard.SubmitAction = wizard.SubmitActions.Init(wizardData.SubmitRule.UID, wizardData.SubmitRule.Action, "ActionProcess", "ActivityFullName", wizardData.ActivityName, wizard.IsLatest, IsConfigured, false, null);
				}

				SourceCode.Workflow.Wizards.Forms.ViewModels.WizardExtensions.Init(wizard.SubmitActionParameters, wizard, wizard.SubmitAction, false, this);

				// This indexes the current parameters by target field text. Dictionary.Add throws
				// if two parameters share a target text.
				Dictionary<string, MappingModel> tmpAllMappings = new Dictionary<string, SourceCode.Workflow.Wizards.Forms.ViewModels.MappingModel>();

				foreach (MappingModel mapping in wizard.SubmitActionParameters)
				{
					tmpAllMappings.Add(mapping.TargetField.K2Field.Text, mapping);
				}

				// A saved mapping whose target already has a parameter refreshes that parameter,
				// but only when IsLatest is true. Any other saved mapping is appended as a new
				// parameter. Appended entries are not added to the lookup, so two saved mappings
				// with the same unmatched target are both appended.
				foreach (WorkflowMapping mapping in wizardData.SubmitRule.Action.Mappings)
				{
					if (tmpAllMappings.ContainsKey(mapping.Target.Text))
					{
						// This has been configured before
						// Replace any new mappings
						if (wizard.IsLatest)
						{
							tmpAllMappings[mapping.Target.Text].SourceField.K2Field = mapping.Source;
							tmpAllMappings[mapping.Target.Text].TargetField.K2Field = mapping.Target;
						}
					}
					else
					{
						SourceCode.Workflow.Wizards.Forms.ViewModels.WizardExtensions.ValidateMapping(mapping, wizard.ServerForm, wizard.ViewSourceLookup);

						//Handle Item references
						bool isItemReference = (mapping.Source != null && mapping.Source.Parts.Count == 1 && mapping.Source.Parts[0] is SourceCode.Workflow.Design.Forms.FieldParts.FormsItemReferencePart) ||
								(mapping.Target != null && mapping.Target.Parts.Count == 1 && mapping.Target.Parts[0] is SourceCode.Workflow.Design.Forms.FieldParts.FormsItemReferencePart);

						// The third argument is false for an item reference, which is a source or
						// target made of exactly one FormsItemReferencePart.
						MappingModel tmpMappingModel = new SourceCode.Workflow.Wizards.Forms.ViewModels.MappingModel(false, this, !isItemReference);
						tmpMappingModel.SourceField.K2Field = mapping.Source;
						tmpMappingModel.TargetField.K2Field = mapping.Target;

						wizard.SubmitActionParameters.Add(tmpMappingModel);
					}
				}
			}

			base.LoadData();
		}

		/// <summary>
		/// Save data from the form
		/// </summary>
		internal override void SaveData()
		{
			IClientEventWizardData wizardData = (IClientEventWizardData)FormsWizard.WizardData;
			IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

			// The mappings are rebuilt from scratch. If the bound list is empty, the rule is left
			// with no mappings.
			wizardData.SubmitRule.Action.Mappings.Clear();

			if (lstBindings.HasItems)
			{
				foreach (MappingModel mapping in wizard.SubmitActionParameters)
				{
					// One WorkflowMapping is added per parameter, in list order.
					WorkflowMapping m = new WorkflowMapping();
					m.Source = mapping.SourceField.K2Field;
					m.Target = mapping.TargetField.K2Field;
					wizardData.SubmitRule.Action.Mappings.Add(m);
				}
			}

			base.SaveData();
		}

		/// <summary>
		/// Validates data in the form
		/// </summary>
		/// <returns></returns>
		internal override bool Validate()
		{
			// Every parameter is checked and every error is shown, instead of stopping at the
			// first failure.
			bool toReturn = true;

			// Make sure there aren't any duplicate mappings
			IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

			// This holds the target texts seen so far. For example, targets A, B, A flag the third
			// row as a duplicate. A row with an empty target is not recorded.
			List<string> tmpTargets = new List<string>();
			foreach (MappingModel mapping in wizard.SubmitActionParameters)
			{
				if (mapping.SourceField.K2TextBox.IsEmpty)
				{
					this.FormsWizard.Host.ShowK2Error(mapping.SourceField.K2TextBox, Strings.errPleaseSupplyValue);
					toReturn = false;
				}

				if (mapping.TargetField.K2TextBox.IsEmpty)
				{
					this.FormsWizard.Host.ShowK2Error(mapping.TargetField.K2TextBox, Strings.errPleaseSupplyValue);
					toReturn = false;
				}
				else if (tmpTargets.Contains(mapping.TargetField.K2Field.Text))
				{
					//Duplicated field
					this.FormsWizard.Host.ShowK2Error(mapping.TargetField.K2TextBox, Strings.errDuplicateTargetField);
					toReturn = false;
				}
				else
				{
					tmpTargets.Add(mapping.TargetField.K2Field.Text);
				}
			}

			// The && short-circuits, so base validation runs only when these checks pass.
			return toReturn && base.Validate();
		}
		#endregion

		#region Methods - Protected

		/// <summary>
		/// Add a new mapping to the bound source
		/// </summary>
		/// <param name="mapping">Mapping element</param>
		protected override void Add(MappingModel mapping)
		{
			((IFormsClientEventWizard)this.FormsWizard).SubmitActionParameters.Add(mapping);
		}

		/// <summary>
		/// Removes a mapping from the bound source
		/// </summary>
		/// <param name="mapping">Mapping element</param>
		protected override void Remove(MappingModel mapping)
		{
			((IFormsClientEventWizard)this.FormsWizard).SubmitActionParameters.Remove(mapping);
		}

		/// <summary>
		/// Removes all mappings
		/// </summary>
		protected override void RemoveAll()
		{
			((IFormsClientEventWizard)this.FormsWizard).SubmitActionParameters.Clear();
		}
		#endregion
	}
}
