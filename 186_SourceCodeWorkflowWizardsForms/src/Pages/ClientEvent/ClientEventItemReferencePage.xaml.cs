/*
 * Lets the user link a client event to an item reference whose SmartObject sits behind one of the
 * form's views, and stores that link as a mapping in the wizard data. OnActivate groups the
 * wizard's view instances by SmartObject name, lists only item references on those SmartObjects,
 * and decides the checkbox state from the stored mapping and the client event's UseItemReference.
 * Picking an item reference rebuilds the view list and reselects the view saved earlier.
 * OnDeactivate turns the chosen item reference and view into a WorkflowMapping, or clears it, and
 * sets UseItemReference to Yes or No.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Forms.Client;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for ClientEventItemReferencePage.xaml
    /// </summary>
    public partial class ClientEventItemReferencePage : ClientEventWizardPageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEventItemReferencePage"/> class.
        /// </summary>
        public ClientEventItemReferencePage() : base()
        {
            // Only loads the XAML; unlike the other constructor it does not attach the checkbox
            // Click handler.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEventItemReferencePage"/> class.
        /// </summary>
        /// <param name="clientEventItem">The client event item.</param>
        /// <param name="formsWizard">The forms wizard.</param>
        internal ClientEventItemReferencePage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            this.InitializeComponent();

            // Click fires for user clicks only, not when IsChecked is set in code, so OnActivate
            // calls UpdateCheckBoxesState itself after changing the checkbox.
            this.chkUseItemRef.Click += new RoutedEventHandler(this.chkUseItemRef_Click);
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the Wizard Page is displayed to the user.
        /// </para>
        /// <para>
        /// By default this method does nothing, but it can be overriden by IFormsWizard providers to implement any necessary
        /// initialization routines.
        /// </para>
        /// </summary>
        /// <returns>Return true if the page should be displayed, otherwise false to skip to the next page.</returns>
        protected override bool OnActivate()
        {
            // reset dependant wizard data
            this.ClientEventWizard.ItemReferences.Clear();

            // The mapping written by an earlier OnDeactivate, or null if none was stored or the
            // checkbox was left unchecked.
            WorkflowMapping itemRefMapping = this.ClientEventWizard.WizardData.ItemReferenceMapping;

            // Both dictionaries are keyed by SmartObject name. If two views are bound to a
            // "Customer" SmartObject, soNames keeps one entry and soViewInstances["Customer"]
            // holds both instances.
            Dictionary<string, SourceCode.SmartObjects.Client.SmartObject> soNames = new Dictionary<string, SourceCode.SmartObjects.Client.SmartObject>();
            Dictionary<string, List<ViewInstance>> soViewInstances = new Dictionary<string, List<ViewInstance>>();
            foreach (ViewInstance inst in this.ClientEventWizard.ViewSourceLookup.ViewInstances)
            {
                // Instances without a view source ID are skipped; new Guid throws if SourceID is
                // not in GUID format.
                if (inst.View != null && inst.View.Source != null && !string.IsNullOrEmpty(inst.View.Source.SourceID))
                {
                    Guid viewSourceID = new Guid(inst.View.Source.SourceID);
                    SourceCode.SmartObjects.Client.SmartObject so = this.ClientEventWizard.GetSmartObject(viewSourceID);
                    if (!soNames.ContainsKey(so.Name))
                    {
                        soNames.Add(so.Name, so);
                    }
                    // Filled in the same pass as soNames, so every key in soNames also exists
                    // here; the later lookup by ObjectName depends on this.
                    if (!soViewInstances.ContainsKey(so.Name))
                    {
                        soViewInstances.Add(so.Name, new List<ViewInstance>());
                    }

                    soViewInstances[so.Name].Add(inst);
                }
            }

            // Get ItemReference List based on the available Source
            if (this.ClientEventWizard.ViewSourceLookup.ItemReferenceManager != null)
            {
                // Once one item reference is matched to a view, later item references skip the
                // view search, so the checkbox is set at most once per activation.
                bool foundSet = false;
                foreach (ItemReferences.Base.ItemReference item in this.ClientEventWizard.ViewSourceLookup.ItemReferenceManager.GetSmartObjectItemReferences())
                {
                    SOSettings soSettings = new SOSettings(item);
                    // Only item references whose method's SmartObject is behind at least one view
                    // on the form go into the drop-down.
                    if (soNames.ContainsKey(soSettings.Method.ObjectName))
                    {
                        // this is a valid source of ItemRef, add it to the drop down
                        this.ClientEventWizard.ItemReferences.Add(new ItemReferenceModel(Guid.NewGuid(), item));

                        // True when ClientEventWizard is not a Wizard at all, or when it is one
                        // whose status is FinishButtonPressed.
                        bool isWizard = (!(this.ClientEventWizard is Wizard) || ((Wizard)this.ClientEventWizard).Status == SourceCode.Framework.WizardStatus.FinishButtonPressed);
                        // When usage is No, the checkbox is left as it was and the block at the
                        // end of this branch is skipped as well.
                        if (this.ClientEventItem.UseItemReference != ItemReferenceUsage.No)
                        {
                            // With no stored mapping and isWizard true the box is unchecked;
                            // otherwise the views are searched for a match.
                            if (itemRefMapping == null && isWizard)
                            {
                                this.chkUseItemRef.IsChecked = false;
                            }
                            else
                            {
                                if (!foundSet)
                                {
                                    foreach (ViewInstance inst in soViewInstances[soSettings.Method.ObjectName])
                                    {
                                        // A match needs a list view with a "list" method or an
                                        // item view with a "read" method, compared
                                        // case-insensitively. For example, an item reference on a
                                        // method of type "Read" plus an item view on the same
                                        // SmartObject checks the box.
                                        if ((inst.View.Type == ViewType.List && soSettings.Method.MethodType.ToLower() == "list")
                                            || (inst.View.Type == ViewType.Item && soSettings.Method.MethodType.ToLower() == "read"))
                                        {
                                            this.chkUseItemRef.IsChecked = true;
                                            foundSet = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (this.ClientEventItem.UseItemReference != ItemReferenceUsage.No)
                {
                    // If no item reference matched, ConfigureControls disables and unchecks
                    // everything and shows msgNoItemReferences.
                    this.ConfigureControls(this.ClientEventWizard.ItemReferences.Count > 0);
                    // Reselects the item reference saved earlier, using the display name that
                    // OnDeactivate stored in the FormsItemReferencePart.
                    if (itemRefMapping != null && !K2Field.IsNullOrEmpty(itemRefMapping.Source) && itemRefMapping.Source.Parts[0] is FormsItemReferencePart)
                    {
                        FormsItemReferencePart irPart = itemRefMapping.Source.Parts[0] as FormsItemReferencePart;
                        this.cboItemRef.SelectedValue = irPart.DisplayName;
                    }

                    // Falls back to the first item when nothing was stored or the stored name
                    // matched no item.
                    if (this.cboItemRef.HasItems && this.cboItemRef.SelectedIndex == -1)
                    {
                        this.cboItemRef.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                // Without an item reference manager the drop-down stays empty and the checkbox
                // cannot be used.
                this.chkUseItemRef.IsEnabled = false;
            }

            // Brings the combo boxes in line with the checkbox, since the changes made above do
            // not raise Click.
            this.UpdateCheckBoxesState();

            return base.OnActivate();
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the Wizard Page is no longer displayed to the user.
        /// </para>
        /// <para>
        /// By default this method does nothing, but it can be overriden by IFormsWizard providers to implement any necessary
        /// cleanup routines.
        /// </para>
        /// </summary>
        /// <returns>Return true if the page should be deactivated, otherwise return false to prevent completion.</returns>
        protected override bool OnDeactivate()
        {
            IWizardData data = this.FormsWizard.WizardData;
            // IsChecked is nullable; null is treated as unchecked.
            if (this.chkUseItemRef.IsChecked.HasValue && this.chkUseItemRef.IsChecked.Value)
            {
                ItemReferenceModel selectedItemRef = (ItemReferenceModel)cboItemRef.SelectedItem;
                if (selectedItemRef != null)
                {
                    SOSettings selectedItemSetting = new SOSettings(selectedItemRef.ItemReference);

                    // Releases the previous mapping; a new one is built below only if a view is
                    // also selected.
                    if (data.ItemReferenceMapping != null)
                    {
                        data.ItemReferenceMapping.Dispose();
                    }

                    ViewInstanceModel selectedView = (ViewInstanceModel)cboView.SelectedItem;
                    if (selectedView != null)
                    {
                        View viewSelected = selectedView.ViewInstance.View;
                        // The source part records the item reference name, display name,
                        // SmartObject name and method name. The target part records the view's
                        // source name and GUID, the view name, display name and GUID, and the
                        // instance GUID. OnActivate and cboItemRef_SelectionChanged read the
                        // display name and instance GUID back to restore both selections.
                        data.ItemReferenceMapping = new WorkflowMapping();
                        data.ItemReferenceMapping.Source = new K2Field(new FormsItemReferencePart(selectedItemRef.ItemReference.Name,
                                                                                                    selectedItemRef.DisplayName,
                                                                                                    selectedItemSetting.Method.ObjectName,
                                                                                                    selectedItemSetting.Method.MethodName));
                        data.ItemReferenceMapping.Target = new K2Field(new ViewSourcePart(viewSelected.Source.Name,
                                                                                            viewSelected.Source.Guid,
                                                                                            viewSelected.Name,
                                                                                            viewSelected.DisplayName,
                                                                                            viewSelected.Guid,
                                                                                            selectedView.ViewInstance.Guid));
                    }
                }
            }
            else
            {
                // Clearing the mapping means the next OnActivate finds null here.
                data.ItemReferenceMapping = null;
            }

            // Usage always ends up Yes or No after leaving the page. Once it is No, later
            // activations skip the checkbox logic and ConfigureControls.
            this.ClientEventItem.UseItemReference = (this.chkUseItemRef.IsChecked.Value) ? ItemReferenceUsage.Yes : ItemReferenceUsage.No;

            return base.OnDeactivate();
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the page is requested to validate data.
        /// </para>
        /// <para>
        /// By default this method returns true, but it can be overriden by IFormsWizard providers to implement any necessary
        /// validation routines.
        /// </para>
        /// </summary>
        /// <returns>Return false to prevent navigation or completion.</returns>
        protected override bool OnValidate()
        {
            // Only enabled combo boxes need a selection, so an unchecked checkbox passes. Both are
            // checked so that both errors can be shown at once.
            bool valid = true;
            if (this.cboItemRef.IsEnabled && this.cboItemRef.SelectedItem == null)
            {
                this.Wizard.Host.ShowK2Error(this.cboItemRef, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                valid = false;
            }

            if (this.cboView.IsEnabled && this.cboView.SelectedItem == null)
            {
                this.Wizard.Host.ShowK2Error(this.cboView, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                valid = false;
            }

            // The non-short-circuit & makes base validation run even when this page's own checks
            // failed.
            return base.OnValidate() & valid;
        }

        /// <summary>
        /// True enables the panel, combo boxes and labels at full opacity and hides the message.
        /// False dims them to half opacity, disables them, clears both selections, shows
        /// msgNoItemReferences and unchecks the box.
        /// </summary>
        private void ConfigureControls(bool hasItemReferences)
        {
            if (hasItemReferences)
            {
                this.pnlUseItemRef.IsEnabled = true;
                this.pnlUseItemRef.Opacity = 1.0;
                this.lblDisplayMessage.Visibility = System.Windows.Visibility.Collapsed;
                this.cboView.IsEnabled = true;
                this.cboItemRef.IsEnabled = true;
                this.lblView.IsEnabled = true;
                this.lblItemReference.IsEnabled = true;
                this.lblView.Opacity = 1.0;
                this.lblItemReference.Opacity = 1.0;
            }
            else
            {
                this.pnlUseItemRef.IsEnabled = false;
                this.pnlUseItemRef.Opacity = .5;
                this.lblDisplayMessage.Visibility = Visibility.Visible;
                this.lblDisplayMessage.Content = Wizards.Forms.Resources.Strings.msgNoItemReferences;
                this.cboView.IsEnabled = false;
                this.cboView.SelectedIndex = -1;
                this.cboItemRef.IsEnabled = false;
                this.cboItemRef.SelectedIndex = -1;
                this.lblView.IsEnabled = false;
                this.lblItemReference.IsEnabled = false;
                this.lblView.Opacity = .5;
                this.lblItemReference.Opacity = .5;
                this.chkUseItemRef.IsChecked = false;
            }
        }

        /// <summary>
        /// The two combo boxes are enabled only while the checkbox is checked; null counts as
        /// unchecked.
        /// </summary>
        private void UpdateCheckBoxesState()
        {
            bool enable = this.chkUseItemRef.IsChecked.HasValue && this.chkUseItemRef.IsChecked.Value;
            this.cboItemRef.IsEnabled = enable;
            this.cboView.IsEnabled = enable;
        }

        private void chkUseItemRef_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateCheckBoxesState();
        }

        private void cboItemRef_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing while the item reference list is empty, for example right after
            // OnActivate clears it.
            if (this.ClientEventWizard.ItemReferences.Count > 0)
            {
                WorkflowMapping itemRefMapping = this.ClientEventWizard.WizardData.ItemReferenceMapping;
                if (this.cboItemRef.SelectedItem != null)
                {
                    SOSettings soSettings = new SOSettings(((ItemReferenceModel)this.cboItemRef.SelectedItem).ItemReference);
                    // Rebuilds ClientEventWizard.ViewInstances from the selected item reference's
                    // settings before any view is reselected.
                    this.ClientEventWizard.ViewInstances.Init(this.ClientEventWizard, soSettings);

                    if (this.ClientEventWizard.ViewInstances.Count > 0)
                    {
                        // Restores the saved view only when the mapping target is exactly one
                        // ViewSourcePart, matching on its instance GUID.
                        if (itemRefMapping != null
                            && itemRefMapping.Target != null && itemRefMapping.Target.Parts.Count == 1
                            && itemRefMapping.Target.Parts[0] is ViewSourcePart)
                        {
                            ViewSourcePart viewPart = itemRefMapping.Target.Parts[0] as ViewSourcePart;
                            this.cboView.SelectedValue = viewPart.InstanceID;
                        }

                        // Falls back to the first view when no saved view matched.
                        if (this.cboView.HasItems && this.cboView.SelectedIndex == -1)
                        {
                            this.cboView.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // With no item reference selected, the view selection is cleared as well.
                    this.cboView.SelectedIndex = -1;
                }
            }
        }
    }
}
