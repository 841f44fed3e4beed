/*
 * A WPF wizard page that lets the user list, add, edit, remove and reorder the outcomes of a
 * client event's activity succeeding rule. The list view is bound to the rule's Outcomes
 * collection. The ribbon handlers change that collection through OutcomeModalWindow,
 * RemoveOutcomeItem or direct moves, then call RefreshListView and
 * SetRibbonButtonsAccordingToSelectedItem to resync the view and the button states. The field
 * selectedOutcomeItem carries the selection across those refreshes. Each add or edit runs inside a
 * designer transaction that the dialog's OK or Cancel button closes. Validation requires at least
 * one outcome, and every outcome must have rule expressions; on success it can generate default
 * lines and then syncs the event's succeeding rule with the activity's.
 */
#region using...

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework.Controls;
#endregion

namespace SourceCode.Workflow.Wizards.Outcome
{
    using Common = SourceCode.Workflow.Design.Outcome.Common;
	/// <summary>
	/// Interaction logic for OutcomePropertyPage.xaml
	/// </summary>
	public partial class OutcomePropertyPage : WizardPage
	{
		/// <summary>
		/// Set by ValidData to the negation of its result. OnAfterPageDisplayed reads it and reruns
		/// validation, so the error balloons reappear when the user returns to a page that failed.
		/// </summary>
		private bool pageInErrorState = false;
		/// <summary>
		/// The item to reselect after each RefreshListView. It is written by the move handlers, by
		/// OutcomeModalWindow, and by SetRibbonButtonsAccordingToSelectedItem whenever a row is
		/// selected.
		/// </summary>
		private SourceCode.Workflow.Design.Outcome.Base.OutcomeItem selectedOutcomeItem = null;
		/// <summary>
		/// Only open while OutcomeModalWindow runs. The dialog's OK and Cancel handlers commit or
		/// cancel it, and the finally block there cancels any leftover transaction and resets this
		/// field to null.
		/// </summary>
		private DesignerTransaction _miniWizardTransaction = null;

		#region General...

		public OutcomePropertyPage(SourceCode.Workflow.Authoring.Event eventobject)
			: base(eventobject)
		{
			InitializeComponent();
			InitializeResources();
			InitializeListView();

			// Reading OutcomeSucRule inside LoadData can already replace a missing or non-outcome
			// succeeding rule on the activity while the page is being constructed.
			this.LoadData();

			this.PageHelpIndex = "39003";

			// The auto-generate lines box starts checked only for these three install statuses.
			// ValidData acts on it once and then unchecks it.
			if (eventobject.WizardDefinition.Status == WizardStatus.AServer_Install ||
				eventobject.WizardDefinition.Status == WizardStatus.Exchange_Install ||
				eventobject.WizardDefinition.Status == WizardStatus.SharePoint_Install)
				this.chkOutcomePropertyPage_AutoGenLines.IsChecked = true;
			else
				this.chkOutcomePropertyPage_AutoGenLines.IsChecked = false;
		}

		#endregion

		#region WizardPage Overrides...

		protected override bool OnActivate()
		{
			bool retVal = true;

			// Only client events are supported; any other event type throws with a localized
			// message instead of returning.
			if (((Workflow.Authoring.Event)(base.DataObject)).Type == EventTypes.Client)
				retVal = LoadData();
			else
			{
				retVal = false;

				throw new Exception(Outcome.Resources.Resource.ActionsAndOutcomesEventTypeException);
			}

			return retVal;
		}

		protected override bool OnDeactivate()
		{
			SaveData();

			return true;
		}

