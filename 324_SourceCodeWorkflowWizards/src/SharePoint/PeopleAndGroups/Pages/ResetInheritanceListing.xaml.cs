/*
 * Lists the SharePoint sites, lists, folders, list items and process-field entries of a user
 * management event and lets the user add, edit and remove them through modal mini wizards.
 * InitializePage and every activation rebuild a DataSet table from
 * EventItem.SharePointPeopleAndGroupsItemCollection and bind it to LvResetInheritanceListing, with
 * each row carrying its item's InternalID so selections map back to collection items. The ribbon,
 * built on the first Loaded event, starts Assign and Edit actions, which open a one-page modal
 * window. MyOK and MyCancel set _bIModalWindowContinue, and the mini wizard methods read that flag
 * right after Show() to decide whether to write the item back and rebuild the table. The
 * SharePointPeopleAndGroupsItem property holds the item being worked on, and _bIsNewItem tells
 * MyOK whether to add it to the collection.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Workflow;
using SourceCode.Workflow.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Design.Helpers;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Configuration;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
	/// <summary>
	/// Interaction logic for ResetInheritanceListing.xaml
	/// </summary>
	public partial class ResetInheritanceListing
	{
		#region Class Scoped Variables
		/// <summary>
		/// Backs the WizardHost property, which is what SharePointValidation and both mini wizard
		/// methods read when they need the host.
		/// </summary>
		public IWizardHostService _IWizardHostService;
		/// <summary>
		/// Backs the SharePointPeopleAndGroupsItem property, the item the current Assign or Edit
		/// action is working on; MyOK adds this instance to the collection when _bIsNewItem is
		/// true.
		/// </summary>
		public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
		/// <summary>
		/// Header text of the column sorted last; GridViewColumnHeader_Click compares the clicked
		/// header with it to decide between toggling the direction and starting a new ascending
		/// sort.
		/// </summary>
		private string _sortColumnName = "name";
		/// <summary>
		/// Set to true by every Assign handler and to false by EditMiniWizard_Click, and read by
		/// MyOK.
		/// </summary>
		private bool _bIsNewItem = false;
		/// <summary>
		/// Created once by CreatePeopleAndGroupsContext and then reused; ConfigureItemCollection
		/// empties it and refills it rather than replacing it.
		/// </summary>
		private DataSet _peopleAndGroupsContext;
		/// <summary>
		/// The only table in the DataSet; code reaches its cells by position, and index 5 holds the
		/// InternalID text that Edit and Remove parse back into a Guid.
		/// </summary>
		private DataTable _peopleAndGroupsTable;
		private DataRow _peopleAndGroupsRow;
		/// <summary>
		/// Stays null until the first Loaded event, and ResetInheritanceListing_Loaded uses that to
		/// build the ribbon only once.
		/// </summary>
		private K2Ribbon _k2Ribbon;
		/// <summary>
		/// Reassigned for each ribbon button, so after Loaded it refers to the last one created
		/// (Remove All).
		/// </summary>
		private K2RibbonItem _k2RibbonItem;
		private SharePointValidation _sharePointValidation;
		private ListSortDirection _sortDirection = ListSortDirection.Ascending;
		/// <summary>
		/// The page array handed to the most recent modal window; Dispose disposes each page in it.
		/// </summary>
		private IWizardPage[] wizardPageCollection;
		private IModalWindow modalWindow;
		/// <summary>
		/// Reassigned for each context menu entry, so after Loaded it refers to the last entry (the
		/// process item entry).
		/// </summary>
		private K2MenuItem k2MenuItem;
		/// <summary>
		/// Reset to false before each modal window is shown, set to true only by MyOK, and read
		/// once Show() has returned.
		/// </summary>
		private bool _bIModalWindowContinue = false;
		#endregion

		#region Constructor Region
		public ResetInheritanceListing(SourceCode.Framework.PersistableContainerObject obj)
			: base(obj)
		{
			InitializeComponent();

			// The ribbon depends on the loaded visual tree, so it is built in the Loaded handler
			// and not here.
			Loaded += new RoutedEventHandler(ResetInheritanceListing_Loaded);

			LvResetInheritanceListing.Focusable = true;
			LvResetInheritanceListing.AllowDrop = true;

			// GridView columns 1 to 4 get templates bound to the K2Field DataColumns of the same
			// names; column 0 keeps its XAML definition.
			InitializeLvFactory(LvResetInheritanceListing, "COLUMNSharePointSite", 1);
			InitializeLvFactory(LvResetInheritanceListing, "COLUMNSharePointList", 2);
			InitializeLvFactory(LvResetInheritanceListing, "COLUMNSharePointFolder", 3);
			InitializeLvFactory(LvResetInheritanceListing, "COLUMNSharePointListItem", 4);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Casts the page's DataObject to UserManagementEvent on every read, so it needs the plugin
		/// context to be set first.
		/// </summary>
		private UserManagementEventItem EventItem
		{
			get
			{
				return (((UserManagementEvent)base.DataObject).EventItem);
			}
		}

		public IWizardHostService WizardHost
		{
			get { return _IWizardHostService; }
			set { _IWizardHostService = value; }
		}

		public UserManagementWizardDefinition WizardDefinition
		{
			get
			{
				return ((UserManagementEvent)base.DataObject).WizardDefinition as UserManagementWizardDefinition;
			}
		}

		public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
		{
			get { return _SharePointPeopleAndGroupsItem; }
			set { _SharePointPeopleAndGroupsItem = value; }
		}

		/// <summary>
		/// Created lazily, and only once WizardHost is set; before that the getter returns null.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				if ((WizardHost != null) && (_sharePointValidation == null))
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set { _sharePointValidation = value; }
		}

		/// <summary>
		/// Created on first use and then cached; Dispose releases it.
		/// </summary>
		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
				}
				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentUICulture;
			}
		}
		#endregion

		#region Class Events

		#region Override Overloads
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Reloads the table each time the page becomes active, so collection changes made
		/// elsewhere in the wizard show up.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();
			return base.OnActivate();
		}

		/// <summary>
		/// Calls Save before the base deactivation logic runs.
		/// </summary>
		protected override bool OnDeactivate()
		{
			Save();
			return base.OnDeactivate();
		}

		/// <summary>
		/// The page is valid only when the list view shows at least one row. Rows are added only in
		/// WizardModes.New, and a process item with no K2SharePointItem entries adds none.
		/// </summary>
		protected override bool OnValidate()
		{
			Boolean isValid = true;

			if (LvResetInheritanceListing.Items.Count == 0)
			{
				ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorResetInheritanceListingRequired", CultureInfo));
				isValid = false;
			}
			else
				HideK2Error(LvResetInheritanceListing);

			if (isValid)
			{
				// Save runs only on the valid path, just before the base validation result is
				// returned.
				Save();
				return base.OnValidate();
			}
			return false;
		}

		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		/// <summary>
		/// InitializePage runs after the base call, so the first load of data happens when the
		/// plugin context arrives.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			InitializePage();
		}

		/// <summary>
		/// Releases owned objects and detaches event handlers when disposing; the fields are
		/// cleared in either case before base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();

				if (_sharePointValidation != null)
					_sharePointValidation.Dispose();

				if (_k2Ribbon != null)
					_k2Ribbon = null;

				if (_k2RibbonItem != null)
				{
					_k2RibbonItem.Dispose();
					_k2RibbonItem = null;
				}

				if (modalWindow != null)
				{
					modalWindow.Dispose();
					modalWindow = null;
				}

				if (_peopleAndGroupsContext != null)
				{
					_peopleAndGroupsContext.Dispose();
				}

				if (_peopleAndGroupsTable != null)
				{
					_peopleAndGroupsTable.Dispose();
				}

				if (wizardPageCollection != null)
				{
					foreach (IWizardPage wizardPage in wizardPageCollection)
					{
						wizardPage.Dispose();
					}
				}

				// Detaches the handler that builds the ribbon so the disposed page holds no Loaded
				// subscription.
				Loaded -= new RoutedEventHandler(ResetInheritanceListing_Loaded);

				if (modalWindow != null)
				{
					modalWindow.FinishClicked -= new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
					modalWindow.OKClicked -= new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
					modalWindow.CancelClicked -= new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyCancel);

					modalWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
					modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
					modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
				}

				if (k2MenuItem != null)
				{
					k2MenuItem.Click -= new RoutedEventHandler(RunSharePointSiteMiniWizard_Click);
					k2MenuItem.Click -= new RoutedEventHandler(RunSharePointListMiniWizard_Click);
					k2MenuItem.Click -= new RoutedEventHandler(RunSharePointFolderMiniWizard_Click);
					k2MenuItem.Click -= new RoutedEventHandler(RunSharePointListItemMiniWizard_Click);
					k2MenuItem.Click -= new RoutedEventHandler(RunK2FieldMiniWizard_Click);
					k2MenuItem.Dispose();
					k2MenuItem = null;
				}

				if (_k2RibbonItem != null)
				{
					_k2RibbonItem.Click -= new RoutedEventHandler(RunSharePointListItemMiniWizard_Click);
					_k2RibbonItem.Click -= new RoutedEventHandler(EditMiniWizard_Click);
					_k2RibbonItem.Click -= new RoutedEventHandler(Remove_Click);
					_k2RibbonItem.Click -= new RoutedEventHandler(Remove_All_Click);
					_k2RibbonItem.Dispose();
					_k2RibbonItem = null;
				}

				if (_peopleAndGroupsContext != null)
				{
					_peopleAndGroupsContext.Dispose();
				}
				if (_peopleAndGroupsTable != null)
				{
					_peopleAndGroupsTable.Dispose();
				}
			}

			// These fields are cleared whether or not disposing is true.
			_sharePointPeopleAndGroupsItem = null;
			_IWizardHostService = null;
			_resourceManager = null;
			_peopleAndGroupsContext = null;
			_peopleAndGroupsTable = null;
			_peopleAndGroupsRow = null;
			_sharePointValidation = null;
			wizardPageCollection = null;

			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Builds the ribbon in this order: 0 Assign, 1 separator, 2 Edit, 3 separator, 4 Remove, 5
		/// separator, 6 Remove All. Indices 2, 4 and 6 are disabled here and enabled by
		/// LvResetInheritanceListing_SelectionChanged, so the order of the Items.Add calls must not
		/// change.
		/// </summary>
		private void ResetInheritanceListing_Loaded(object sender, RoutedEventArgs e)
		{
			//Ribbon already built on an earlier load
			if (_k2Ribbon != null)
				return;

			// Create the ribbon
			_k2Ribbon = new K2Ribbon();

			#region Assign Ribbon Items
			// One Image variable is reused, with a new Image created for each button's icon.
			System.Windows.Controls.Image ribbonImage = null; ;

			ribbonImage = new System.Windows.Controls.Image();
			ribbonImage.Source = CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);

			_k2RibbonItem = new K2RibbonItem();
			_k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonAssign", CultureInfo), ribbonImage);
			// Clicking the Assign button itself adds a list item entry; the context menu attached
			// below offers the other item types.
			_k2RibbonItem.Click += new RoutedEventHandler(RunSharePointListItemMiniWizard_Click);

			// The context menu offers the four SharePoint item types, then a separator, then the
			// process item entry, which opens ProcessPermissionSource instead of PermissionSource.
			K2ContextMenu contextMenu = new K2ContextMenu();

			k2MenuItem = new K2MenuItem();
			k2MenuItem.Header = ResourceManager.GetString("labelRibbonSharePointSite", CultureInfo);
			k2MenuItem.Click += new RoutedEventHandler(RunSharePointSiteMiniWizard_Click);
			contextMenu.Items.Add(k2MenuItem);

			k2MenuItem = new K2MenuItem();
			k2MenuItem.Header = ResourceManager.GetString("labelRibbonSharePointList", CultureInfo);
			k2MenuItem.Click += new RoutedEventHandler(RunSharePointListMiniWizard_Click);
			contextMenu.Items.Add(k2MenuItem);

			k2MenuItem = new K2MenuItem();
			k2MenuItem.Header = ResourceManager.GetString("labelRibbonSharePointFolder", CultureInfo);
			k2MenuItem.Click += new RoutedEventHandler(RunSharePointFolderMiniWizard_Click);
			contextMenu.Items.Add(k2MenuItem);

			k2MenuItem = new K2MenuItem();
			k2MenuItem.Header = ResourceManager.GetString("labelRibbonSharePointListItem", CultureInfo);
			k2MenuItem.Click += new RoutedEventHandler(RunSharePointListItemMiniWizard_Click);
			contextMenu.Items.Add(k2MenuItem);

			contextMenu.Items.Add(new Separator());

			k2MenuItem = new K2MenuItem();
			k2MenuItem.Header = ResourceManager.GetString("labelRibbonK2ProcessItem", CultureInfo);
			k2MenuItem.Click += new RoutedEventHandler(RunK2FieldMiniWizard_Click);
			contextMenu.Items.Add(k2MenuItem);

			_k2RibbonItem.SetContextMenu(contextMenu);
			_k2Ribbon.Items.Add(_k2RibbonItem);
			_k2Ribbon.Items.Add(new K2RibbonSeperator());

			ribbonImage = new System.Windows.Controls.Image();
			ribbonImage.Source = CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.SPSharedResources.Edit, System.Drawing.Imaging.ImageFormat.Png);
			_k2RibbonItem = new K2RibbonItem();
			_k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonEdit", CultureInfo), ribbonImage);
			_k2RibbonItem.Click += new RoutedEventHandler(EditMiniWizard_Click);
			_k2Ribbon.Items.Add(_k2RibbonItem);
			_k2Ribbon.Items.Add(new K2RibbonSeperator());

			ribbonImage = new System.Windows.Controls.Image();
			ribbonImage.Source = CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.SPSharedResources.Delete, System.Drawing.Imaging.ImageFormat.Png);
			_k2RibbonItem = new K2RibbonItem();
			_k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemove", CultureInfo), ribbonImage);
			_k2RibbonItem.Click += new RoutedEventHandler(Remove_Click);
			_k2Ribbon.Items.Add(_k2RibbonItem);			
			_k2Ribbon.Items.Add(new K2RibbonSeperator());

			ribbonImage = new System.Windows.Controls.Image();
			ribbonImage.Source = CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
			_k2RibbonItem = new K2RibbonItem();
			_k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), ribbonImage);
			_k2RibbonItem.Click += new RoutedEventHandler(Remove_All_Click);
			_k2Ribbon.Items.Add(_k2RibbonItem);

			(_k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = false;
			(_k2Ribbon.Items[4] as K2RibbonItem).IsEnabled = false;
			(_k2Ribbon.Items[6] as K2RibbonItem).IsEnabled = false;

			// The ribbon goes into ResetInheritanceListingRibbon only after all its items are
			// added and the disabled states are set.
			ResetInheritanceListingRibbon.Children.Add(_k2Ribbon);
			#endregion
		}

		/// <summary>
		/// Enables Edit, Remove and Remove All on any selection change, including one that empties
		/// the selection; each of those handlers checks SelectedItems.Count itself.
		/// </summary>
		private void LvResetInheritanceListing_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			(_k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = true;
			(_k2Ribbon.Items[4] as K2RibbonItem).IsEnabled = true;
			(_k2Ribbon.Items[6] as K2RibbonItem).IsEnabled = true;
		}

		/// <summary>
		/// Marks the action as an add. In WizardModes.New a fresh site item is created; otherwise
		/// the property keeps whatever item it last held, and that item is passed on.
		/// </summary>
		private void RunSharePointSiteMiniWizard_Click(object sender, RoutedEventArgs e)
		{
			_bIsNewItem = true;

			if (Wizard.WizardMode == WizardModes.New)
			{
				SharePointPeopleAndGroupsItem = new SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem();
				SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite;
			}

			RunMiniWizard(SharePointPeopleAndGroupsItem);
		}

		/// <summary>
		/// Same flow as the site handler, with the new item typed as a list.
		/// </summary>
		private void RunSharePointListMiniWizard_Click(object sender, RoutedEventArgs e)
		{
			_bIsNewItem = true;

			if (Wizard.WizardMode == WizardModes.New)
			{
				SharePointPeopleAndGroupsItem = new SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem();
				SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList;
			}

			RunMiniWizard(SharePointPeopleAndGroupsItem);
		}

		/// <summary>
		/// Same flow as the site handler, with the new item typed as a folder.
		/// </summary>
		private void RunSharePointFolderMiniWizard_Click(object sender, RoutedEventArgs e)
		{
			_bIsNewItem = true;

			if (Wizard.WizardMode == WizardModes.New)
			{
				SharePointPeopleAndGroupsItem = new SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem();
				SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder;
			}

			RunMiniWizard(SharePointPeopleAndGroupsItem);
		}
		/// <summary>
		/// Same flow as the site handler, with the new item typed as a list item; the Assign button
		/// body is also wired here.
		/// </summary>
		private void RunSharePointListItemMiniWizard_Click(object sender, RoutedEventArgs e)
		{
			_bIsNewItem = true;

			if (Wizard.WizardMode == WizardModes.New)
			{
				SharePointPeopleAndGroupsItem = new SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem();
				SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem;
			}

			RunMiniWizard(SharePointPeopleAndGroupsItem);
		}

		/// <summary>
		/// Creates a process item in WizardModes.New and opens the field-based wizard instead of
		/// the SharePoint location wizard.
		/// </summary>
		private void RunK2FieldMiniWizard_Click(object sender, RoutedEventArgs e)
		{
			_bIsNewItem = true;

			if (Wizard.WizardMode == WizardModes.New)
			{
				SharePointPeopleAndGroupsItem = new SharePointPeopleAndGroupsItem();
				SharePointPeopleAndGroupsItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessItem;
			}

			RunK2FieldMiniWizard(SharePointPeopleAndGroupsItem);
		}

		/// <summary>
		/// Every selected row must map to the same collection item. Rows for one process item share
		/// an InternalID, so several of its field rows may be selected together. Example: rows with
		/// IDs 1 and 1 pass; with IDs 1 and 2, the local variable keeps item 1 but the property
		/// moves to item 2, Equals fails, and the mismatch error is shown.
		/// </summary>
		private void EditMiniWizard_Click(object sender, RoutedEventArgs e)
		{			
			_bIsNewItem = false;

			if (LvResetInheritanceListing.SelectedItems.Count == 0)
			{
				ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorResetInheritanceListingRequired", CultureInfo));
				return;
			}

			DataRowView row = LvResetInheritanceListing.SelectedItem as DataRowView;
			IList rowList = LvResetInheritanceListing.SelectedItems;
			SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem = null;

			//If the sharePointPeopleAndGroupsItem does not match for each IList Item show an error
			foreach (object obj in rowList)
			{
				row = obj as DataRowView;

				foreach (SharePointPeopleAndGroupsItem shrptmp in EventItem.SharePointPeopleAndGroupsItemCollection)
				{
					// Column 5 holds the InternalID as text, so it is parsed back into a Guid for
					// the comparison; every match overwrites the property.
					if (shrptmp.InternalID == new Guid(row[5].ToString()))
					{
						if (sharePointPeopleAndGroupsItem == null)
					sharePointPeopleAndGroupsItem = shrptmp;

						SharePointPeopleAndGroupsItem = shrptmp;
					}
				}
				if (!SharePointPeopleAndGroupsItem.Equals(sharePointPeopleAndGroupsItem))
				{
					ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorUserOrGroupListingItemMismatch", CultureInfo));
					return;
				}
			}

			if (SharePointPeopleAndGroupsItem != null)
			{
				// The wizard edits a clone, so a Cancel leaves the collection item as it was.
				// InternalID is set explicitly on the clone so that UpdateCollection can match it
				// to the original by ID.
				SharePointPeopleAndGroupsItem editedItem = SharePointPeopleAndGroupsItem.Clone<SharePointPeopleAndGroupsItem>();
				editedItem.InternalID = SharePointPeopleAndGroupsItem.InternalID;
				if (SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessItem)
				{
					RunMiniWizard(editedItem);
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessItem)
				{
					RunK2FieldMiniWizard(editedItem);
				}
				// Afterwards the property holds a fresh copy of the edited clone, with the same
				// InternalID.
				SharePointPeopleAndGroupsItem = editedItem.Clone<SharePointPeopleAndGroupsItem>();
				SharePointPeopleAndGroupsItem.InternalID = editedItem.InternalID;
			}
		}

		/// <summary>
		/// Removes, for each selected row, the first collection item whose InternalID matches, then
		/// rebuilds the table. Several rows of one process item remove it once, and later rows find
		/// no match.
		/// </summary>
		private void Remove_Click(object sender, RoutedEventArgs e)
		{
			SharePointPeopleAndGroupsItem = null;

			if (LvResetInheritanceListing.SelectedItems.Count == 0)
			{
				ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorResetInheritanceListingRequired", CultureInfo));
				return;
			}

			DataRowView row = LvResetInheritanceListing.SelectedItem as DataRowView;
			IList rowList = LvResetInheritanceListing.SelectedItems;

			foreach (object obj in rowList)
			{
				row = obj as DataRowView;

				foreach (SharePointPeopleAndGroupsItem shrptmp in EventItem.SharePointPeopleAndGroupsItemCollection)
				{
					if (shrptmp.InternalID == new Guid(row[5].ToString()))
					{
						EventItem.SharePointPeopleAndGroupsItemCollection.Remove(shrptmp);
						// Leaving the inner foreach right after Remove is required, because
						// enumeration cannot continue over a collection that has just changed.
						break;
					}
				}
			}

			ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
		}

		/// <summary>
		/// Empties the whole collection without asking for confirmation, then rebuilds the table,
		/// leaving it empty.
		/// </summary>
		private void Remove_All_Click(object sender, RoutedEventArgs e)
		{
			EventItem.SharePointPeopleAndGroupsItemCollection.Clear();
			ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
		}

		/// <summary>
		/// Acts only when the double-click landed on an item, records the row under the cursor, and
		/// then follows the Edit path.
		/// </summary>
		public void LvResetInheritanceListing_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (!Shared.IsListViewItemSelected(e))
			{
				return;
			}
			else
			{
				if (LvResetInheritanceListing.SelectedItems.Count == 0)
				{
					ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorResetInheritanceListingRequired", CultureInfo));
					return;
				}

				_peopleAndGroupsRow = (LvResetInheritanceListing.Items[LvResetInheritanceListing.SelectedIndex] as DataRowView).Row;
				EditMiniWizard_Click(sender, e);
			}
		}

		#endregion

		#region Class Methods
		/// <summary>
		/// Builds a DataTemplate whose FieldPartRenderer binds its K2FieldProperty to the named
		/// DataColumn of the row. The GridView defined in XAML must already contain a column at
		/// Index.
		/// </summary>
		private void InitializeLvFactory(ListView Lv, string ColumnID, int Index)
		{
			//Sets the binding from the dataset table column to the lv column.
			FrameworkElementFactory ValueFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));

			ValueFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(ColumnID));

			DataTemplate ValueTemplate = new DataTemplate(typeof(FieldPartRenderer));

			ValueTemplate.VisualTree = ValueFactory;

			(Lv.View as GridView).Columns[Index].CellTemplate = ValueTemplate;
		}

		/// <summary>
		/// Sets the help index, fills the table, applies localized resources, and then sets the
		/// column headers.
		/// </summary>
		private void InitializePage()
		{
			PageHelpIndex = "21016";
			LoadData();
			InitializeResources();
			LocalizeHeaderCollection();
		}

		private void LoadData()
		{
			ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
		}

		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);
		}

		/// <summary>
		/// Clear empties the rows of the existing DataSet but keeps its schema, and
		/// CreatePeopleAndGroupsContext then refills that same DataSet. Without the Clear, every
		/// activation would add duplicate rows.
		/// </summary>
		private void ConfigureItemCollection(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
		{
			LocalizeHeaderCollection();
			if (_peopleAndGroupsContext != null)
			{
				_peopleAndGroupsContext.Clear();
			}
			_peopleAndGroupsContext = CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection);

			LvResetInheritanceListing.DataContext = _peopleAndGroupsContext;
			// UpdateLayout is forced only when there are rows to lay out.
			if (LvResetInheritanceListing.Items.Count > 0)
			{
				LvResetInheritanceListing.UpdateLayout();
			}
		}

		/// <summary>
		/// Sets localized headers on GridView columns 0 to 4 only; the InternalID DataColumn gets
		/// no header here.
		/// </summary>
		private void LocalizeHeaderCollection()
		{
			(LvResetInheritanceListing.View as GridView).Columns[0].Header = ResourceManager.GetString("labelColumnSource", CultureInfo);
			(LvResetInheritanceListing.View as GridView).Columns[1].Header = ResourceManager.GetString("labelColumnSharePointSite", CultureInfo);
			(LvResetInheritanceListing.View as GridView).Columns[2].Header = ResourceManager.GetString("labelColumnSharePointList", CultureInfo);
			(LvResetInheritanceListing.View as GridView).Columns[3].Header = ResourceManager.GetString("labelColumnSharePointFolder", CultureInfo);
			(LvResetInheritanceListing.View as GridView).Columns[4].Header = ResourceManager.GetString("labelColumnSharePointListItem", CultureInfo);
		}

		/// <summary>
		/// Adds string-typed columns named after the five display columns to the existing table.
		/// The table must exist, and adding a name the table already has throws
		/// DuplicateNameException.
		/// </summary>
		private void CreateColumnCollection()
		{
			CreateColumn("COLUMNSource");
			CreateColumn("COLUMNSharePointSite");
			CreateColumn("COLUMNSharePointList");
			CreateColumn("COLUMNSharePointFolder");
			CreateColumn("COLUMNSharePointListItem");
		}

		/// <summary>
		/// Creates the schema only on the first call: column 0 is the source type as text, columns
		/// 1 to 4 are K2Field, and column 5 is InternalID, typed as string because no type is
		/// given. Rows are added only in WizardModes.New; in any other mode the table stays empty.
		/// </summary>
		private DataSet CreatePeopleAndGroupsContext(SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection)
		{
			if (_peopleAndGroupsContext == null)
			{
				_peopleAndGroupsContext = new DataSet();
				_peopleAndGroupsRow = null;

				_peopleAndGroupsTable = _peopleAndGroupsContext.Tables.Add("ResetInheritanceListingTable");
				DataColumn dc;

				dc = new
				DataColumn("COLUMNSource");
				_peopleAndGroupsTable.Columns.Add(dc);

				dc = new
				DataColumn("COLUMNSharePointSite", typeof(K2Field));
				_peopleAndGroupsTable.Columns.Add(dc);

				dc = new
				DataColumn("COLUMNSharePointList", typeof(K2Field));
				_peopleAndGroupsTable.Columns.Add(dc);

				dc = new
				DataColumn("COLUMNSharePointFolder", typeof(K2Field));
				_peopleAndGroupsTable.Columns.Add(dc);

				dc = new
				DataColumn("COLUMNSharePointListItem", typeof(K2Field));
				_peopleAndGroupsTable.Columns.Add(dc);

				dc = new DataColumn("InternalID");
				_peopleAndGroupsTable.Columns.Add(dc);
			}

			if (Wizard.WizardMode == WizardModes.New)
			{
				foreach (SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem in SharePointPeopleAndGroupsItemCollection)
				{
					if (sharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessItem)
					{
						_peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();

						// Stores the enum member name of the item type, such as SharePointSite, as
						// the source text.
						_peopleAndGroupsRow[0] = sharePointPeopleAndGroupsItem.SharePointItemType.ToString();
						_peopleAndGroupsRow[1] = sharePointPeopleAndGroupsItem.SharePointSite;
						_peopleAndGroupsRow[2] = sharePointPeopleAndGroupsItem.SharePointList;
						_peopleAndGroupsRow[3] = sharePointPeopleAndGroupsItem.SharePointFolder;
						_peopleAndGroupsRow[4] = sharePointPeopleAndGroupsItem.SharePointListItem;
						// The Guid is stored as text in the string column; Edit and Remove turn it
						// back into a Guid with new Guid(row[5].ToString()).
						_peopleAndGroupsRow[5] = sharePointPeopleAndGroupsItem.InternalID;
						_peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
					}
					else if (sharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessItem)
					{
						// Create a row for each process field
						foreach (K2SharePointItem item in sharePointPeopleAndGroupsItem.K2SharePointItemCollection)
						{
							// A process item with three K2SharePointItem entries gives three rows,
							// all with the same InternalID. Only column 4 gets the field, so
							// columns 1 to 3 stay DBNull.
							_peopleAndGroupsRow = _peopleAndGroupsTable.NewRow();

							_peopleAndGroupsRow[0] = sharePointPeopleAndGroupsItem.SharePointItemType.ToString();
							_peopleAndGroupsRow[4] = item.K2Field;
							_peopleAndGroupsRow[5] = sharePointPeopleAndGroupsItem.InternalID;
							_peopleAndGroupsTable.Rows.Add(_peopleAndGroupsRow);
						}
					}
				}
			}

			return _peopleAndGroupsContext;
		}

		/// <summary>
		/// Adds one string column to _peopleAndGroupsTable, which must already exist.
		/// </summary>
		private void CreateColumn(string ColumnBindingName)
		{
			DataColumn C1 = new DataColumn(ColumnBindingName);
			_peopleAndGroupsTable.Columns.Add(C1);
		}

		/// <summary>
		/// Adds a row with only the named column filled; the other cells stay DBNull.
		/// </summary>
		private void CreateColumnContent(string Column, string Content)
		{
			DataRow R1 = _peopleAndGroupsTable.NewRow();
			R1[Column] = Content;
			_peopleAndGroupsTable.Rows.Add(R1);
		}

		/// <summary>
		/// Fills cells by position from index 0; if Content has more entries than the table has
		/// columns, the DataRow indexer throws IndexOutOfRangeException.
		/// </summary>
		private void CreateColumnContent(string[] Content)
		{
			DataRow R1 = _peopleAndGroupsTable.NewRow();

			for (int i = 0; i < Content.Length; i++)
			{
				R1[i] = Content[i];
			}

			_peopleAndGroupsTable.Rows.Add(R1);
		}

		/// <summary>
		/// Shows PermissionSource for the given item in a 560 by 380 modal window. When OK or
		/// Finish was pressed, it replaces the collection entry by InternalID and rebuilds the
		/// table; in either case it unlocks the item. Any exception from the setup or the window is
		/// reported as a generic error on the list view.
		/// </summary>
		private void RunMiniWizard(SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
		{
			try
			{
				SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.PermissionSource wizardPageResetInheritanceSource = new PermissionSource(EventItem.Event);
				wizardPageResetInheritanceSource.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
				wizardPageResetInheritanceSource.WizardHost = WizardHost;

				wizardPageCollection = new IWizardPage[]
				{
					wizardPageResetInheritanceSource
				};

				modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);

				// Each of the page's four SharePoint text boxes gets the modal window as its
				// parent window.
				wizardPageResetInheritanceSource.K2TxTSharePointSite.ParentWindow = (Window)modalWindow.AvalonWindowObject;
				wizardPageResetInheritanceSource.K2TxTSharePointList.ParentWindow = (Window)modalWindow.AvalonWindowObject;
				wizardPageResetInheritanceSource.K2TxTSharePointFolder.ParentWindow = (Window)modalWindow.AvalonWindowObject;
				wizardPageResetInheritanceSource.K2TxTSharePointListItem.ParentWindow = (Window)modalWindow.AvalonWindowObject;


				modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowInheritanceBrowserTitle", CultureInfo));
				modalWindow.FinishClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
				modalWindow.OKClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
				modalWindow.CancelClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyCancel);
				modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);
				// Resetting the flag here keeps an OK from an earlier window from counting for
				// this one.
				_bIModalWindowContinue = false;
				modalWindow.EnableStandardWizardBehaviour();
				modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
				modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				modalWindow.ShowButton(ModalWindowButtonTypes.OK);
				modalWindow.Show();

				// For a new item, MyOK has already added it, so UpdateCollection removes and
				// re-adds the same instance, which moves it to the end of the collection.
				if (_bIModalWindowContinue)
				{
					UnLockForEdit(SharePointPeopleAndGroupsItem);
					UpdateCollection(SharePointPeopleAndGroupsItem);
					ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
				}
				else
				{
					UnLockForEdit(SharePointPeopleAndGroupsItem);
				}
			}
			catch
			{
				ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorSharePointWizardItemException", CultureInfo));
			}
		}

		/// <summary>
		/// Same flow as RunMiniWizard, but it hosts ProcessPermissionSource, which is given the
		/// modal window through its AvalonWindow property.
		/// </summary>
		private void RunK2FieldMiniWizard(SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
		{
			try
			{
				SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages.ProcessPermissionSource wizardPageResetInheritanceSourceFields = new ProcessPermissionSource(EventItem.Event);
				wizardPageResetInheritanceSourceFields.SharePointPeopleAndGroupsItem = SharePointPeopleAndGroupsItem;
				wizardPageResetInheritanceSourceFields.WizardHost = WizardHost;

				wizardPageCollection = new IWizardPage[]
				{
					wizardPageResetInheritanceSourceFields
				};

				modalWindow = WizardHost.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);

				wizardPageResetInheritanceSourceFields.AvalonWindow = (Window)modalWindow.AvalonWindowObject;

				modalWindow.SetTitle(ResourceManager.GetString("labelModalWindowInheritanceBrowserTitle", CultureInfo));
				modalWindow.FinishClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
				modalWindow.OKClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyOK);
				modalWindow.CancelClicked += new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(MyCancel);
				modalWindow.EnabledUndoTransaction(EventItem.Event.Activity.Process);
				_bIModalWindowContinue = false;
				modalWindow.EnableStandardWizardBehaviour();
				modalWindow.ShowButton(ModalWindowButtonTypes.Finish);
				modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				modalWindow.ShowButton(ModalWindowButtonTypes.OK);
				modalWindow.Show();

				// The same continue rule as in RunMiniWizard: update and rebuild on OK or Finish,
				// otherwise only unlock.
				if (_bIModalWindowContinue)
				{
					UnLockForEdit(SharePointPeopleAndGroupsItem);
					UpdateCollection(SharePointPeopleAndGroupsItem);
					ConfigureItemCollection(EventItem.SharePointPeopleAndGroupsItemCollection);
				}
				else
				{
					UnLockForEdit(SharePointPeopleAndGroupsItem);
				}
			}
			catch
			{
				ShowK2Error(LvResetInheritanceListing, ResourceManager.GetString("errorOpeningSharePointProcessItems", CultureInfo));
			}
		}

		/// <summary>
		/// Wired to both Finish and OK. It adds the current item only for Assign actions; for Edit
		/// the write-back is left to UpdateCollection.
		/// </summary>
		public void MyOK(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
		{
			if (_bIsNewItem)
			{
				EventItem.SharePointPeopleAndGroupsItemCollection.Add(SharePointPeopleAndGroupsItem);
			}

			_bIModalWindowContinue = true;
		}

		/// <summary>
		/// Cancel leaves the collection unchanged; the mini wizard method then only unlocks the
		/// item.
		/// </summary>
		public void MyCancel(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
		{
			_bIModalWindowContinue = false;
		}

		/// <summary>
		/// Acts only when the item itself is locked: it clears the lock on each UserOrGroup and
		/// K2UserOrGroup in it, then on the item. An unlocked item keeps any locks on its children.
		/// </summary>
		private void UnLockForEdit(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
		{
			if (sharePointPeopleAndGroupsItem.IsLockedForEdit)
			{
				foreach (UserOrGroup userOrGroup in sharePointPeopleAndGroupsItem.UserOrGroupCollection)
				{
					if (userOrGroup.IsLockedForEdit)
					{
						userOrGroup.IsLockedForEdit = false;
					}
				}
				foreach (K2UserOrGroup k2UserOrGroup in sharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
				{
					if (k2UserOrGroup.IsLockedForEdit)
					{
						k2UserOrGroup.IsLockedForEdit = false;
					}
				}
				sharePointPeopleAndGroupsItem.IsLockedForEdit = false;
			}
		}

		/// <summary>
		/// Replaces the first entry with a matching InternalID and appends the new object at the
		/// end. Example: [A(1), B(2), C(3)] with an edited B' (ID 2) becomes [A, C, B']. With no
		/// match, nothing changes. Returning right away matters because the loop's index no longer
		/// matches the changed collection.
		/// </summary>
		private void UpdateCollection(SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem)
		{
			for (int i = 0; i < EventItem.SharePointPeopleAndGroupsItemCollection.Count; i++)
			{
				SharePointPeopleAndGroupsItem tempSharePointPeopleAndGroupsItem = EventItem.SharePointPeopleAndGroupsItemCollection[i];
				if (tempSharePointPeopleAndGroupsItem.InternalID == sharePointPeopleAndGroupsItem.InternalID)
				{
					EventItem.SharePointPeopleAndGroupsItemCollection.Remove(tempSharePointPeopleAndGroupsItem);
					EventItem.SharePointPeopleAndGroupsItemCollection.Add(sharePointPeopleAndGroupsItem);
					return;
				}
			}
		}

		/// <summary>
		/// Ignores clicks that did not hit a header with a column. Clicking the same header again
		/// flips the direction, and clicking another header starts an ascending sort. Example:
		/// clicking the site header twice sorts ascending, then descending. The header text, which
		/// is localized, is what gets passed as the sort name.
		/// </summary>
		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader) || ((GridViewColumnHeader)e.OriginalSource).Column == null)
			{
				return;
			}
			string strHeader = ((GridViewColumnHeader)e.OriginalSource).Column.Header.ToString();
			if (strHeader.Equals(_sortColumnName))
			{
				if (_sortDirection == ListSortDirection.Ascending)
				{
					_sortDirection = ListSortDirection.Descending;
				}
				else
				{
					_sortDirection = ListSortDirection.Ascending;
				}
			}
			else
			{
				_sortColumnName = strHeader;
				_sortDirection = ListSortDirection.Ascending;
			}
			Shared.SetListViewSorting(LvResetInheritanceListing, _sortColumnName, _sortDirection);
		}

		/// <summary>
		/// Always returns true; OnDeactivate and OnValidate call it.
		/// </summary>
		private bool Save()
		{

			bool success = true;

			return success;
		}
		#endregion
	}
}
