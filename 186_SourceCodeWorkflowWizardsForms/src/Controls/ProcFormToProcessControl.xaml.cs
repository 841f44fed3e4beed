namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Data;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.Forms;
	using SourceCode.Workflow.Design.Forms.Interfaces;
	using SourceCode.Workflow.VisualDesigners;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.Wizards.Forms.Interfaces;
	using SourceCode.Workflow.Wizards.Forms.Resources;
	using SourceCode.Workflow.Wizards.Forms.ViewModels;

	/// <summary>
	/// Maps form fields to process data when a process is started
	/// </summary>
	public class ProcFormToProcessControl : FormToProcessControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcFormToProcessControl"/> class.
		/// </summary>
		public ProcFormToProcessControl()
		{
			// This derived page replaces the base binding with ActionParameters, and the overrides
			// below redirect Add, Remove and RemoveAll to that collection.
			this.lstBindings.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ActionParameters"));
		}

		/// <summary>
		/// Loads the data for the control
		/// </summary>
		internal override void LoadData()
		{
			var wizardData = (IProcessWizardData)this.FormsWizard.WizardData;
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;

			if (!this.IsConfigured)
			{
				// The collection is seeded only on the first visit, the same as the load page.
				// Existing rows are reconciled with the start rule mappings below.
				formsWizard.ActionParameters.Init(formsWizard, formsWizard.Action, this);
			}

			// Create dictionary with known form data fields
			Dictionary<string, MappingModel> matchingFields = new Dictionary<string, MappingModel>();
			List<MappingModel> nonMatchingFields = new List<MappingModel>();

			// Loop through the Control bindings to load and enable them
			foreach (var control in formsWizard.ActionParameters)
			{
				// Unlike the load page, here the item reference is recognised by its target,
				// because this page writes into process data.
				if (control.TargetField.K2Field.IsItemRef())
				{
					nonMatchingFields.Add(control);
					continue;
				}

				if (string.IsNullOrEmpty(control.TargetField.K2Field.Text))
				{
					nonMatchingFields.Add(control);
					continue;
				}

				// A duplicate target text among the remaining rows makes Dictionary.Add throw.
				matchingFields.Add(control.TargetField.K2Field.Text, control);
			}

			// Remove all static fields
			foreach (var f in nonMatchingFields)
			{
				// Removal is deferred until enumeration of ActionParameters has finished.
				formsWizard.ActionParameters.Remove(f);
			}

			// Adjust the process data bindings
			foreach (var binding in wizardData.StartRule.Action.Mappings)
			{
				if (matchingFields.ContainsKey(binding.Target.Text))
				{
					// It found a matching one
					if (formsWizard.IsLatest)
					{
						matchingFields[binding.Target.Text].SourceField.K2Field = binding.Source;
						matchingFields[binding.Target.Text].TargetField.K2Field = binding.Target;
					}

					continue;
				}

				// Validate the mapping against the current form
				binding.ValidateMapping(formsWizard.ServerForm, formsWizard.ViewSourceLookup);

				if (string.IsNullOrEmpty(binding.Target.Text))
				{
					continue;
				}

				// Saved item reference mappings are skipped so that only the row built from
				// ItemReferenceMapping represents them.
				if (binding.Target.IsItemRef())
				{
					continue;
				}

				// Add binding control
				var row = new MappingModel(false, this, true);
				row.SourceField.K2Field = binding.Source;
				row.TargetField.K2Field = binding.Target;
				formsWizard.ActionParameters.Add(row);
			}

			// add an itemref col ALWAYS
			if (wizardData.ItemReferenceMapping != null)
			{
				var itemref = new MappingModel(false, this, false);
				itemref.SourceField.K2Field = wizardData.ItemReferenceMapping.Source;
				itemref.TargetField.K2Field = wizardData.ItemReferenceMapping.Target;
				formsWizard.ActionParameters.Add(itemref);
			}

			base.LoadData();
		}

		/// <summary>
		/// Saves the data for the control
		/// </summary>
		internal override void SaveData()
		{
			var wizard = (IProcessWizardData)this.FormsWizard.WizardData;
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;
			// The start rule mappings are rebuilt from scratch on every save, including the
			// disabled item reference row.
			wizard.StartRule.Action.Mappings.Clear();

			if (this.lstBindings.HasItems)
			{
				foreach (MappingModel item in formsWizard.ActionParameters)
				{
					WorkflowMapping mapping = new WorkflowMapping();
					mapping.Source = item.SourceField.K2Field;
					mapping.Target = item.TargetField.K2Field;
					wizard.StartRule.Action.Mappings.Add(mapping);
				}
			}

			base.SaveData();
		}

		/// <summary>
		/// Validates data entered within the control
		/// </summary>
		/// <returns>Indicates whether data is valid or not</returns>
		internal override bool Validate()
		{
			// Errors are collected across all rows before the result is returned.
			bool result = true;
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;
			var targetMappings = new List<string>();

			// Make sure that we have both things enter everywhere
			foreach (MappingModel map in formsWizard.ActionParameters)
			{
				if (map.SourceField.K2TextBox.IsEmpty)
				{
					this.FormsWizard.Host.ShowK2Error(map.SourceField.K2TextBox, Strings.errPleaseSupplyValue);
					result = false;
				}

				if (map.TargetField.K2TextBox.IsEmpty)
				{
					this.FormsWizard.Host.ShowK2Error(map.TargetField.K2TextBox, Strings.errPleaseSupplyValue);
					result = false;
				}
				else
				{
					if (targetMappings.Contains(map.TargetField.K2Field.Text))
					{
						this.FormsWizard.Host.ShowK2Error(map.TargetField.K2TextBox, Strings.errDuplicateTargetField);
						result = false;
					}
					else
					{
						targetMappings.Add(map.TargetField.K2Field.Text);
					}
				}
			}

			// Base validation still runs after a local failure is found, but the method returns
			// true only when both checks pass.
			return result && base.Validate();
		}

		/// <summary>
		/// Adds a new mapping to the wizard
		/// </summary>
		/// <param name="mapping">Mapping to add</param>
		protected override void Add(MappingModel mapping)
		{
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;
			formsWizard.ActionParameters.Add(mapping);
		}

		/// <summary>
		/// Remove a mapping from the wizard
		/// </summary>
		/// <param name="mapping">Mapping to remove</param>
		protected override void Remove(MappingModel mapping)
		{
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;
			formsWizard.ActionParameters.Remove(mapping);
		}

		/// <summary>
		/// Removes all bindings from the wizard
		/// </summary>
		protected override void RemoveAll()
		{
			var formsWizard = (IFormsProcessWizard)this.FormsWizard;
			formsWizard.ActionParameters.Clear();
		}
	}
}