		protected override void OnAfterPageDisplayed()
		{
			base.OnAfterPageDisplayed();

			if (this.pageInErrorState)
				OnValidate(); //this will display the error balloon(s) if they exist.

			// Pins the list to its laid-out size so it keeps a fixed footprint as items change.
			// The maximums are only set when the size is positive, because ActualWidth and
			// ActualHeight are 0 before layout and a maximum of 0 would collapse the list.
			lvOutcomes.MinWidth = lvOutcomes.ActualWidth;
			if (this.lvOutcomes.ActualWidth > 0)
				lvOutcomes.MaxWidth = lvOutcomes.ActualWidth;

			lvOutcomes.MinHeight = lvOutcomes.ActualHeight;
			if (this.lvOutcomes.ActualHeight > 0)
				lvOutcomes.MaxHeight = lvOutcomes.ActualHeight;
		}

		protected override bool OnValidate()
		{
			return ValidData();
		}

		#endregion

		#region Initialization...

		private void InitializeResources()
		{
			try
			{
				// Strings are loaded by resource base name. Any failure here is shown in an error
				// dialog rather than thrown, so construction continues.
				using (ResManager resman = new ResManager("SourceCode.Workflow.Wizards.Outcome.Resources.Resource"))
				{
					resman.InitializeResources(this);

					this.addRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonAdd, GetImage(Outcome.Resources.Resource.AddImage));
					this.editRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonEdit, GetImage(Outcome.Resources.Resource.EditImage));
					this.removeRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemove, GetImage(Outcome.Resources.Resource.RemoveImage));
					this.removeAllRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemoveAll, GetImage(Outcome.Resources.Resource.RemoveAllImage));
					this.moveUpRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonMoveUp, GetImage(Outcome.Resources.Resource.MoveUpImage));
					this.moveDownRibbonItem.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonMoveDown, GetImage(Outcome.Resources.Resource.MoveDownImage));
				}
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
			}
		}

		/// <summary>
		/// Returns null when the event has no activity. Otherwise, if the activity's succeeding
		/// rule is null or not an OutcomeSucceedingRule, it is replaced with a new
		/// DefaultOutcomeSucceedingRule, which drops any rule of another type. Reading this
		/// property can therefore change the activity.
		/// </summary>
		private OutcomeSucceedingRule OutcomeSucRule
		{
			get
			{
				if (((Workflow.Authoring.Event)(base.DataObject)).Activity == null)
					return null;
				else
				{
					if (((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule == null)
						((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
					else
					{
						if (!(((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule is OutcomeSucceedingRule))
							((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
					}

					// Runs on every read, not just when the rule is replaced, so the property
					// definition is ensured even for an existing outcome rule.
					SourceCode.Workflow.Design.Outcome.Common.EnsureThatSucceedingRulePropertyDefinitionExists(((Workflow.Authoring.Event)(base.DataObject)).Activity, SourceCode.Workflow.Design.Outcome.Common.SucceedingRuleTypes.OutcomeSucceedingRule);

					return (OutcomeSucceedingRule)((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule;
				}
			}
		}
		#endregion

		#region Event Handlers...

		private void addRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			// The parameterless overload creates and appends a new outcome before the dialog
			// opens.
			OutcomeModalWindow();
			RefreshListView();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void editRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected no dialog opens, but the list and buttons are still refreshed.
			if (this.lvOutcomes.SelectedItem != null)
			{
				SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeitem = (SourceCode.Workflow.Design.Outcome.Base.OutcomeItem)this.lvOutcomes.SelectedItem;
				OutcomeModalWindow(outcomeitem);
			}
			RefreshListView();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void removeRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			int selectedIndex = -1;

			try
			{
				// The first selected index is remembered so a neighbouring row can be selected
				// after the removal.
				selectedIndex = this.lvOutcomes.SelectedIndex;

				// Each selected outcome is confirmed separately through its own Yes/Cancel dialog.
				foreach (SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeToRemove in this.lvOutcomes.SelectedItems)
					RemoveOutcomeItem(outcomeToRemove);
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
			}

			RefreshListView();

			if (this.lvOutcomes.Items.Count > 0)
			{
				// For example, with five items and index 4 removed, the count drops to 4 and
				// equals the saved index, so index 3 (the new last row) is selected. Otherwise the
				// same index now holds the following item; if the user cancelled, the count is
				// unchanged and the same row stays selected.
				if (selectedIndex == lvOutcomes.Items.Count)
					lvOutcomes.SelectedIndex = selectedIndex - 1;
				else
					lvOutcomes.SelectedIndex = selectedIndex;
			}
			else
				lvOutcomes.SelectedItems.Clear();

			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			ModalWindowButtonTypes modalResult = VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Wizards.Resources.MessageBoxTitle_General, "Are you sure you want to remove all Outcome(s)", ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.Cancel);

			if (modalResult == ModalWindowButtonTypes.Yes)
			{
				try
				{
					// The counter only fixes the number of passes; each pass removes whatever item
					// is first. Passing true skips the per-item confirmation, because the single
					// question above already covers all of them.
					for (int i = lvOutcomes.Items.Count - 1; i >= 0; i--)
						RemoveOutcomeItem((OutcomeItem)lvOutcomes.Items[0], true);
				}
				catch (Exception ex)
				{
					VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
				}

				RefreshListView();
				SetRibbonButtonsAccordingToSelectedItem();
			}
		}

		private void moveUpRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			// Takes the selected outcome out of the rule's list and reinserts it one position
			// earlier, for example from index 2 to index 1. Storing it in selectedOutcomeItem lets
			// RefreshListView reselect it at its new place. The button is disabled at index 0.
			Design.Outcome.Base.OutcomeItem outcomeitem = OutcomeSucRule.Outcomes[this.lvOutcomes.SelectedIndex];
			this.selectedOutcomeItem = outcomeitem;
			this.OutcomeSucRule.Outcomes.RemoveAt(this.lvOutcomes.SelectedIndex);
			this.OutcomeSucRule.Outcomes.Insert(this.lvOutcomes.SelectedIndex - 1, outcomeitem);

			RefreshListView();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void moveDownRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			// Mirrors move up but reinserts one position later. The button is disabled on the last
			// row.
			Design.Outcome.Base.OutcomeItem outcomeitem = OutcomeSucRule.Outcomes[this.lvOutcomes.SelectedIndex];
			this.selectedOutcomeItem = outcomeitem;
			this.OutcomeSucRule.Outcomes.RemoveAt(this.lvOutcomes.SelectedIndex);
			this.OutcomeSucRule.Outcomes.Insert(this.lvOutcomes.SelectedIndex + 1, outcomeitem);

			RefreshListView();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void OutcomeItemPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// Commits the edit made in the outcome dialog.
			if (_miniWizardTransaction != null)
				_miniWizardTransaction.Commit();
		}

		private void OutcomeItemPage_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// Cancels the dialog's transaction.
			if (_miniWizardTransaction != null)
				_miniWizardTransaction.Cancel();
		}

		private void lvOutcomes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			object selectedItem = (sender as ListView).SelectedItem;

			// Recomputes the button states, which also records the new selection in
			// selectedOutcomeItem.
			SetRibbonButtonsAccordingToSelectedItem();
		}

		private void lvOutcomes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only double-clicks that land on a row's text cell or on a Border open the editor;
			// clicks on any other element are ignored.
			if (((e.Device.Target is TextBlock) && (((TextBlock)(e.Device.Target)).Parent is GridViewRowPresenter)) || (e.Device.Target is Border))
			{
				if (this.lvOutcomes.SelectedItem != null)
				{
					SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeitem = (SourceCode.Workflow.Design.Outcome.Base.OutcomeItem)this.lvOutcomes.SelectedItem;
					OutcomeModalWindow(outcomeitem);
				}
				RefreshListView();
				SetRibbonButtonsAccordingToSelectedItem();
			}
		}

		private void OutcomeSucceedingRule_AnyItemPropertyChanging(object sender, PropertyChangedEventArgs e)
		{
			if ((e.Item is OutcomeItem) && (e.PropertyName == "Name"))
			{
				// When an outcome is renamed, both its old and new names are passed on so the
				// activity's line rules that refer to the old name are updated.
				SourceCode.Workflow.Design.Outcome.Common.UpdateOutcomeNameInLineRules(e.OldValue.ToString(), e.NewValue.ToString(), e.Item as OutcomeItem, ((Workflow.Authoring.Event)(base.DataObject)).Activity);
			}
		}

		void OutcomeSucceedingRule_AnyItemRemoving(object sender, ItemChangeEventArgs e)
		{
			if (e.Item is OutcomeItem)
				Common.RemoveOutcomeFromLines(e.Item as OutcomeItem, ((Workflow.Authoring.Event)(base.DataObject)).Activity);
		}
		#endregion

		#region Private Methods...

		private void InitializeListView()
		{
			try
			{
				// Assumes the view is a GridView with at least two columns. Any failure is shown
				// in an error dialog.
				GridView gridView = (GridView)this.lvOutcomes.View;
				gridView.Columns[0].Header = Outcome.Resources.Resource.lblOutcomePropertyPage_lvOutcomesName;
				gridView.Columns[1].Header = Outcome.Resources.Resource.lblOutcomePropertyPage_lvOutcomesDescription;
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
			}
		}

		private void RefreshListView()
		{
			if (((Workflow.Authoring.Event)(base.DataObject)).Activity != null)
			{
				if (((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule != null)
				{
					if (OutcomeSucRule != null)
					{
						// ItemsSource is reassigned on every refresh because OutcomeSucRule may
						// now return a different rule object. Items.Refresh forces the view to
						// re-read the collection.
						this.lvOutcomes.ItemsSource = OutcomeSucRule.Outcomes;
						this.lvOutcomes.Items.Refresh();
						
						// Scrolls to the newest item first. SetSelectedOutcomeItem then scrolls
						// again, to the selected item or to the top.
						if (this.lvOutcomes.Items.Count > 0)
							lvOutcomes.ScrollIntoView(lvOutcomes.Items[lvOutcomes.Items.Count - 1]);
					}
				}
			}

			SetSelectedOutcomeItem();
		}

		private void SetSelectedOutcomeItem()
		{
			// Clearing first collapses a multi-selection. If selectedOutcomeItem is no longer in
			// the list, for example after it was removed, nothing is selected and the view scrolls
			// to the first row.
			this.lvOutcomes.SelectedItems.Clear();
			
			this.lvOutcomes.SelectedItem = selectedOutcomeItem;

			if (this.lvOutcomes.SelectedItem != null)
				this.lvOutcomes.ScrollIntoView(lvOutcomes.SelectedItem);
			else
			{
				if (this.lvOutcomes.Items.Count > 0)
					lvOutcomes.ScrollIntoView(lvOutcomes.Items[0]);
			}
		}

		private void OutcomeModalWindow()
		{
			OutcomeModalWindow(null);
		}

		private void OutcomeModalWindow(SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeitem)
		{
			IModalWindow modalwindow = null;
			OutcomeItemPage outcomepage = null;
			bool isNew = false;

			try
			{
				// The transaction is opened before a new item is created, so the creation happens
				// while it is open.
				_miniWizardTransaction = WizardHelper.GetDesignerTransaction(Wizard.Host.ServiceProvider, "Outcomes");

				if (outcomeitem != null)
					selectedOutcomeItem = outcomeitem;
				else
				{
					// The new outcome is appended to the rule's list before the dialog is shown.
					selectedOutcomeItem = CreateNewOutcomeItem();
					isNew = true;
				}

				// The rename handler is attached only for the lifetime of the dialog and is
				// detached in the finally block.
				this.OutcomeSucRule.AnyItemPropertyChanging += new EventHandler<PropertyChangedEventArgs>(OutcomeSucceedingRule_AnyItemPropertyChanging);

				// Locked outcomes are not opened; a warning is shown instead, and the finally
				// block still cancels the transaction.
				if (selectedOutcomeItem.ItemLocked == false)
				{
					outcomepage = new OutcomeItemPage(Wizard.Host, this.OutcomeSucRule, selectedOutcomeItem, isNew);
					modalwindow = Wizard.Host.ShowModalWindow(new IWizardPage[] { outcomepage }, new System.Drawing.Size((int)outcomepage.Width, (int)outcomepage.Height), false);
					// The dialog's text boxes are given the dialog's WPF window as their parent
					// window.
					outcomepage.k2txtName.ParentWindow = (Window)modalwindow.AvalonWindowObject;
					outcomepage.k2txtDescription.ParentWindow = (Window)modalwindow.AvalonWindowObject;
					modalwindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(OutcomeItemPage_OKClicked);
					modalwindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(OutcomeItemPage_CancelClicked);
					modalwindow.SetTitle(Outcome.Resources.Resource.OutcomePropertyPage_OutcomeModalWindowTitle);
					modalwindow.Show();
					// The button handlers are detached once Show returns, so later dialogs do not
					// reach this page's transaction.
					modalwindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(OutcomeItemPage_OKClicked);
					modalwindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(OutcomeItemPage_CancelClicked);
				}
				else
					VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Wizards.Resources.MessageBoxTitle_General, "Outcome is Locked. Unable to Edit Outcome", ModalWindowButtonTypes.OK);
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
			}
			finally
			{
				// OutcomeSucRule returns null when the event has no activity, hence this check
				// before detaching.
				if (this.OutcomeSucRule != null)
					this.OutcomeSucRule.AnyItemPropertyChanging -= new EventHandler<PropertyChangedEventArgs>(OutcomeSucceedingRule_AnyItemPropertyChanging);

				// A transaction that was neither committed nor cancelled by the dialog is cancelled
				// here, so it is never left open.
				if (_miniWizardTransaction != null && !_miniWizardTransaction.Committed && !_miniWizardTransaction.Canceled)
					_miniWizardTransaction.Cancel();

				// Resetting the field makes the OK and Cancel handlers do nothing outside the
				// dialog's lifetime.
				_miniWizardTransaction = null;
				RefreshListView();
				SetRibbonButtonsAccordingToSelectedItem();
			}
		}

		private SourceCode.Workflow.Design.Outcome.Base.OutcomeItem CreateNewOutcomeItem()
		{
			// The new outcome is built with the rule as its owner and appended at the end of the
			// list.
			Design.Outcome.Base.OutcomeItem newOutcomeItem = new Design.Outcome.Base.OutcomeItem(this.OutcomeSucRule);
			this.OutcomeSucRule.Outcomes.Add(newOutcomeItem);

			return newOutcomeItem;
		}

		/// <summary>
		/// Always returns true; OnActivate passes this result on as its own.
		/// </summary>
		private bool LoadData()
		{
			bool retVal = true;

			RefreshListView();
			SetRibbonButtonsAccordingToSelectedItem();

			return retVal;
		}

		private bool ValidData()
		{
			bool pageIsValid = true;

			// Hides any earlier balloon before revalidating, so fixed errors do not linger.
			base.HideK2Error(lvOutcomes);

			if (OutcomeSucRule.Outcomes.Count > 0)
			{
				// Every outcome without rule expressions shows the same error and marks the page
				// invalid. An empty list gets a separate error instead.
				foreach (OutcomeItem itm in OutcomeSucRule.Outcomes)
				{
					if (itm.Rule.Expressions.Count == 0)
					{
						base.ShowK2Error(lvOutcomes, Outcome.Resources.Resource.errOutcomePropertyPage_NoRuleConfigured);
						pageIsValid = false;
					}
				}
			}
			else
			{
				base.ShowK2Error(lvOutcomes, Outcome.Resources.Resource.errOutcomePropertyPage_NoOutcomeConfigured);
				pageIsValid = false;
			}

			if (pageIsValid)
			{
				// Lines are generated once and the box is then cleared, so later validations do
				// not generate them again.
				if (this.chkOutcomePropertyPage_AutoGenLines.IsChecked.Value)
					Common.GenerateDefaultLinesForOutcomes(((Workflow.Authoring.Event)(base.DataObject)).Activity.SucceedingRule as OutcomeSucceedingRule);

				this.chkOutcomePropertyPage_AutoGenLines.IsChecked = false;

				// Brings the event's succeeding rule into line with its activity's after a
				// successful validation.
				Common.SyncActivityAndEventSucceedingRule(((Workflow.Authoring.Event)(base.DataObject)));
			}

			this.pageInErrorState = !pageIsValid;

			return pageIsValid;
		}

		private void SaveData()
		{
		}

		/// <summary>
		/// An empty list turns off every button. Items with no selection enable only Remove All.
		/// With a selection, Edit and Remove are on, Move Up is off at index 0 and Move Down is off
		/// at the last index; for example, with three items and index 2 selected, up is on and down
		/// is off.
		/// </summary>
		private void SetRibbonButtonsAccordingToSelectedItem()
		{
			if (lvOutcomes.Items.Count > 0)
			{
				removeAllRibbonItem.IsEnabled = true;
				if (lvOutcomes.SelectedItems.Count > 0)
				{
					editRibbonItem.IsEnabled = true;
					removeRibbonItem.IsEnabled = true;
					if (lvOutcomes.SelectedIndex == 0)
						moveUpRibbonItem.IsEnabled = false;
					else
						moveUpRibbonItem.IsEnabled = true;
					if (lvOutcomes.SelectedIndex == lvOutcomes.Items.Count - 1)
						moveDownRibbonItem.IsEnabled = false;
					else
						moveDownRibbonItem.IsEnabled = true;

					// Remembers the current selection for the next RefreshListView.
					selectedOutcomeItem = (SourceCode.Workflow.Design.Outcome.Base.OutcomeItem)lvOutcomes.SelectedItem;
				}
				else
				{
					editRibbonItem.IsEnabled = false;
					removeRibbonItem.IsEnabled = false;
					moveUpRibbonItem.IsEnabled = false;
					moveDownRibbonItem.IsEnabled = false;
				}
			}
			else
			{
				editRibbonItem.IsEnabled = false;
				removeRibbonItem.IsEnabled = false;
				removeAllRibbonItem.IsEnabled = false;
				moveUpRibbonItem.IsEnabled = false;
				moveDownRibbonItem.IsEnabled = false;
			}
		}
		
		/// <summary>
		/// Converts a System.Drawing bitmap through PNG into a WPF Image for use as ribbon button
		/// content.
		/// </summary>
		private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
		{
			System.Windows.Controls.Image returnImage = new System.Windows.Controls.Image();
			returnImage.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);

			return returnImage;
		}

		private void RemoveOutcomeItem(SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeitem)
		{
			RemoveOutcomeItem(outcomeitem, false);
		}

		/// <summary>
		/// When confirmation is required, the outcome's name is shown in the question, and Cancel
		/// leaves the item in place. The removal handler is attached only around this Remove call,
		/// so line cleanup runs only for removals started here.
		/// </summary>
		private void RemoveOutcomeItem(SourceCode.Workflow.Design.Outcome.Base.OutcomeItem outcomeitem, bool removeWithoutConfirmation)
		{
			bool removeOutcome = false;

			if (removeWithoutConfirmation == false)
			{
				ModalWindowButtonTypes modalRes = VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Wizards.Resources.MessageBoxTitle_General, string.Format(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.OutcomePropertyPage_OutcomeRemoveConfirmation, outcomeitem.Name), ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.Cancel);
				if (modalRes == ModalWindowButtonTypes.Yes)
					removeOutcome = true;
			}
			else
				removeOutcome = true;

			if (removeOutcome)
			{
				try
				{
					this.OutcomeSucRule.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(OutcomeSucceedingRule_AnyItemRemoving);
					this.OutcomeSucRule.Outcomes.Remove(outcomeitem);
				}
				catch (Exception ex)
				{
					VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
				}
				finally
				{
					this.OutcomeSucRule.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(OutcomeSucceedingRule_AnyItemRemoving);
				}
			}
		}

		#endregion
	}
}
