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
	/// Interaction logic for ProcessToFormControl.xaml
	/// </summary>
	public partial class ProcessToFormControl : BaseControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessToFormControl"/> class.
		/// </summary>
		public ProcessToFormControl()
		{
			this.InitializeComponent();
			// The list always shows the wizard's LoadActionResults collection, so every add or
			// remove below goes through that collection and not through the ListView.
			this.lstBindings.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LoadActionResults"));
		}

		/// <summary>
		/// Initializes the localized column headers and buttons
		/// </summary>
		protected override void InitializeResources()
		{
			base.InitializeResources();
			this.colValueProcDataField.Header = Strings.colValueProcDataField;
			this.colDestFormField.Header = Strings.colDestFormField;
			this.btnAdd.SetContent(Strings.btnAdd, this.GetImage(Images.Add));
			this.btnRemove.SetContent(Strings.btnRemove, this.GetImage(Images.Remove));
			this.btnRemoveAll.SetContent(Strings.btnRemoveAll, this.GetImage(Images.RemoveAll));
		}

		/// <summary>
		/// Loads the data for the control
		/// </summary>
		internal override void LoadData()
		{
			var wizardData = (IClientEventWizardData)this.FormsWizard.WizardData;
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			
			if (!this.IsConfigured)
			{
				// The wizard collection is seeded only on the first visit. On later visits the
				// rows already in it are reconciled against the saved mappings below.
				formsWizard.LoadActionResults.Init(formsWizard, formsWizard.LoadAction, true, this);
			}

			// Create dictionary with known form data fields
			Dictionary<string, MappingModel> matchingFields = new Dictionary<string, MappingModel>();
			List<MappingModel> nonMatchingFields = new List<MappingModel>();

			// Loop through the Control bindings to load and enable them
			foreach (var control in formsWizard.LoadActionResults)
			{
				// Rows whose source is an item reference are dropped and rebuilt from
				// ItemReferenceMapping at the end, so that exactly one such row survives each
				// load.
				if (control.SourceField.K2Field.IsItemRef())
				{
					nonMatchingFields.Add(control);
					continue;
				}

				if (string.IsNullOrEmpty(control.TargetField.K2Field.Text))
				{
					nonMatchingFields.Add(control);
					continue;
				}

				// Dictionary.Add throws on a duplicate key, so two rows with the same target text
				// at this point would abort the load.
				matchingFields.Add(control.TargetField.K2Field.Text, control);
			}

			// Remove all static fields
			foreach (var f in nonMatchingFields)
			{
				// Removal happens after the loop because changing the collection while enumerating
				// it would throw.
				formsWizard.LoadActionResults.Remove(f);
			}

			// Adjust the process data bindings
			foreach (var binding in wizardData.LoadRule.Action.Mappings)
			{
				if (matchingFields.ContainsKey(binding.Target.Text))
				{
					// It found a matching one
					if (formsWizard.IsLatest)
					{
						// Saved values overwrite the existing row only when the wizard reports
						// IsLatest. Otherwise the row keeps what it was seeded with.
						matchingFields[binding.Target.Text].SourceField.K2Field = binding.Source;
						matchingFields[binding.Target.Text].TargetField.K2Field = binding.Target;
					}

					continue;
				}

				// Validate the mapping against the current form
				binding.ValidateMapping(formsWizard.ServerForm, formsWizard.ViewSourceLookup);

				// Mappings whose target text is empty after validation against the current form
				// are skipped and are lost at the next save.
				if (string.IsNullOrEmpty(binding.Target.Text))
				{
					continue;
				}

				// Add binding control if it doesn't already exist
				var isItemRef = binding.Source.IsItemRef();
				var row = new MappingModel(true, this, !isItemRef);
				row.SourceField.K2Field = binding.Source;
				row.TargetField.K2Field = binding.Target;

				// Item reference mappings are never added here, because the single item reference
				// row is added after the loop.
				if (!isItemRef)
				{
					formsWizard.LoadActionResults.Add(row);
				}
			}

			// add an itemref col ALWAYS
			if (wizardData.ItemReferenceMapping != null)
			{
				// The item reference row is built as disabled, so Remove All skips it and
				// selecting it clears the selection.
				var itemref = new MappingModel(false, this, false);
				itemref.SourceField.K2Field = wizardData.ItemReferenceMapping.Source;
				itemref.TargetField.K2Field = wizardData.ItemReferenceMapping.Target;
				formsWizard.LoadActionResults.Add(itemref);
			}

			base.LoadData();
		}

		/// <summary>
		/// Saves the data for the control
		/// </summary>
		internal override void SaveData()
		{
			var wizard = (IClientEventWizardData)this.FormsWizard.WizardData;
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			// Saving always replaces the stored mappings with the current rows. An empty list
			// therefore leaves the load rule with no mappings.
			wizard.LoadRule.Action.Mappings.Clear();

			if (this.lstBindings.HasItems)
			{
				foreach (MappingModel item in formsWizard.LoadActionResults)
				{
					WorkflowMapping mapping = new WorkflowMapping();
					mapping.Source = item.SourceField.K2Field;
					mapping.Target = item.TargetField.K2Field;
					wizard.LoadRule.Action.Mappings.Add(mapping);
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
			bool result = true;
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			var targetMappings = new List<string>();

			// Make sure that we have both things enter everywhere
			foreach (MappingModel map in formsWizard.LoadActionResults)
			{
				// Every row is checked, even after an error, so all empty fields are flagged at
				// once and not just the first.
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
					// Only the second and later rows that use the same target are flagged. The
					// first row keeps its target without an error.
					if (targetMappings.Contains(map.TargetField.K2Field.Text))
					{
						this.FormsWizard.Host.ShowK2Error(map.TargetField.K2TextBox, Strings.errDuplicateTargetControl);
						result = false;
					}
					else
					{
						targetMappings.Add(map.TargetField.K2Field.Text);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Adds a new binding
		/// </summary>
		/// <param name="sender">Add button</param>
		/// <param name="e">Routed Event</param>
		private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Add(new MappingModel(true, this, true));
		}

		/// <summary>
		/// Remove the selected binding
		/// </summary>
		/// <param name="sender">Remove button</param>
		/// <param name="e">Routed Event</param>
		private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Exclamation, Strings.strWarning, Strings.strRemoveMapping, ModalWindowButtonTypes.Ok, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Ok)
			{
				// Selected items are copied first because removing rows while enumerating
				// SelectedItems would change that collection during the loop.
				System.Collections.IList mappings = new List<MappingModel>();
				foreach (MappingModel item in this.lstBindings.SelectedItems)
				{
					mappings.Add(item);
				}

				foreach (MappingModel item in mappings)
				{
					this.Remove(item);
				}
			}
		}

		/// <summary>
		/// Remove all bindings
		/// </summary>
		/// <param name="sender">Remove All button</param>
		/// <param name="e">Routed Event</param>
		private void btnRemoveAll_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Exclamation, Strings.strWarning, Strings.strRemoveAllMappings, ModalWindowButtonTypes.Ok, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Ok)
			{
				System.Collections.IList mappings = new List<MappingModel>();
				foreach (MappingModel item in this.lstBindings.Items)
				{
					// Disabled rows, such as the item reference row, are kept.
					if (!item.IsEnabled)
					{
						continue;
					}

					mappings.Add(item);
				}

				foreach (MappingModel item in mappings)
				{
					this.Remove(item);
				}
			}
		}

		/// <summary>
		/// Enables/Disables the Mapping buttons
		/// </summary>
		/// <param name="sender">Mapping list view</param>
		/// <param name="e">Selection Changed</param>
		private void lstBindings_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Disabled rows cannot stay selected. Clearing the index raises this handler again
			// with no selection, which then disables Remove.
			if (this.lstBindings.SelectedItem is MappingModel && !(this.lstBindings.SelectedItem as MappingModel).IsEnabled)
			{
				this.lstBindings.SelectedIndex = -1;
			}

			this.btnRemove.IsEnabled = !(this.lstBindings.SelectedIndex == -1);
		}

		/// <summary>
		/// Adds a new mapping to the wizard
		/// </summary>
		/// <param name="mapping">Mapping to add</param>
		protected virtual void Add(MappingModel mapping)
		{
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			formsWizard.LoadActionResults.Add(mapping);
		}

		/// <summary>
		/// Remove a mapping from the wizard
		/// </summary>
		/// <param name="mapping">Mapping to remove</param>
		protected virtual void Remove(MappingModel mapping)
		{
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			formsWizard.LoadActionResults.Remove(mapping);
		}

		/// <summary>
		/// Removes all bindings from the wizard
		/// </summary>
		protected virtual void RemoveAll()
		{
			var formsWizard = (IFormsClientEventWizard)this.FormsWizard;
			formsWizard.LoadActionResults.Clear();
		}
	}
}
