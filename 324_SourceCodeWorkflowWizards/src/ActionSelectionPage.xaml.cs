/*
 * A wizard page that offers two event actions, one for lists and one for list items, and lets the
 * user pick one. It shows the choice already stored in the events definition and writes the user's
 * choice back to it. OnSetPluginContext and Page_Loaded both call InitializeResources, which
 * builds the selector once, and then LoadData, which selects the stored action. While the user
 * clicks, the selection handler updates ActionType and shows or hides metadata on the
 * "pageMetaDataSettings" page. OnValidate requires a selection and then calls SaveData, which maps
 * the action to an index and starts a fresh event item when that index changes.
 */
using System;using System.IO;using System.Drawing;using System.Windows;using System.Windows.Controls;using System.Windows.Data;using System.Windows.Markup;using System.Windows.Threading;using System.Reflection;using System.Diagnostics;using System.Windows.Input;using System.Windows.Media;using System.Windows.Media.Animation;using System.Collections.Generic;using System.Collections.ObjectModel;using System.Reflection.Emit;using SourceCode.Framework;using SourceCode.Workflow.WizardFramework;using SourceCode.Framework.Wizards;using SourceCode.Framework.Wizards.Configuration;using SourceCode.Workflow.Management;using SourceCode.Workflow.WizardFramework.Controls;using SourceCode.Workflow.Common;using SourceCode.Clients.Control;using SourceCode.Workflow.Authoring;using SourceCode.Workflow.Design;using SourceCode.SmartObjects.Client;using SourceCode.Designer.UserControls;using SourceCode.Workflow.VisualDesigners.WizardHost;using SourceCode.EnvironmentSettings.Client;using sm = SourceCode.SmartObjects.Management;using so = SourceCode.SmartObjects.Authoring;using SourceCode.Workflow.WizardFramework.Localization;using SourceCode.Workflow.Design.SharePoint.Common;using SourceCode.Workflow.Design.SharePoint.Events;using SourceCode.Workflow.Common.SharePoint.Events;using SourceCode.Workflow.Wizards.SharePoint.Common;namespace SourceCode.Workflow.Wizards.SharePoint.Events { public partial class ActionSelectionPage {

#region Fields

		private PropertyWizard _propertyWizard = null;
		private WizardData _wizardData = null;
		private ResManager _resMngr = null;

		private K2ActionSelector actionSelector = null;
		private K2ActionItem groupItem1 = null;
		private K2ActionItem action1 = null;
		private K2ActionItem action2 = null;
		private K2ActionItem action3 = null;

		#endregion

		#region Properties

		/// <summary>
		/// Returns the DataObject as an EventsPropertyWizardDefinition.
		/// </summary>
		private EventsPropertyWizardDefinition PropertyWizardDefinition { get { return DataObject as EventsPropertyWizardDefinition; } }

		/// <summary>
		/// The getter prefers Wizard whenever it is non-null and caches it in _propertyWizard. It
		/// returns a value assigned through the setter only while Wizard is null, and it throws
		/// when both are null.
		/// </summary>
		public PropertyWizard PropertyWizard
		{
			get 
			{ 
				if (_propertyWizard == null && Wizard == null)
				{
					throw new NullReferenceException("PropertyWizard cannot be null.");
				}
				else if (Wizard != null)
				{
					_propertyWizard = Wizard;
				}

				return _propertyWizard; 
			}
			set { _propertyWizard = value; }
		}

		public WizardData WizardData
		{
			get { return _wizardData; }
			set { _wizardData = value; }
		}

		public ResManager ResMngr
		{
			get
			{
				if (_resMngr == null)
				{
					// Created lazily on first access and disposed in Dispose, so a later access
					// after disposal would build a new one.
					_resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
				}
				return _resMngr;
			}
		}

		public System.Globalization.CultureInfo CI
		{
			get { return System.Globalization.CultureInfo.CurrentUICulture; }
		}
		#endregion

        #region Constructors

        /// <summary>
        /// The wizard is stored in Wizard, so the PropertyWizard getter returns it from here on.
        /// </summary>
        public ActionSelectionPage(PropertyWizard wizard, PersistableContainerObject obj, WizardData wizardData) : base(obj)
		{
            //
            // Required to initialize variables
            //
            InitializeComponent();

			this.PageHelpIndex = "03002";
			this.Wizard = wizard;
			_wizardData = wizardData;
		}

		#endregion

		#region OnSetPluginContext

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			// Order matters: LoadData returns early while actionSelector is null, so the selector
			// must be built first.
			InitializeResources();
			LoadData();
		}

		#endregion

		#region OnActivate/OnDeactivate/OnValidate

		protected override bool OnActivate()
		{
			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Checks that an item is selected before SaveData runs, so SaveData is only reached with a
		/// selection. Returning false keeps the user on this page.
		/// </summary>
		protected override bool OnValidate()
		{
			if (actionSelector.SelectedItem == null)
			{
				ShowK2Error(actionSelector, "**No action was selected. Cannot continue without selecting an action");
				return false;
			}

			SaveData();
			return true;
		}

		#endregion

		#region InitializeResources

		public void InitializeResources()
		{
			ResMngr.InitializeResources(this as WizardPage);
			AddActions();
		}

		/// <summary>
		/// Each item's Tag holds an ActionTypes value, which SaveData casts back, so any added item
		/// must be tagged the same way. Because of the null guard, the repeated calls from
		/// OnSetPluginContext and Page_Loaded add the items only once.
		/// </summary>
		private void AddActions()
		{
			// Only load the tabs once.
			if (actionSelector == null)
			{
				actionSelector = new K2ActionSelector();
				actionSelector.SelectedItemChanged +=
					new RoutedPropertyChangedEventHandler<Object>(actionSelector_SelectedItemChanged);

				action1 = new K2ActionItem();
				action1.Text = EventsResources.labelEventsForLists;
				action1.Tag = ActionTypes.EventsForLists;
				action1.DoubleClick += new MouseButtonEventHandler(action_DoubleClick);
				actionSelector.Items.Add(action1);

				action2 = new K2ActionItem();
				action2.Text = EventsResources.labelEventsForListItems;
				action2.Tag = ActionTypes.EventsForListItems;
                action2.DoubleClick += new MouseButtonEventHandler(action_DoubleClick);
                actionSelector.Items.Add(action2);

				grdActions.Children.Add(actionSelector);
			}
		}

		#endregion

		#region LoadData/SaveData

		internal void LoadData()
		{
			try
			{
				if (actionSelector == null) return;

				// Default the focus to the action selector.
				actionSelector.Focus();

				// Only the lists and list-items types select an item. The changeset types and any
				// other value leave nothing selected, so OnValidate refuses to continue until the
				// user picks an action.
				switch (PropertyWizardDefinition.ActionType )
				{
					case ActionTypes.EventsForLists:
						action1.IsSelected = true;
						break;
					case ActionTypes.EventsForListItems:
						action2.IsSelected = true;
						break;
				   case ActionTypes.EventsForListItemsChangeset:
						
						break;
					case ActionTypes.EventsForListChangeset:
						
						break;
				}
			}
			catch
			{
				// Any exception while loading, for example when DataObject is not an
				// EventsPropertyWizardDefinition, is reported in a message box and not rethrown.
				ModalWindow.ShowMessage(Wizard.Host.WindowHandle, EventsResources.errorWindowTitle,
				                        EventsResources.errorUnknownErrorLoadingData.Replace("{0}",
				                                                                             EventsResources.errorLoadAction),
				                        ModalWindowButtonTypes.OK);
			}
		}

		private void SaveData()
		{
			try
			{
				// determine the selected action item.
				int currentSelection = -1;

				// The selector only holds the two items built in AddActions, so the switch below
				// yields 1 for list items or 2 for lists. Without a selection the index stays -1.
				var selectedItem = actionSelector.SelectedItem as K2ActionItem;

				if (selectedItem != null)
				{
					PropertyWizardDefinition.ActionType =
						(ActionTypes) selectedItem.Tag;

					switch( PropertyWizardDefinition.ActionType )
					{
						case ActionTypes.EventsForListChangeset:
							currentSelection = 0;
							break;
						case ActionTypes.EventsForListItems:
							currentSelection = 1;
							break;
						case ActionTypes.EventsForLists:
							currentSelection = 2;
							break;
						case ActionTypes.None:
							currentSelection = 3;
							break;
					}
				}

				#region Reset Page Valid State
				// A changed index replaces CurrentItem with a new SPEventItem and drops its
				// earlier settings. For example, if the stored index is 2 (lists) and the user
				// picks list items, 1 differs from 2 and a new item is made. Validating the same
				// choice again keeps the item. EventSourceType is then recomputed from ActionType
				// in either case.
				if (currentSelection != PropertyWizardDefinition.SelectedAction)
				{
					PropertyWizardDefinition.SelectedAction = currentSelection;

					// Load as new item then.
					PropertyWizardDefinition.CurrentItem = new SPEventItem(PropertyWizardDefinition);
				}

				// Set the type in case of no XML file values

				PropertyWizardDefinition.CurrentItem.EventSourceType = EventsCommon.GetEventSourceType(PropertyWizardDefinition.ActionType);
				#endregion
			}
			catch
			{
				ModalWindow.ShowMessage(Wizard.Host.WindowHandle, EventsResources.errorWindowTitle, EventsResources.errorUnknownErrorLoadingData.Replace("{0}", EventsResources.errorSaveAction),ModalWindowButtonTypes.OK);
			}
		}
		#endregion

		#region EventHandling

		/// <summary>
		/// Runs the same sequence as OnSetPluginContext. The guard in AddActions keeps a second
		/// call from duplicating the items.
		/// </summary>
		protected void Page_Loaded(Object sender, EventArgs e)
		{
			InitializeResources();
			LoadData();
		}

		/// <summary>
		/// ActionType is written here as soon as the selection changes, before validation. SaveData
		/// compares SelectedAction, not ActionType, so this early write does not hide a change from
		/// it.
		/// </summary>
		private void actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			var miniWizardPage = Wizard.Pages["pageMetaDataSettings"] as MiniWizardPages.MetaDataSettingsPage;

			// Metadata is shown by default and hidden only when the lists action is selected.
			// RefreshPage then applies the flag to the other page.
			miniWizardPage.HideMetaData = false;

			if( action1.IsSelected )
			{
				PropertyWizardDefinition.ActionType = ActionTypes.EventsForLists;
				miniWizardPage.HideMetaData = true;
			}

			if( action2.IsSelected )
				PropertyWizardDefinition.ActionType = ActionTypes.EventsForListItems;

			miniWizardPage.RefreshPage();
		}

		/// <summary>
		/// Both items share this handler, so a double-click on either one moves the host to the
		/// next page.
		/// </summary>
		private void action_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Wizard.Host.ShowNextPage();
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Handlers are removed with new delegate instances. This works because delegate removal
		/// matches on target and method, not on the instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (actionSelector != null)
				{
					actionSelector.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<Object>(actionSelector_SelectedItemChanged);
					actionSelector.Dispose();
					actionSelector = null;
				}

				if (action1 != null)
				{
					action1.DoubleClick -= new MouseButtonEventHandler(action_DoubleClick);
					action1.Dispose();
					action1 = null;
				}

                	if (action2 != null)
				{
					action2.DoubleClick -= new MouseButtonEventHandler(action_DoubleClick);
					action2.Dispose();
					action2 = null;
				}

                	if (action3 != null)
				{
					action3.Dispose();
					action3 = null;
				}

				if (_resMngr != null)
				{
					_resMngr.Dispose();
				}

                // Only the references to the named elements are dropped here. The elements
                // themselves are not disposed.
                grdActions = null;
                grdMain = null;
                groupItem1 = null;
                pageActionSelection = null;
			}

			// These fields are cleared whether or not disposing is true. The resource manager
			// itself is disposed only in the disposing branch.
			_resMngr = null;
			_propertyWizard = null;
			_wizardData = null;

			base.Dispose(disposing);
		}

		#endregion
	}
}
