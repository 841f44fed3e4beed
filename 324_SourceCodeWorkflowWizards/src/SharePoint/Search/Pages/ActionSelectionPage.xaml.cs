/*
 * Shows a wizard page where the user names a SharePoint search event and picks one of two actions,
 * search by list names or search by list type. The constructor stores the event, its item and its
 * definitions, then builds the action selector and preselects the item that matches the stored
 * action type. When the wizard moves on, OnValidate checks the name and the selection and then
 * calls SaveData. SaveData writes the action type and name back and sets the static
 * SearchWizard.ActionSelectionChanged flag. OnValidate reads that flag straight after to decide
 * whether to reset values tied to the earlier action.
 */
using System;
using System.Windows;

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
	/// <summary>
	/// Interaction logic for ActionSelectionPage.xaml
	/// </summary>
	public partial class ActionSelectionPage : SourceCode.Workflow.WizardFramework.WizardPage
	{
		/// <summary>
		/// Holds the property wizard definition passed to the constructor; SaveData writes the
		/// chosen action index into it only when the action type changes.
		/// </summary>
		SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition _propWizDefinition;
		SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;
		SourceCode.Workflow.WizardFramework.Controls.K2ActionSelector _actionSelector;

		/// <summary>
		/// Treeview item control for action
		/// </summary>
		SourceCode.Workflow.WizardFramework.Controls.K2ActionItem _action1;

		/// <summary>
		/// Treeview item control for action
		/// </summary>
		SourceCode.Workflow.WizardFramework.Controls.K2ActionItem _action2;

		SourceCode.Workflow.Design.SharePoint.Search.SearchWizardDefinition _wizardDef;
		SourceCode.Workflow.Design.SharePoint.Search.SearchEvent _event;

		public Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition PropWizDefinition
		{
			get { return _propWizDefinition; }
		}

		public WizardFramework.Localization.ResManager ResMngr
		{
			get
			{
				// Created on first use and disposed in Dispose, so every resource lookup on this
				// page shares one manager.
				if (_resMngr == null) { _resMngr = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources"); }
				return _resMngr;
			}
		}

		Design.SharePoint.Search.SearchEventItem EventItem
		{
			// Reads the data object given to the base constructor; the as-cast yields null if that
			// object is not a SearchEventItem.
			get { return base.DataObject as Design.SharePoint.Search.SearchEventItem; }
		}

		public Design.SharePoint.Search.SearchWizardDefinition WizardDefinition
		{
			// Reads through _event on every call, so it is only usable until Dispose nulls _event.
			get { return _event.WizardDefinition as Design.SharePoint.Search.SearchWizardDefinition; }
		}

		public ActionSelectionPage(Design.SharePoint.Search.SearchEventItem searchEventItem, Design.SharePoint.Search.SearchEvent searchEvent, Design.SharePoint.Search.SearchPropertyWizardDefinition propWizDefinition)
			: base(searchEventItem)
		{
			this.PageHelpIndex = "19002";

			// set stateful variable eventItem and _prop
			_propWizDefinition = propWizDefinition;
			_event = searchEvent;
			// Cached once here because OnDeactivate writes the event name into this definition.
			_wizardDef = searchEvent.WizardDefinition as Design.SharePoint.Search.SearchWizardDefinition;
			
			// XAML init
			InitializeComponent();

			// Control Initialization
			InitializeK2Textbox();

			// action selection
			AddActions();
		}

		private void InitializeResources()
		{
			ResMngr.InitializeResources(this);
		}

		#region Custom Functions and Events

		private void AddActions()
		{
			// Builds the selector only once, so calling this again adds no duplicate items or
			// handlers.
			if (_actionSelector == null)
			{
				_actionSelector = new WizardFramework.Controls.K2ActionSelector();
				_actionSelector.SelectedItemChanged += _actionSelector_SelectedItemChanged;
				_action1 = new WizardFramework.Controls.K2ActionItem();
				_action1.Text = Common.Resources.Resources.actionListSearch;
				// SaveData switches on these Tag strings, so a renamed tag falls through and
				// leaves the action type at SearchListNames.
				_action1.Tag = "SearchListNames";
				_action1.DoubleClick += _action2_DoubleClick;
				_actionSelector.Items.Add(_action1);

				_action2 = new WizardFramework.Controls.K2ActionItem();
				_action2.Text = Common.Resources.Resources.actionListTypeSearch;
				_action2.Tag = "SearchListType";
				_action2.DoubleClick += _action1_DoubleClick;
				_actionSelector.Items.Add(_action2);

				grdActions.Children.Add(_actionSelector);

				// bind persisted"
				LoadData();
			}
		}

		private void _actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
		}

		/// <summary>
		/// Both double-click handlers only show the next page, so double-clicking either item moves
		/// the wizard on.
		/// </summary>
		void _action1_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			base.Wizard.Host.ShowNextPage();
		}

		void _action2_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			base.Wizard.Host.ShowNextPage();
		}

		protected override bool OnValidate()
		{
			bool isValid = true;
			string errorMessage = string.Empty;

			// The checks run in order: an invalid name marks the text box and stops there, so the
			// selection is only checked once the name passes.
			if (Validation.StandardValidation.IsValidK2ObjectName(_event, txtEventName.DesignTimeValue, out errorMessage) == false)
			{
				this.ShowK2Error(txtEventName, errorMessage);
				isValid = false;
			}
			else if (_actionSelector.SelectedItem == null)
			{
				this.HideK2Error(txtEventName);
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Common.Resources.Resources.errorWindowTitle, "Select an action to continue.", string.Empty, SourceCode.Framework.ModalWindowButtonTypes.OK);
				isValid = false;
			}
			else
			{
				this.HideK2Error(txtEventName);
				// SaveData must run before the flag is read, because it sets
				// ActionSelectionChanged. SaveData catches its own exceptions, so isValid stays
				// true even if saving fails.
				this.SaveData();

				if (SharePoint.Search.SearchWizard.ActionSelectionChanged)
				{
					// Only when the action type differs from the stored one: values set up for the
					// old action are reset, and the list name and site URL parts are emptied.
					this.EventItem.ResetValuesForActionChange();
					
					this.WizardDefinition.DesignTimeListName.Parts.Clear();
					this.WizardDefinition.DesignTimeSiteURL.Parts.Clear();
				}
			}

			return isValid;
		}

		#endregion Custom Functions and Events

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			this.InitializeResources();
			// Builds the text box field from the event's current name once the plugin context is
			// set.
			this.txtEventName.K2Field = SharePoint.Common.Shared.GetNewK2Field(_event.Name);
		}

		/// <summary>
		/// Activates the page and allows any custom page setup/data binding.
		/// </summary>
		/// <remarks> When a page is not activates, there is no need to put heavy logic in the UI thread.
		/// Do this work only when the page is visible on the screen.
		/// </remarks>
		protected override bool OnActivate()
		{
			// Set on every activation so that dialogs opened from the text box have the wizard
			// window as their owner.
			this.txtEventName.ParentWindowHandle = this.Wizard.Host.WindowHandle;
			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			// Saves the field value even when validation has not run, and always lets the page be
			// left.
			_wizardDef.EventName = this.txtEventName.K2Field;
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resMngr != null)
				{
					// Disposes the page's own controls and detaches handlers only when disposing
					// is true.
					_resMngr.Dispose();
				}

				if (txtEventName != null)
				{
					txtEventName.Dispose();
					txtEventName = null;
				}

				// dispose action selection items
				if (_action1 != null)
				{
					_action1.DoubleClick -= this._action1_DoubleClick;
					_action1.Dispose();
					_action1 = null;
				}

				if (_action2 != null)
				{
					_action2.DoubleClick -= this._action2_DoubleClick;
					_action2.Dispose();
					_action2 = null;
				}

				if (_actionSelector != null)
				{
					_actionSelector.SelectedItemChanged -= this._actionSelector_SelectedItemChanged;
					_actionSelector.Dispose();
					_actionSelector = null;
				}
			}

			// These references are cleared whatever the value of disposing, so the properties
			// built on them stop working after this.
			_resMngr = null;
			_propWizDefinition = null;
			_wizardDef = null;
			_event = null;

			base.Dispose(disposing);
		}

		#region Load/Save Data

		/// <summary>
		/// Loads the SearchEvent data from the event item into the UI
		/// </summary>
		internal void LoadData()
		{
			try
			{
				_actionSelector.Focus();
				// Preselects the item for the stored type. Any other value leaves both items
				// unselected, and OnValidate then asks for a selection.
				switch (this.EventItem.ActionType)
				{
					case SourceCode.Workflow.Common.SharePoint.Search.ActionType.SearchListType:
						_action2.IsSelected = true;
						break;
					case SourceCode.Workflow.Common.SharePoint.Search.ActionType.SearchListNames:
						_action1.IsSelected = true;
						break;
					default:
						break;
				}

			}
			catch (NullReferenceException ex)
			{
				// A null reference closes the whole wizard host; any other exception only shows a
				// message and leaves the page open.
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Common.Resources.Resources.errorWindowTitle, Common.Resources.Resources.errorSeriousErrorLoadingData.Replace("{0}", Common.Resources.Resources.errorLoadAction), ex.Message, SourceCode.Framework.ModalWindowButtonTypes.OK);
				this.Wizard.Host.Close(false);
			}
			catch (Exception ex)
			{
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Common.Resources.Resources.errorWindowTitle, Common.Resources.Resources.errorUnknownErrorLoadingData.Replace("{0}", Common.Resources.Resources.errorLoadAction), ex.Message, SourceCode.Framework.ModalWindowButtonTypes.OK);
			}
		}

		/// <summary>
		/// Binds the data from the page into the search event's wizard definition
		/// </summary>
		void SaveData()
		{
			try
			{
				// If the Tag is null or unmatched, the index stays at -1 and the type stays at
				// SearchListNames. For example, Tag "SearchListType" gives index 0 and Tag
				// "SearchListNames" gives index 1.
				var index = -1;

				var actionType = SourceCode.Workflow.Common.SharePoint.Search.ActionType.SearchListNames;
				// This cast gives null when no item is selected, so OnValidate asks for a
				// selection before SaveData runs.
				var item = _actionSelector.SelectedItem as WizardFramework.Controls.K2ActionItem;

				if (item.Tag != null)
				{
					switch (item.Tag.ToString())
					{
						case "SearchListType":
							actionType = SourceCode.Workflow.Common.SharePoint.Search.ActionType.SearchListType;
							index = 0;
							break;
						case "SearchListNames":
							actionType = SourceCode.Workflow.Common.SharePoint.Search.ActionType.SearchListNames;
							index = 1;
							break;
					}
				}

				// set flag if the action selection changed
				if (actionType != this.EventItem.ActionType)
				{
					// The index and the flag change only when the type differs, so the flag tells
					// OnValidate whether to reset the dependent values.
					this.PropWizDefinition.SelectedAction = index;
					Search.SearchWizard.ActionSelectionChanged = true;
				}
				else
				{
					Search.SearchWizard.ActionSelectionChanged = false;

				}

				// The stored action type and event name are overwritten on every save, whether or
				// not the type changed.
				this.EventItem.ActionType = actionType;
				_event.Name = this.txtEventName.DesignTimeValue;
			}
			catch (NullReferenceException ex)
			{
				// As in LoadData, a null reference closes the wizard, while other exceptions only
				// show a message.
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Common.Resources.Resources.errorWindowTitle, Common.Resources.Resources.errorSeriousErrorLoadingData.Replace("{0}", Common.Resources.Resources.errorSaveAction), ex.Message, SourceCode.Framework.ModalWindowButtonTypes.OK);
				this.Wizard.Host.Close(false);
			}
			catch (Exception ex)
			{
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Common.Resources.Resources.errorWindowTitle, Common.Resources.Resources.errorUnknownErrorLoadingData.Replace("{0}", Common.Resources.Resources.errorSaveAction), ex.Message, SourceCode.Framework.ModalWindowButtonTypes.OK);
			}
		}

		#endregion Load/Save Data

		/// <summary>
		/// Perform initial setup.
		/// </summary>
		void InitializeK2Textbox()
		{
			// Marks the event name as required input for the text box.
			this.txtEventName.IsRequired = true;
		}
	}
}
