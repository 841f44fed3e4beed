/*
 * Lets the user pick which properties of an association are bound, from a list view of its
 * properties and three ribbon actions: assign, remove one binding, or remove all. A property
 * counts as bound when its BindingProperty string is neither null nor empty; clearing a binding
 * sets it to an empty string. Assigning opens a modal BindingCanvas for the selected property, and
 * the ribbon items' enabled states are recomputed after every change. The page only validates when
 * at least one property of the association is bound.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

using sWindow = System.Windows.Window;
using sButton = System.Windows.Controls.Button;
using sDataGrid = System.Windows.Controls.DataGrid;
using sTextBox = System.Windows.Controls.TextBox;
using sRibbon = SourceCode.Workflow.WizardFramework.Controls.K2Ribbon;
using sRibbonSeperator = SourceCode.Workflow.WizardFramework.Controls.K2RibbonSeperator;
using sRibbonItem = SourceCode.Workflow.WizardFramework.Controls.K2RibbonItem;
using Microsoft.Win32;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for AssociationsBindingsPage.xaml
    /// </summary>
    public partial class AssociationsBindingsPage : WizardPage
    {
        # region Fields

        /// <summary>
        /// The association whose properties are listed; the ribbon actions, the enabled-state
        /// refresh and validation all read or change its AssociationProperties.
        /// </summary>
        private Association _processAssociation;

        /// <summary>
        /// Created in InitializeRibbon and released in DisposeRibbon; the selection and click
        /// handlers dereference these without null checks.
        /// </summary>
        private K2RibbonItem removeRibbonItem;
        private K2RibbonItem removeAllRibbonItem;

        private Process _process;

        private K2RibbonItem assignRibbonItem;
        /// <summary>
        /// Holds the binding dialog's canvas only while AssignBinding runs; the finally block
        /// resets it to null.
        /// </summary>
        private BindingCanvas bindingCanvas;
        #endregion

        #region Constructors and Destructors

        ///<summary>
        /// Creates a new instance of the AssociationsBindingsPage.
        ///</summary>
        public AssociationsBindingsPage(Association processAssociation, Process process)
        {
            // Stored before InitializeComponent so the association is already set for
            // initialization code, such as UpdateRemoveAllVisibility, which enumerates its
            // properties.
            _processAssociation = processAssociation;
            _process = process;

            this.InitializeComponent();

            this.PageHelpIndex = "23003";
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // A failure while loading resources or building the ribbon is shown as an error
            // message over the host window instead of escaping the page.
            try
            {
                base.OnInitialized(e);

                Enabled = true;

                Common.InitializeResources(this);
                InitializeRibbon();

            }
            catch (Exception exception)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, exception.Message);

            }
        }

        /// <summary>
        /// Releases the ribbon items
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Ribbon items are released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                DisposeRibbon();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// On Activate
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Activation never blocks; the page becomes its own DataContext only when a wizard
            // host is present.
            if (Wizard.Host != null)
            {
                DataContext = this;
            }
            return true;
        }

        protected override void OnAfterPageDisplayed()
        {
            base.OnAfterPageDisplayed();
            // The list view is bound to the association each time the page is displayed.
            InitializeListView();
        }

        private void InitializeListView()
        {
            lvProcessAssociations.DataContext = _processAssociation;
        }

        /// <summary>
        /// The order of the Add calls sets the ribbon order: Assign, separator, Remove, separator,
        /// Remove All. Assign and Remove start disabled until a selection exists; Remove All is
        /// enabled at once if any property is already bound.
        /// </summary>
        private void InitializeRibbon()
        {
            assignRibbonItem = new K2RibbonItem();
            assignRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblRibbonItem_Assign, Common.GetImage(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.Add));
            assignRibbonItem.Click += AssignRibbonItem_Click;
            assignRibbonItem.IsEnabled = false;
            actionRibbon.Items.Add(assignRibbonItem);
            actionRibbon.Items.Add(new K2RibbonSeperator());

            removeRibbonItem = new K2RibbonItem();
            removeRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblRibbonItem_Remove, Common.GetImage(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.Remove));
            removeRibbonItem.Click += RemoveRibbonItem_Click;
            removeRibbonItem.IsEnabled = false;
            actionRibbon.Items.Add(removeRibbonItem);
            actionRibbon.Items.Add(new K2RibbonSeperator());

            removeAllRibbonItem = new K2RibbonItem();
            removeAllRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblRibbonItem_RemoveAll, Common.GetImage(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.RemoveAll));
            removeAllRibbonItem.Click += RemoveAllRibbonItem_Click;
            UpdateRemoveAllVisibility();
            actionRibbon.Items.Add(removeAllRibbonItem);
        }

        private void DisposeRibbon()
        {
            // For each item the click handler is detached, the item is disposed and removed from
            // the ribbon, and the field is nulled, so a second call skips it.
            if (assignRibbonItem != null)
            {
                assignRibbonItem.Click -= AssignRibbonItem_Click;
                assignRibbonItem.Dispose();
                if (actionRibbon != null)
                {
                    actionRibbon.Items.Remove(assignRibbonItem);
                }
                assignRibbonItem = null;
            }

            if (removeRibbonItem != null)
            {
                removeRibbonItem.Click -= RemoveRibbonItem_Click;
                removeRibbonItem.Dispose();
                if (actionRibbon != null)
                {
                    actionRibbon.Items.Remove(removeRibbonItem);
                }
                removeRibbonItem = null;
            }

            if (removeAllRibbonItem != null)
            {
                removeAllRibbonItem.Click -= RemoveAllRibbonItem_Click;
                removeAllRibbonItem.Dispose();
                if (actionRibbon != null)
                {
                    actionRibbon.Items.Remove(removeAllRibbonItem);
                }
                removeAllRibbonItem = null;
            }

            // Clearing the ribbon also removes the separators, which have no fields of their own.
            if (actionRibbon != null)
            {
                actionRibbon.Items.Clear();
                actionRibbon = null;
            }
        }

        private void AssignBinding()
        {
            // With no selection, an Assign click or a double-click does nothing.
            if (lvProcessAssociations.SelectedItem != null)
            {
                try
                {
                    AssociationProperty currentSelectedProperty = lvProcessAssociations.SelectedItem as AssociationProperty;
                    bindingCanvas = new BindingCanvas(currentSelectedProperty, _processAssociation);
                    // The using block disposes the modal window when it ends; the window takes its
                    // size from the canvas's Width and Height.
                    using (IModalWindow window = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, bindingCanvas, new System.Windows.Size(bindingCanvas.Width, bindingCanvas.Height), false))
                    {
                        // The title is the lblMapTitle format string filled with the name of the
                        // selected property's process data field.
                        bindingCanvas.PopupTitleString = String.Format(global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblMapTitle, currentSelectedProperty.ProcessDataField.Name);
                        bindingCanvas.CanvasModalWindow = window;
                        window.SetTitle(bindingCanvas.PopupTitleString);
                        window.CreateButtonArea(true);
                        window.ShowButton(ModalWindowButtonTypes.Ok);
                        window.ShowButton(ModalWindowButtonTypes.Cancel);
                        window.HideButton(ModalWindowButtonTypes.Help);
                        window.Show();
                        // The button states are refreshed after Show returns, because the dialog
                        // may have changed a binding.
                        UpdateRemoveAllVisibility();
                    }
                }
                finally
                {
                    // Runs even when opening the dialog throws, so no stale canvas is left behind.
                    bindingCanvas = null;
                }
            }

        }

        private void AssignRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            AssignBinding();
        }

        private void RemoveRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            if (lvProcessAssociations.SelectedItem != null)
            {
                AssociationProperty currentSelectedProperty = lvProcessAssociations.SelectedItem as AssociationProperty;
                // An empty string marks the property as unbound for UpdateRemoveVisibility,
                // UpdateRemoveAllVisibility and OnValidate.
                currentSelectedProperty.BindingProperty = string.Empty;

                UpdateRemoveAllVisibility();
            }
        }

        private void RemoveAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Clears every binding; the refresh that follows then disables Remove All and, if a
            // property is selected, Remove as well.
            foreach (AssociationProperty property in _processAssociation.AssociationProperties)
            {
                property.BindingProperty = String.Empty;
            }

            UpdateRemoveAllVisibility();
        }

        private void lvProcessAssociations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvProcessAssociations.SelectedItem != null)
            {
                // Assign is enabled exactly when something is selected.
                assignRibbonItem.IsEnabled = true;
            }
            else
            {
                assignRibbonItem.IsEnabled = false;
            }

            // Whether Remove is enabled depends on the newly selected property's binding.
            UpdateRemoveVisibility();
        }

        private void lvProcessAssociations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AssignBinding();
        }

        #endregion

        #region Methods

        protected override bool OnValidate()
        {
            // With no association the binding check is skipped and only the base validation
            // applies.
            if (_processAssociation != null)
            {
                bool validationMet = false;

                // Example: bindings "", null and "Field1" give valid, because the loop stops at
                // the third property; with all empty, or with no properties at all, the page is
                // invalid.
                foreach (AssociationProperty property in _processAssociation.AssociationProperties)
                {
                    // if there is any associated property, this is valid
                    if (!string.IsNullOrEmpty(property.BindingProperty))
                    {
                        validationMet = true;
                        break;
                    }
                }

                if (!validationMet)
                {
                    // The error is attached to the list view, and false is returned without
                    // calling the base validation.
                    ShowK2Error(lvProcessAssociations, global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblAtLeastOneProperty);
                    return false;
                }

            }

            return base.OnValidate();
        }

        private void UpdateRemoveVisibility()
        {
            // When nothing is selected, Remove keeps whatever enabled state it had before.
            if (lvProcessAssociations.SelectedItem is AssociationProperty)
            {
                AssociationProperty currentSelectedProperty = lvProcessAssociations.SelectedItem as AssociationProperty;

                if (string.IsNullOrEmpty(currentSelectedProperty.BindingProperty))
                {
                    removeRibbonItem.IsEnabled = false;
                }
                else
                {
                    removeRibbonItem.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Refreshes Remove first, then sets Remove All to true only if some property has a
        /// non-empty binding, and to false when there are no properties.
        /// </summary>
        private void UpdateRemoveAllVisibility()
        {
            UpdateRemoveVisibility();

            bool bRemoveAllEnabled = false;

            foreach (AssociationProperty property in _processAssociation.AssociationProperties)
            {
                if (!string.IsNullOrEmpty(property.BindingProperty))
                {
                    bRemoveAllEnabled = true;
                    break;
                }
            }

            removeAllRibbonItem.IsEnabled = bRemoveAllEnabled;
        }
        #endregion


    }
}
