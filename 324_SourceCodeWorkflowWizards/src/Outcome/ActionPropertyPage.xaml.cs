/*
 * Lets the user list, add, edit, reorder and delete the actions of a workflow event inside a
 * wizard page. On validation it makes sure a finish action exists and that the activity uses an
 * outcome succeeding rule. The event's Actions collection is the only store of data: every edit
 * goes straight into it. RefreshDataSet then rebuilds the rows of an in-memory DataTable bound to
 * lvActions, and SetSelectedAction reselects the row whose action object is the one held in
 * selectedAction. Adding and editing open ActionItemPage in a modal window wrapped in a designer
 * transaction, which the OK or Cancel button commits or cancels, while handlers on the event keep
 * outcome references in step with action renames and removals.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.ModalWindow;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using System.Windows.Interop;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design.Outcome.Base;

namespace SourceCode.Workflow.Wizards.Outcome
{
    using Common = SourceCode.Workflow.Design.Outcome.Common;
    /// <summary>
    /// Interaction logic for ActionPropertyPage.xaml
    /// </summary>
    public partial class ActionPropertyPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// The page shown in the most recent add or edit dialog; replaced each time
        /// ActionModalScreen runs.
        /// </summary>
        ActionItemPage actionItemPage;
        /// <summary>
        /// Action to keep selected across refreshes. SetSelectedAction matches it by reference
        /// against the colEventAction value of each row, so it must be the very object held in the
        /// event's Actions collection.
        /// </summary>
        EventAction selectedAction;
        /// <summary>
        /// Designer transaction around one add or edit dialog. It is set in ActionModalScreen,
        /// committed or cancelled by the dialog buttons, and reset to null when the dialog ends.
        /// </summary>
        DesignerTransaction _miniWizardTransaction = null;

        #endregion Fields 

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ActionPropertyPage class.
        /// </summary>
        /// <param name="currentevent"></param>
        public ActionPropertyPage(Authoring.Event currentevent)
            : base(currentevent)
        {
            // Order matters: InitializeListView puts the DataSet into lvActions.DataContext, and
            // LoadData's RefreshDataSet reads the Actions table back from there.
            InitializeComponent();
            InitializeResources();
            InitializeListView();
            LoadData();
            this.PageHelpIndex = "39001";

            // Outcomes are generated automatically by default only when the event is being added,
            // copied or inserted before another. When an existing event is edited, the checkbox
            // starts cleared. ValidateData reads the checkbox and then clears it.
            if (currentevent.WizardDefinition.Status == SourceCode.Framework.WizardStatus.Adding ||
                currentevent.WizardDefinition.Status == SourceCode.Framework.WizardStatus.Copying ||
                currentevent.WizardDefinition.Status == SourceCode.Framework.WizardStatus.InsertingBefore)
            {
                this.chkActionPropertyPage_AutoGenOutcomes.IsChecked = true;
            }
            else
            {
                this.chkActionPropertyPage_AutoGenOutcomes.IsChecked = false;
            }
        }

        #endregion Constructors 

        #region Properties

        /// <summary>
        /// Gets or sets ActionItemType
        /// </summary>
        public Type ActionItemType { get; private set; }

        #endregion Properties 

        #region Methods

        // Public and Protected Methods

        /// <summary>
        /// Initializes a new instance of the ActionPropertyPage class.
        /// </summary>
        /// <param name="currentevent"></param>
        /// <param name="actionItemType"></param>
        public ActionPropertyPage(Authoring.Event currentevent, Type actionItemType)
            : this(currentevent)
        {
            // Set after the chained constructor has already loaded the data. It only matters
            // later, when CreateNewActionItem builds the ActionItem of a new action.
            this.ActionItemType = actionItemType;
        }

        /// <summary>
        /// Fixes the size of the actions list to the size it was first displayed with.
        /// </summary>
        protected override void OnAfterPageDisplayed()
        {
            base.OnAfterPageDisplayed();

            // Pins the list to its first rendered size. A zero size still becomes the minimum but
            // leaves the maximum unbounded; for example, ActualWidth 0 gives MinWidth 0 and leaves
            // MaxWidth unchanged.
            this.lvActions.MinWidth = this.lvActions.ActualWidth;
            if (this.lvActions.ActualWidth > 0)
            {
                this.lvActions.MaxWidth = this.lvActions.ActualWidth;
            }

            // Height follows the same rule as width.
            this.lvActions.MinHeight = this.lvActions.ActualHeight;
            if (this.lvActions.ActualHeight > 0)
            {
                this.lvActions.MaxHeight = this.lvActions.ActualHeight;
            }
        }

        /// <summary>
        /// The ActionPropertyPage_Activated is responsible for loading the datasource within the grid.
        /// </summary>
        protected override bool OnActivate()
        {
            //This is needed for when the user press Back!
            bool retValue = true;

            //Test here the event type...must be OnCreation!
            if (((Authoring.Event)DataObject).Type == EventTypes.OnCreation)
            {
                // Rebuilds the rows each time the page is shown, so going Back shows the current
                // Actions collection.
                retValue = LoadData();
            }
            else
            {
                retValue = false;
                // Only OnCreation events are supported; any other event type raises an exception
                // instead of returning false.
                throw new Exception(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionsAndOutcomesEventTypeException);
            }

            return retValue;
        }

        /// <summary>
        /// The ActionPropertyPage_Deactivated is responsible for performing the save.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Edits are written to the event's Actions collection as they happen, so leaving the
            // page always succeeds.
            this.SaveData();

            return true;
        }

        /// <summary>
        /// The OnValidate is responsible for validating the page.
        /// </summary>
        protected override bool OnValidate()
        {
            // ValidateData may also change the event: it can add a default action, replace the
            // succeeding rule and generate outcomes.
            return this.ValidateData();
        }

        // Private Methods

        /// <summary>
        /// The InitializeResources is responsible for setting and initializing resources.
        /// </summary>
        private void InitializeResources()
        {
            try
            {
                // Applies the localized strings of this resource set to the page, then gives each
                // ribbon button its label and icon.
                using (ResManager rm = new ResManager("SourceCode.Workflow.Wizards.Outcome.Resources.Resource"))
                {
                    rm.InitializeResources(this);

                    this.addRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonAdd, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.AddImage));
                    this.editRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonEdit, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.EditImage));
                    this.deleteRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonDelete, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.RemoveImage));
                    this.deleteAllRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonDeleteAll, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.RemoveAllImage));
                    this.moveUpRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonMoveUp, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.MoveUpImage));
                    this.moveDownRibbonItem.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_ribbonMoveDown, GetImage(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.MoveDownImage));
                }
            }
            catch (Exception ex)
            {
                // A failure while loading resources is shown to the user instead of stopping page
                // construction.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        private void addRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog with no action, which makes ActionModalScreen create a new one and
            // add it.
            this.ActionModalScreen(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionModalScreenTitleAdd);

            RefreshDataSet();
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void editRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // The selected item is cast without a null check. This relies on
            // SetRibbonButtonsAccordingToSelectedItem having disabled the Edit button while
            // nothing is selected.
            this.ActionModalScreen(GetActionItemFromDataRow((((DataRowView)lvActions.SelectedItem).Row)), SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionModalScreenTitleEdit);

            RefreshDataSet();
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void deleteRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Remembered so that, after deleting, the selection stays at the same position or
            // moves to the new last row.
            int selectedIndex = -1;

            try
            {
                selectedIndex = this.lvActions.SelectedIndex;

                // Each selected row is removed with its own confirmation. The DataTable is not
                // touched until RefreshDataSet below, so the selection being iterated does not
                // change during the loop.
                foreach (DataRowView row in this.lvActions.SelectedItems)
                {
                    this.RemoveRecord(row.Row);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining deletions, but the list is still refreshed below.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }

            this.RefreshDataSet();

            if (this.lvActions.Items.Count > 0)
            {
                // Example: with three rows, deleting the selected row at index 2 leaves two rows.
                // Index 2 then equals the count, so index 1, the new last row, is selected. If the
                // user declined, the count is unchanged and the same index stays selected.
                if (selectedIndex == this.lvActions.Items.Count)
                {
                    this.lvActions.SelectedIndex = (selectedIndex - 1);
                }
                else
                {
                    this.lvActions.SelectedIndex = selectedIndex;
                }
            }
            else
            {
                this.lvActions.SelectedItems.Clear();
            }

            this.SetRibbonButtonsAccordingToSelectedItem();
        }

        private void deleteAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // A single confirmation covers all actions; each one is then removed without asking
            // again.
            bool confirmed = VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question,
                                                         SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
                                                         SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionRemoveAllConfirmation,
                                                         ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No).Equals(ModalWindowButtonTypes.Yes);

            if (confirmed)
            {
                try
                {
                    // Iterates the list rows, which stay unchanged until RefreshDataSet, while
                    // their actions are removed from the event's collection.
                    foreach (DataRowView row in this.lvActions.Items)
                    {
                        this.RemoveRecord(row.Row, true);
                    }
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
                }

                this.RefreshDataSet();

                this.lvActions.SelectedItems.Clear();

                this.SetRibbonButtonsAccordingToSelectedItem();
            }
        }

        private void moveUpRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Move Up is disabled for the first row, so the index is at least 1 here. The clone
            // replaces the original in the collection and is remembered as selectedAction, so the
            // refresh reselects it at its new position.
            EventAction cloned_EventAction = ((Authoring.Event)DataObject).Actions[this.lvActions.SelectedIndex].Clone<EventAction>();
            this.selectedAction = cloned_EventAction;

            ((Authoring.Event)DataObject).Actions.RemoveAt(this.lvActions.SelectedIndex);
            ((Authoring.Event)DataObject).Actions.Insert((this.lvActions.SelectedIndex - 1), cloned_EventAction);

            // Example: moving index 2 removes the action at 2 and inserts the clone at 1. The list
            // still reports index 2 during both calls because its rows are only rebuilt here.
            RefreshDataSet();
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void moveDownRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of Move Up. The button is disabled for the last row, so index + 1 is never
            // past the end after the removal.
            EventAction cloned_EventAction = ((Authoring.Event)DataObject).Actions[this.lvActions.SelectedIndex].Clone<EventAction>();
            this.selectedAction = cloned_EventAction;

            ((Authoring.Event)DataObject).Actions.RemoveAt(this.lvActions.SelectedIndex);
            ((Authoring.Event)DataObject).Actions.Insert((this.lvActions.SelectedIndex + 1), cloned_EventAction);

            // Example: with four actions, moving index 1 removes the action and inserts the clone
            // at 2; the refresh then selects the clone in row 2.
            RefreshDataSet();
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void ActionItemPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Only set while ActionModalScreen has a dialog open; OK keeps the changes made in the
            // dialog.
            if (_miniWizardTransaction != null)
                _miniWizardTransaction.Commit();
        }

        private void ActionItemPage_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Cancel cancels the transaction opened for the dialog.
            if (_miniWizardTransaction != null)
                _miniWizardTransaction.Cancel();
        }

        private void lvActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves selectedAction unchanged, but the buttons are still updated.
            if (((ListView)sender).SelectedItem != null)
            {
                this.selectedAction = GetActionItemFromDataRow(((System.Data.DataRowView)((ListView)sender).SelectedItem).Row);
            }

            SetRibbonButtonsAccordingToSelectedItem();
        }

        /// <summary>
        /// Opens the edit dialog on a double-click only when the click landed on a row cell's
        /// TextBlock or on a Border, so double-clicking a column header does nothing.
        /// </summary>
        private void lvActions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Prove that the user clicked on the grid rows instead of the header columns!
            if (e.Device.Target is TextBlock && ((TextBlock)e.Device.Target).Parent is GridViewRowPresenter ||
                e.Device.Target is System.Windows.Controls.Border)
            {
                //If User selected an Action...then...continue...
                if (lvActions.SelectedItem != null)
                {
                    this.ActionModalScreen(GetActionItemFromDataRow(((System.Data.DataRowView)lvActions.SelectedItem).Row), SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionModalScreenTitleEdit);

                    RefreshDataSet();
                    SetRibbonButtonsAccordingToSelectedItem();
                }
            }
        }

        /// <summary>
        /// Event handler used to sync the event action name with the outcome actionUniqueName
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_AnyItemPropertyChanging(object sender, PropertyChangedEventArgs e)
        {
            if (e.Item is EventAction)
            {
                if (e.PropertyName == "Name")
                {
                    // Outcomes refer to the action by name, so a rename passes the old and new
                    // names from the change event to Common to update them. This handler is
                    // attached only while ActionModalScreen shows its dialog.
                    Common.UpdateActionNameInOutcomes(e.OldValue.ToString(), e.NewValue.ToString(), (e.Item as EventAction));
                }
            }
        }
        /// <summary>
        /// Attached only around the Remove call in RemoveEventAction, so outcome references are
        /// removed only for actions deleted from this page.
        /// </summary>
        private void Event_AnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is EventAction)
            {
                Common.RemoveActionFromOutcome(e.Item as EventAction);
            }
        }

        /// <summary>
        /// Builds the single-table DataSet bound to lvActions; RefreshDataSet looks the table up by
        /// the name Actions.
        /// </summary>
        private DataSet InitializeDataSet()
        {
            DataSet ds = new DataSet();

            //Create the parent table
            DataTable tblActions = ds.Tables.Add("Actions");

            DataColumn col = null;

            // ID Column
            col = new DataColumn("colID");
            // Auto-incrementing ID starting at 1 in steps of 1. Rows are added in collection
            // order, so sorting by this column keeps the list in the same order as the Actions
            // collection. Clearing the rows does not reset the counter, but the IDs still grow in
            // order.
            col.DataType = System.Type.GetType("System.Int32");
            col.AutoIncrement = true;
            col.AutoIncrementSeed = 1;
            col.AutoIncrementStep = 1;
            tblActions.Columns.Add(col);

            // Name column
            col = new DataColumn("colName");
            col.DataType = System.Type.GetType("System.String");
            tblActions.Columns.Add(col);

            // Description column
            col = new DataColumn("colDescription");
            col.DataType = System.Type.GetType("System.String");
            tblActions.Columns.Add(col);

            // Type column
            col = new DataColumn("colType");
            col.DataType = System.Type.GetType("System.String");
            tblActions.Columns.Add(col);

            // Holds the EventAction object itself, which GetActionItemFromDataRow, RemoveRecord
            // and SetSelectedAction read back.
            col = new DataColumn("colEventAction");
            col.DataType = System.Type.GetType("System.Object");
            tblActions.Columns.Add(col);

            // Create a default view to sort by ID, which follows the order of the Actions collection
            tblActions.DefaultView.Sort = "colID";

            return ds;
        }

        private EventAction GetActionItemFromDataRow(DataRow row)
        {
            try
            {
                // On a failed cast the error is shown and null is returned to the caller.
                EventAction action = (EventAction)row["colEventAction"];
                return action;
            }
            catch (Exception e)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, e.Message.ToString(), ModalWindowButtonTypes.OK);
            }

            return null;
        }

        private void RemoveRecord(DataRow row)
        {
            // Removing a single row asks the user to confirm first.
            this.RemoveRecord(row, false);
        }

        private void RemoveRecord(DataRow row, bool removeWithoutConfirmation)
        {
            try
            {
                // Errors propagate to the caller, which shows them in its own handler.
                RemoveEventAction((EventAction)row["colEventAction"], removeWithoutConfirmation);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RefreshDataSet()
        {
            DataTable actionTable = null;
            DataRow row = null;

            try
            {
                // The table is emptied and refilled from the event's Actions on every call, so the
                // rows never hold state of their own.
                actionTable = ((DataSet)lvActions.DataContext).Tables["Actions"];

                actionTable.Rows.Clear();

                foreach (EventAction action in ((Authoring.Event)DataObject).Actions)
                {
                    // An action shows as Finish unless its ActionItem is an OutcomeAction with
                    // FinishAction false. Any other item type, or no item at all, shows as Finish.
                    bool isFinishAction = true;

                    if (action.ActionItem is OutcomeAction)
                    {
                        isFinishAction = ((OutcomeAction)action.ActionItem).FinishAction;
                    }

                    row = actionTable.NewRow();

                    row["colName"] = action.Name;
                    row["colDescription"] = action.Description;
                    row["colEventAction"] = action;
                    if (isFinishAction)
                    {
                        row["colType"] = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionItemPage_ActionType_Finish;
                    }
                    else
                    {
                        row["colType"] = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionItemPage_ActionType_Update;
                    }
                    actionTable.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                actionTable = null;
            }

            // The rows are new objects now, so the selection is restored by looking for
            // selectedAction.
            SetSelectedAction();
        }

        private void InitializeListView()
        {
            try
            {
                // The DataSet becomes the DataContext that RefreshDataSet casts back. The three
                // headers are localized by column position.
                this.lvActions.DataContext = InitializeDataSet();

                GridView gridView = (GridView)this.lvActions.View;
                gridView.Columns[0].Header = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_lvActionsName;
                gridView.Columns[1].Header = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_lvActionsDescription;
                gridView.Columns[2].Header = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblActionPropertyPage_lvActionsType;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }
        
        /// <summary>
        /// The GetImage is responsible for creating an image for a new image button.
        /// </summary>
        /// <param name="image"></param>
        /// <returns>Image</returns>
        private System.Windows.Controls.Image GetImage(Bitmap image)
        {
            System.Windows.Controls.Image iImage = new System.Windows.Controls.Image();
            // Converts the GDI+ bitmap into a WPF image source through PNG, so it can be shown on
            // a ribbon button.
            iImage.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);

            return iImage;
        }

        /// <summary>
        /// The LoadData is responsible for load the date for the given page.
        /// </summary>
        /// /// <returns>bool</returns>
        private bool LoadData()
        {
            //Test if the dataObject is of type Event, otherwise, return false.
            if (!(this.DataObject is SourceCode.Workflow.Authoring.Event)) return false;

            //Actions
            this.RefreshDataSet();

            // After the rows are rebuilt, the buttons are set to match the list's count and
            // selection. When the data object is not an Event, the method returns false before
            // touching the list.
            this.SetRibbonButtonsAccordingToSelectedItem();

            return true;
        }

        /// <summary>
        /// The SaveData is responsible for saving the data.
        /// </summary>
        private void SaveData()
        {

        }

        /// <summary>
        /// The ValidateData is responsible for validating the mandatory fields.
        /// </summary>
        /// <returns></returns>
        private bool ValidateData()
        {
            // foundAction is the result and stays true unless the user refuses the default action.
            // foundFinishAction records whether any action can finish the event.
            bool foundAction = true;
            bool foundFinishAction = false;

            foreach (EventAction action in ((Authoring.Event)DataObject).Actions)
            {
                // Actions without an ActionItem never count. Any other item counts as finish
                // unless it is an OutcomeAction with FinishAction false.
                if (action.ActionItem != null)
                {
                    bool isFinishAction = true;

                    if (action.ActionItem is OutcomeAction)
                    {
                        isFinishAction = ((OutcomeAction)action.ActionItem).FinishAction;
                    }

                    if ((action.ActionItem is OutcomeAction || action.ActionItem != null) && isFinishAction)
                        foundFinishAction = true;
                }
            }

            // With no finish action, the user may let the page create one named from
            // DefaultActionName. Refusing marks the list with an error and fails validation.
            if (!foundFinishAction)
            {
                bool confirmed = VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question,
                                                         SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
                                                         string.Format(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionUseDefaultConfirmation, SourceCode.Workflow.Wizards.Outcome.Resources.Resource.DefaultActionName),
                                                         ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No).Equals(ModalWindowButtonTypes.Yes);
                if (confirmed)
                {
                    GenerateDefaultAction();
                }
                else
                {
                    this.ShowK2Error(this.lvActions, SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_Error_NoActionConfigured);
                    foundAction = false;
                }
            }

            if (foundAction)
            {
                this.HideK2Error(this.lvActions);
            }

            //Validate the Event's Activity required fields
            if (foundAction)
            {

                // The activity must use an outcome succeeding rule. A missing rule, or a rule of
                // any other type, is replaced by a DefaultOutcomeSucceedingRule; an existing
                // OutcomeSucceedingRule is kept.
                if ((((Authoring.Event)this.DataObject).Activity.SucceedingRule) != null)
                {
                    if (!(((Authoring.Event)this.DataObject).Activity.SucceedingRule is OutcomeSucceedingRule))
                    {
                        ((Authoring.Event)this.DataObject).Activity.SucceedingRule = new DefaultOutcomeSucceedingRule() as SucceedingRule;
                    }
                }
                else
                {
                    ((Authoring.Event)this.DataObject).Activity.SucceedingRule = new DefaultOutcomeSucceedingRule() as SucceedingRule;
                }

                // Common makes sure the activity has the property definition for the outcome
                // succeeding rule type.
                Common.EnsureThatSucceedingRulePropertyDefinitionExists(((Authoring.Event)this.DataObject).Activity, Common.SucceedingRuleTypes.OutcomeSucceedingRule);

                // Outcomes are generated from the checkbox at most once, because it is cleared
                // right after so that later validations do not generate them again.
                if (this.chkActionPropertyPage_AutoGenOutcomes.IsChecked.Value)
                {
                    Common.GenerateDefaultOutcomesForActions(((Authoring.Event)this.DataObject));
                }

                this.chkActionPropertyPage_AutoGenOutcomes.IsChecked = false;
            }

            return foundAction;
        }

        private void GenerateDefaultAction()
        {
            // CreateNewActionItem has already added the action to the event, so only its name,
            // description and BatchProcessed flag are set here. The name comes from
            // GenerateUniqueName over the event's actions with DefaultActionName as the base. The
            // list itself is not refreshed here.
            EventAction action = CreateNewActionItem();
            action.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(((Authoring.Event)this.DataObject).Actions, SourceCode.Workflow.Wizards.Outcome.Resources.Resource.DefaultActionName);
            action.Description = SourceCode.Workflow.Wizards.Outcome.Resources.Resource.DefaultActionDescription;
            action.BatchProcessed = true;
        }

        private void SetRibbonButtonsAccordingToSelectedItem()
        {
            //We should even allow the edit button to be enabled..otherwise we have a behavior where the user
            //cannot click this button again if he clicks out of this dataGrid..onto another..then on the dataGrid back..
            if (this.lvActions.Items.Count > 0)
            {
                //Allow DeleteAll, Move Up, Move Down, Edit, Delete Buttons
                this.deleteAllRibbonItem.IsEnabled = true;

                // While rows exist, Delete All is available; Edit and Delete need a selection.
                if (this.lvActions.SelectedItems.Count == 0)
                {
                    this.editRibbonItem.IsEnabled = false;
                    this.deleteRibbonItem.IsEnabled = false;

                    this.moveUpRibbonItem.IsEnabled = false;
                    this.moveDownRibbonItem.IsEnabled = false;
                }
                else
                {
                    // Move Up is off for the first row and Move Down for the last. For example,
                    // with four rows and index 3 selected, only Move Up is enabled.
                    this.editRibbonItem.IsEnabled = true;
                    this.deleteRibbonItem.IsEnabled = true;

                    //If we selected the fist item in the datagrid
                    if (this.lvActions.SelectedIndex == 0) { this.moveUpRibbonItem.IsEnabled = false; }
                    else { this.moveUpRibbonItem.IsEnabled = true; }

                    //If we selected the last item in the datagrid
                    if (this.lvActions.SelectedIndex == this.lvActions.Items.Count - 1) { this.moveDownRibbonItem.IsEnabled = false; }
                    else { this.moveDownRibbonItem.IsEnabled = true; }

                    // Also updates selectedAction from the selected row, so later refreshes keep
                    // that row selected.
                    this.selectedAction = GetActionItemFromDataRow(((System.Data.DataRowView)this.lvActions.SelectedItem).Row);
                }
            }
            else
            {
                // An empty list disables every button.
                this.editRibbonItem.IsEnabled = false;
                this.deleteRibbonItem.IsEnabled = false;
                this.deleteAllRibbonItem.IsEnabled = false;
                this.moveUpRibbonItem.IsEnabled = false;
                this.moveDownRibbonItem.IsEnabled = false;
            }
        }

        private void ActionModalScreen(string actionModalScreenTitle)
        {
            // A null action tells ActionModalScreen to create a new one.
            this.ActionModalScreen(null, actionModalScreenTitle);
        }

        /// <summary>
        /// The ActionModalScreen is responsible for creating an Display Window Sreen for the Custom WizardPage.
        /// </summary>
        private void ActionModalScreen(EventAction eventaction, string actionModalScreenTitle)
        {
            IModalWindow dialog = null;
            bool isAdd = false;

            ((Authoring.Event)this.DataObject).AnyItemPropertyChanging += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(Event_AnyItemPropertyChanging);

            try
            {
                // Opens a designer transaction named Actions that spans everything done in the
                // dialog, including the new action added by CreateNewActionItem.
                _miniWizardTransaction = WizardHelper.GetDesignerTransaction(this.Wizard.Host.ServiceProvider, "Actions");

                // A passed action is edited in place. Otherwise a new action is created and added
                // to the event before the dialog is shown, and isAdd tells ActionItemPage which
                // mode it is in.
                if (eventaction != null)
                {
                    this.selectedAction = eventaction;
                }
                else
                {
                    this.selectedAction = CreateNewActionItem();
                    isAdd = true;
                }

                this.actionItemPage = new ActionItemPage(this.selectedAction, this.Wizard.Host, isAdd);

                // Shows the single page in a 530 by 175 modal window.
                dialog = base.Wizard.Host.ShowModalWindow(new IWizardPage[] { this.actionItemPage }, new System.Drawing.Size(530, 175), false);

                //Ensure the parent window has been set in the textboxes, CALRELIO-textboxes, combo etc...We have to do this so that the 
                //controls is enabled with the correct ModalWindow.
                this.actionItemPage.k2txtName.ParentWindow = (Window)dialog.AvalonWindowObject;
                this.actionItemPage.k2txtDescription.ParentWindow = (Window)dialog.AvalonWindowObject;

                // The OK and Cancel buttons commit or cancel the transaction; these handlers are
                // detached once Show returns.
                dialog.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ActionItemPage_OKClicked);
                dialog.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ActionItemPage_CancelClicked);

                dialog.SetTitle(actionModalScreenTitle);
                dialog.ShowButton(ModalWindowButtonTypes.OK);
                dialog.ShowButton(ModalWindowButtonTypes.Cancel);

                //Call showdialog method in the custom window class
                dialog.Show();

                dialog.OKClicked -= ActionItemPage_OKClicked;
                dialog.CancelClicked -= ActionItemPage_CancelClicked;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user; the finally block still cleans up.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
            finally
            {
                ((Authoring.Event)this.DataObject).AnyItemPropertyChanging -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(Event_AnyItemPropertyChanging);

                dialog = null;
                // A transaction the dialog neither committed nor cancelled is cancelled here.
                if (_miniWizardTransaction != null && !_miniWizardTransaction.Committed && !_miniWizardTransaction.Canceled)
                    _miniWizardTransaction.Cancel();
                // Cleared so the OK and Cancel handlers find no transaction outside a dialog.
                _miniWizardTransaction = null;

                // Rebuilding the rows selects selectedAction, so the new or edited action stays
                // selected after the dialog closes.
                this.RefreshDataSet();

                SetRibbonButtonsAccordingToSelectedItem();
            }
        }

        private void SetSelectedAction()
        {
            // The selection is cleared first, so if selectedAction is null or no longer in the
            // list, nothing ends up selected.
            lvActions.SelectedItems.Clear();

            if (lvActions.Items.Count > 0 && this.selectedAction != null)
            {
                for (int i = 0; i < lvActions.Items.Count; i++)
                {
                    DataRow row = ((DataRowView)this.lvActions.Items[i]).Row;

                    // Matches by reference to the EventAction stored in the row. The first
                    // matching row is selected and scrolled into view.
                    if (GetActionItemFromDataRow(row) == this.selectedAction)
                    {
                        lvActions.SelectedIndex = i;
                        lvActions.ScrollIntoView(lvActions.Items[i]);
                        break;
                    }
                }
            }
        }

        private EventAction CreateNewActionItem()
        {
            try
            {
                // A generated name based on DefaultAction is used only when the new action's name
                // is null or empty.
                EventAction action = new EventAction();

                if (string.IsNullOrEmpty(action.Name))
                {
                    action.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(((Authoring.Event)DataObject).Actions, "DefaultAction");
                }

                ((Authoring.Event)DataObject).Actions.Add(action);

                // The action is added to the event before its ActionItem is set. When
                // ActionItemType is given, Activator.CreateInstance needs a public parameterless
                // constructor, and the result is cast to ActionItem. Otherwise a
                // DefaultOutcomeAction is used.
                if (ActionItemType != null)//PlugIn Support
                    action.ActionItem = (ActionItem)Activator.CreateInstance(ActionItemType);
                else
                    action.ActionItem = new DefaultOutcomeAction();

                return action;
            }
            catch (Exception ex)
            {
                // On any failure the error is shown and null is returned.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }

            return null;
        }

        private void RemoveEventAction(EventAction eventaction)
        {
            // Removing through this overload asks for confirmation.
            RemoveEventAction(eventaction, false);
        }

        private void RemoveEventAction(EventAction eventaction, bool removeWithoutConfirmation)
        {
            bool removeEventAction = false;

            // Without the flag, the user confirms each removal by action name, and No leaves the
            // action in place.
            if (!removeWithoutConfirmation)
            {
                bool confirmed = VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Exclamation,
                                                              SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
                                                              string.Format(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.ActionPropertyPage_ActionRemoveConfirmation, eventaction.Name),
                                                              ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No).Equals(ModalWindowButtonTypes.Yes);
                if (confirmed)
                {
                    removeEventAction = true;
                }
            }
            else
            {
                removeEventAction = true;
            }

            if (removeEventAction)
            {
                // The removing handler is attached only for this one Remove call and detached in
                // finally, so Common removes outcome references for this action and for no other
                // removals on the event.
                try
                {
                    ((Authoring.Event)DataObject).AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(Event_AnyItemRemoving);
                    ((Authoring.Event)DataObject).Actions.Remove(eventaction);
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
                }
                finally
                {
                    ((Authoring.Event)DataObject).AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(Event_AnyItemRemoving);
                }
            }
        }


        #endregion Methods 
    }


}
