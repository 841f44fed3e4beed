/*
 * Provides a wizard page that sets a K2Field either to one of a fixed list of strings or to field
 * parts chosen through a context browser, all in one combo box. The constructor fills the list and
 * preselects the entry matching the field's stored value. OnValidate then writes the choice back
 * into the same field instance that ReturnValue returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent {
	/// <summary>
	/// Interaction logic for DropDown.xaml
	/// </summary>
	public partial class DropDown : WizardPage {

		IWizardHostService _wizardHost;

		private K2Field _singleValue;

		private bool _allowsFillInValue = false;

		public K2Field ReturnValue {
			get { return _singleValue; }
		}

		public bool AllowsFillInValue {
			get { return _allowsFillInValue; }
			set { _allowsFillInValue = value; }
		}

		public DropDown(IWizardHostService wizardHost, K2Field singleValue, string textBoxHeading, string[] itemsList) {
			_wizardHost = wizardHost;
			_singleValue = singleValue;
			InitializeComponent();
			txbHeading.Text = textBoxHeading;
			cboItems.Items.Clear();
			// Each string becomes a one-part value-type field, so item indexes follow itemsList
			// order.
			foreach (string value in itemsList) {
				cboItems.AddField(new K2Field(new K2FieldPart[] { new SourceCode.Workflow.Design.ValueTypePart(value) }));
			}
			// An empty field gets a fresh field under the same parent, and field references are
			// shown as they are. A stored value-type text is matched against the items by
			// design-time value. If nothing matches, the first item is selected: for items "A","B"
			// and stored "C", index 0 ("A") is chosen.
			if (singleValue.Parts.Count.Equals(0)) {
				cboItems.K2Field = new K2Field(singleValue.Parent);
			} else if (SourceCode.Workflow.Wizards.SharePoint.Common.K2FieldAssist.IsValueTypePart(singleValue.Parts[0])) {
				//null or empty value check
				if (!((K2FieldPart)singleValue).DesignTimeValue.Equals("")) {
					for (int index = 0; index < cboItems.Items.Count; index++) {
						if (((K2FieldPart)cboItems.FieldItems[index]).DesignTimeValue.Equals(((K2FieldPart)singleValue).DesignTimeValue)) {
							cboItems.SelectedIndex = index;
							break;
						}
					}
					if (cboItems.SelectedIndex.Equals(-1)) {
						cboItems.SelectedIndex = 0;
					}
				}
			} else {
				cboItems.K2Field = singleValue;
			}
			cboItems.AllowUserInput = false;
			this.Loaded += new RoutedEventHandler(SingleTextBox_Loaded);
		}

		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
		}

		/// <summary>
		/// Fails only when no item is selected and no field parts are present.
		/// </summary>
		protected override bool OnValidate() {
			if (cboItems.SelectedIndex.Equals(-1)) {
				if (cboItems.K2Field.Parts.Count.Equals(0)) {
					ShowK2Error(cboItems, SPSharedResources.errorSelectValue);
					return false;
				}
			}
			// Field parts in the combo take priority over the selection. When there are none, the
			// selected item's ToString text is stored as a value-type part.
			var fieldParts = cboItems.K2Field.Parts.ToArray();
			_singleValue.Parts.Clear();
			if (fieldParts.Length.Equals(0)) {
				_singleValue.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(cboItems.SelectedItem.ToString()));
			} else {
				_singleValue.Parts.AddRange(fieldParts);
			}
			HideK2Error(cboItems);
			return true;
		}

		protected override void Dispose(bool disposing) {
			_wizardHost = null;
			if (disposing) {
				this.Loaded -= new RoutedEventHandler(SingleTextBox_Loaded);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Links the context browser button, marks the combo as required and passes it the host's
		/// service provider when available.
		/// </summary>
		private void SingleTextBox_Loaded(object sender, RoutedEventArgs e) {
			cboItems.ContextBrowserButton = cmdContextButtonItems;
			cboItems.IsRequired = true;
			cboItems.CollapseRequiredVisualSpace = true;
			if (_wizardHost != null && _wizardHost.ServiceProvider != null) {
				cboItems.PluginContext = _wizardHost.ServiceProvider;
			}
			this.PageHelpIndex = "0";
			cboItems.Focus();
		}
	}
}
