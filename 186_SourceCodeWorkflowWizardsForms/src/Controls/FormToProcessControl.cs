/*
 * Lets the user add and remove the data-field mappings shown in lstBindings, with column headers
 * and button labels and icons taken from localized resources. Add passes a new MappingModel to the
 * virtual Add. Both removal buttons first ask for a Yes/No confirmation, copy the target mappings
 * into a separate list and then pass each one to the virtual Remove. Selecting a disabled mapping
 * clears the selection, and the Remove button is enabled only while a row is selected.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;

using SourceCode.Forms.Authoring;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public partial class FormToProcessControl : BaseControl
    {
        public FormToProcessControl() : base()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(
            object sender,
            RoutedEventArgs e)
        {
            Add(new MappingModel(false, this, true));
        }

        private void btnRemove_Click(
            object sender,
            RoutedEventArgs e)
        {
            if (WizardHost.ModalWindow.ShowMessage(
                ModalWindowIconTypes.Warning,
                Strings.strWarning,
                Strings.strRemoveMapping,
                ModalWindowButtonTypes.Yes,
                ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                // The targets are copied out first so that removing a mapping cannot change
                // SelectedItems while it is still being enumerated.
                IList items = new List<MappingModel>();
                foreach (MappingModel item in this.lstBindings.SelectedItems)
                {
                    items.Add(item);
                }
                foreach (MappingModel item in items)
                {
                    Remove(item);
                }
            }
        }

        private void btnRemoveAll_Click(
            object sender,
            RoutedEventArgs e)
        {
            if (WizardHost.ModalWindow.ShowMessage(
                ModalWindowIconTypes.Warning,
                Strings.strWarning,
                Strings.strRemoveAllMappings,
                ModalWindowButtonTypes.Yes,
                ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                // Same copy-then-remove pattern as btnRemove_Click, applied to every row rather
                // than only the selected ones.
                IList items = new List<MappingModel>();
                foreach (MappingModel item in this.lstBindings.Items)
                {
                    // Disabled mappings are skipped, so they stay in the list after Remove All.
                    if (item.IsEnabled)
                    {
                        items.Add(item);
                    }
                }
                foreach (MappingModel item in items)
                {
                    Remove(item);
                }
            }
        }

        private void lstBindings_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // A disabled mapping cannot stay selected. Setting SelectedIndex to -1 clears the
            // selection, and the next line then disables the Remove button.
            if (this.lstBindings.SelectedItem is MappingModel &&
                !(this.lstBindings.SelectedItem as MappingModel).IsEnabled)
            {
                this.lstBindings.SelectedIndex = -1;
            }
            // Runs on every selection change, including the one caused by clearing the selection
            // above.
            this.btnRemove.IsEnabled = this.lstBindings.SelectedIndex != -1;
        }

        protected override void InitializeResources()
        {
            this.colDestProcDataField.Header = Strings.colDestProcDataField;
            this.colValueFormField.Header = Strings.colValueFormField;
            // Each button's content is its localized text paired with its icon.
            this.btnAdd.SetContent(Strings.btnAdd, GetImage(Images.Add));
            this.btnRemove.SetContent(Strings.btnRemove, GetImage(Images.Remove));
            this.btnRemoveAll.SetContent(Strings.btnRemoveAll, GetImage(Images.RemoveAll));
        }

        protected virtual void Add(
            MappingModel mapping)
        { }

        protected virtual void Remove(
            MappingModel mapping)
        { }

        protected virtual void RemoveAll()
        { }
    }
}
