/*
 * Lets the user pick what an escalation does when it fires: a default, email, redirect,
 * go-to-activity or expire-activity action. The constructor builds a five-item selector in a fixed
 * order and hides items that do not fit the escalation's parent or the code-editing licence
 * feature. Every other method addresses those items by index 0 to 4, so that order is shared
 * state. Each activation selects the item matching the escalation's current Action. Validation
 * requires a selection and then writes a new action object only when the chosen type differs from
 * the existing one, so an unchanged choice keeps its configured action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Escalations;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Workflow.EventProcesses;
using SourceCode.Workflow.EventProcesses.EventProcessItems;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using sccCollections = System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using System.Windows.Interop;

namespace SourceCode.Workflow.Wizards.Escalations
{
    public partial class EscalationActionPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Enums
        /// <summary>
        /// These values are stored in each selector item's Tag and read back by SaveData and
        /// SelectedType; None is never assigned to an item and only signals that nothing is
        /// selected.
        /// </summary>
        public enum EscalationActionType
        {
            None,
            Default,
            Email,
            Redirect,
            GotoActivity,
            ExpireActivity,
        }
        #endregion

        #region Instance Variables
        /// <summary>
        /// Created once by InitializeActionSelector; Items[0] to Items[4] hold Default, Email,
        /// Redirect, GotoActivity and ExpireActivity in that order, and LoadData and
        /// ToggleActionVisibility rely on it.
        /// </summary>
        public K2ActionSelector actionSelector;
        #endregion

        #region Constructors
        public EscalationActionPage(SourceCode.Workflow.Authoring.Escalation escalation)
            : base(escalation)
        {
            // The XAML parts must exist first, since InitializeActionSelector adds the selector to
            // gridActionSelector, and ToggleActionVisibility needs the items that method creates.
            this.InitializeComponent();
            this.InitializeResources();
            this.InitializeActionSelector();
            this.ToggleActionVisibility();

            //page help index
            this.PageHelpIndex = "38003";
        }
        #endregion

        #region Methods
        protected override bool OnActivate()
        {
            // Reselects the item for the stored action each time the page is shown, so an action
            // set elsewhere in the wizard is reflected here.
            this.LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            // Nothing is saved when leaving the page; the chosen action is written only through
            // OnValidate.
            return true;
        }

        protected override bool OnValidate()
        {
            // SaveData runs only after a selection is confirmed, because it casts the selected
            // item's Tag without a null check.
            if (this.ValidData())
            {
                this.SaveData();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if  (this.actionSelector != null)
                {
                    // The selector is released and set to null, so a second Dispose call skips it.
                    this.actionSelector.Dispose();
                    this.actionSelector = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Helper Methods
        private void InitializeResources()
        {
            // Localization of titles/labels
            try
            {
                using (ResManager resmgr = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    resmgr.InitializeResources(this);
                }
            }
            catch (System.Exception ex)
            {
                // A localization failure is shown to the user instead of being thrown, so the page
                // is still constructed.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Clears all five selections, then sets the one whose index matches the runtime type of
        /// Action. A null Action selects item 0, just as a DefaultEscalationAction does; a stored
        /// RedirectEscalationAction leaves only Items[2] selected. The escalation is cast directly
        /// from DataObject here rather than read through EscItem.
        /// </summary>
        private void LoadData()
        {
            (this.actionSelector.Items[0] as K2ActionItem).IsSelected = false;
            (this.actionSelector.Items[1] as K2ActionItem).IsSelected = false;
            (this.actionSelector.Items[2] as K2ActionItem).IsSelected = false;
            (this.actionSelector.Items[3] as K2ActionItem).IsSelected = false;
            (this.actionSelector.Items[4] as K2ActionItem).IsSelected = false;

            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action == null)
            {
                (this.actionSelector.Items[0] as K2ActionItem).IsSelected = true;
            }
            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action is SourceCode.Workflow.Design.Escalations.Action.DefaultEscalationAction)
            {
                (this.actionSelector.Items[0] as K2ActionItem).IsSelected = true;
            }
            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action is SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction)
            {
                (this.actionSelector.Items[1] as K2ActionItem).IsSelected = true;
            }
            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action is SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction)
            {
                (this.actionSelector.Items[2] as K2ActionItem).IsSelected = true;
            }
            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action is SourceCode.Workflow.Design.Escalations.Action.GotoActivityEscalationAction)
            {
                (this.actionSelector.Items[3] as K2ActionItem).IsSelected = true;
            }
            if (((SourceCode.Workflow.Authoring.Escalation)this.DataObject).Action is SourceCode.Workflow.Design.Escalations.Action.ExpireActivityEscalationAction)
            {
                (this.actionSelector.Items[4] as K2ActionItem).IsSelected = true;
            }
        }

        /// <summary>
        /// Shows only the actions allowed for the escalation's parent: Process and StartActivity
        /// allow Default, Email and GotoActivity; Activity allows all five; Event allows Default
        /// and Email. The checks are separate ifs, so if a parent matched more than one type, the
        /// later block's settings would stand. The licence check runs last, so it collapses and
        /// disables the Default item whatever the parent is.
        /// </summary>
        private void ToggleActionVisibility()
        {
            if (this.EscItem.Parent is SourceCode.Workflow.Authoring.Process)
            {
                (this.actionSelector.Items[0] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[1] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Collapsed;
                (this.actionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[4] as K2ActionItem).Visibility = Visibility.Collapsed;
            }

            if (this.EscItem.Parent is SourceCode.Workflow.Authoring.StartActivity)
            {
                (this.actionSelector.Items[0] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[1] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Collapsed;
                (this.actionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[4] as K2ActionItem).Visibility = Visibility.Collapsed;
            }

            if (this.EscItem.Parent is SourceCode.Workflow.Authoring.Activity)
            {
                (this.actionSelector.Items[0] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[1] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[4] as K2ActionItem).Visibility = Visibility.Visible;
            }

            if (this.EscItem.Parent is SourceCode.Workflow.Authoring.Event)
            {
                (this.actionSelector.Items[0] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[1] as K2ActionItem).Visibility = Visibility.Visible;
                (this.actionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Collapsed;
                (this.actionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Collapsed;
                (this.actionSelector.Items[4] as K2ActionItem).Visibility = Visibility.Collapsed;
            }

            //disable default escalationion when code editing is disabled
            if (!SourceCode.Framework.K2LicenseProvider.IsFeatureEnabled("Allow Code Editing"))
            {
                (this.actionSelector.Items[0] as K2ActionItem).IsEnabled = false;
                (this.actionSelector.Items[0] as K2ActionItem).Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Fails only when no item is selected, and then shows the no-action error on the selector;
        /// otherwise any earlier error marker is cleared.
        /// </summary>
        private bool ValidData()
        {
            bool validationPassed = true;
            
            //validate for value
            if (this.actionSelector.SelectedItem == null)
            {
                validationPassed = false;
                ShowK2Error(this.actionSelector, Wizards.Escalations.Resources.Resource.errEscalationActionPage_NoActionSelected);
            }
            else
            {
                HideK2Error(this.actionSelector);
            }
            return validationPassed;
        }

        private void SaveData()
        {
            // The selected item's Tag holds its EscalationActionType. An existing action of the
            // same type is left untouched so its settings survive, and any other choice replaces
            // it with a freshly constructed action.
            switch ((EscalationActionPage.EscalationActionType)(((K2ActionItem)this.actionSelector.SelectedItem).Tag))
            {
                case EscalationActionPage.EscalationActionType.Default:
                    if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.DefaultEscalationAction)
                    {
                    }
                    else
                    {
                        this.EscItem.Action = new SourceCode.Workflow.Design.Escalations.Action.DefaultEscalationAction();
                    }
                    break;
                case EscalationActionPage.EscalationActionType.Email:

                        // Only a newly created email action gets RunAdvanceMode set, true when the
                        // wizard runs in Normal mode. The escalation property page is then told
                        // this value so it can show or hide its advanced pages.
                        if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction)
                        {
                        }
                        else
                        {
                            // To remove so I can overwrite
                            this.EscItem.Action = new SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction(2);
                            (this.EscItem.Action as SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction).RunAdvanceMode = (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Normal);

                            // The as-cast yields null when the entry is not an
                            // EscalationPropertyPage, and then the visibility update is skipped.
                            if (this.Wizard.Pages["pageEscalations"] as EscalationPropertyPage != null)
                            {
                                (this.Wizard.Pages["pageEscalations"] as EscalationPropertyPage).SetAdvancedModePagesVisibility((this.EscItem.Action as SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction).RunAdvanceMode);
                            }
                        }
                   break;
                case EscalationActionPage.EscalationActionType.Redirect:
                    if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction)
                    {
                    }
                    else
                    {
                        this.EscItem.Action = new SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction();
                    }
                    break;
                case EscalationActionPage.EscalationActionType.GotoActivity:
                    if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.GotoActivityEscalationAction)
                    {
                    }
                    else
                    {
                        this.EscItem.Action = new SourceCode.Workflow.Design.Escalations.Action.GotoActivityEscalationAction();
                    }
                    break;
                case EscalationActionPage.EscalationActionType.ExpireActivity:
                   if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.ExpireActivityEscalationAction)
                   {
                   }
                   else
                   {
                       this.EscItem.Action = new SourceCode.Workflow.Design.Escalations.Action.ExpireActivityEscalationAction();
                   }
                   break;
                // None, or any value without a case, leaves the action unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the selector only once; the Default item starts selected, and the order of the
        /// Add calls fixes the indices used throughout the page.
        /// </summary>
        private void InitializeActionSelector()
        {
            //Create the K2Wizard content 
            if (this.actionSelector == null)
            {
                this.actionSelector = new K2ActionSelector();

                K2ActionItem actionItem = null;

                actionItem = new K2ActionItem();
                actionItem.Text = Wizards.Escalations.Resources.Resource.actionitemEscalationActionPage_Default;
                actionItem.Tag = EscalationActionType.Default;
                actionItem.IsSelected = true;
                this.actionSelector.Items.Add(actionItem);
                
                actionItem = new K2ActionItem();
                actionItem.Text = Wizards.Escalations.Resources.Resource.actionitemEscalationActionPage_Email;
                actionItem.Tag = EscalationActionType.Email;
                this.actionSelector.Items.Add(actionItem);

                actionItem = new K2ActionItem();
                actionItem.Text = Wizards.Escalations.Resources.Resource.actionitemEscalationActionPage_Redirect;
                actionItem.Tag = EscalationActionType.Redirect;
                this.actionSelector.Items.Add(actionItem);
                
                actionItem = new K2ActionItem();
                actionItem.Text = Wizards.Escalations.Resources.Resource.actionitemEscalationActionPage_Goto;
                actionItem.Tag = EscalationActionType.GotoActivity;
                this.actionSelector.Items.Add(actionItem);

                actionItem = new K2ActionItem();
                actionItem.Text = Wizards.Escalations.Resources.Resource.actionitemEscalationActionPage_ExpireActivity;
                actionItem.Tag = EscalationActionType.ExpireActivity;
                this.actionSelector.Items.Add(actionItem);

                // The selector appears on the page only once it is added to the XAML grid.
                this.gridActionSelector.Children.Add(this.actionSelector);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns null when DataObject is not an Escalation.
        /// </summary>
        private SourceCode.Workflow.Authoring.Escalation EscItem
        {
            get { return this.DataObject as SourceCode.Workflow.Authoring.Escalation; }
        }

        /// <summary>
        /// Easier access to the selected Action type
        /// </summary>
        public EscalationActionType SelectedType
        {
            get
            {
                // Without a selection this reports None instead of failing on the Tag cast.
                if (this.actionSelector.SelectedItem != null)
                    return (EscalationActionType)(((K2ActionItem)this.actionSelector.SelectedItem).Tag);
                else
                    return EscalationActionType.None;
            }
        }

        /// <summary>
        /// Ties the wizard to the parent window wizard
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard baseWizard
        {
            set
            {
                // Setting this replaces the page's Wizard, which the error dialog and SaveData's
                // page lookup use.
                this.Wizard = value;
            }
        }
        #endregion
    }
}
