/*
 * Lists the official-file records held by the hosting wizard and lets the user add, edit and
 * remove them through a modal mini wizard. OnInitialized builds the ribbon and a two-column list
 * bound to a DataTable. PopulateRecordTable rebuilds that table from the collection returned by
 * mGetCollectionToUse, listing only records that have a name or use a process field, so
 * GetCollectionIndex maps a list row back to its collection position. ShowMiniWizard edits a
 * working SPOfficialFiles in _tempOfficialFile and writes it back unless modal_CancelClicked set
 * _modalCanceled. The m-prefixed accessors read from RecordsManagementWizard when DataObject is
 * that type, and otherwise from RecordsManagementPropertyWizard.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
	using System;
	using System.Data;
	using System.Net;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Data;
	using System.Windows.Input;
	using Microsoft.Win32;

	using SourceCode.Framework;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Common;
	using SourceCode.Workflow.Plugins;
	using SourceCode.Workflow.Wizards;
	using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Extensions;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.VisualDesigners;

    using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
	public partial class MultipleRecordsPage: WizardPage
	{
		/// <summary>
		/// The only table of _RecordDataset. Its rows are rebuilt from the collection rather than
		/// edited one by one; only removeAll_Click clears it directly.
		/// </summary>
		DataTable _RecordTable;
		DataSet _RecordDataset;
		/// <summary>
		/// Reset to false just before each modal is shown, set by modal_CancelClicked, and read
		/// after the modal closes to decide whether _tempOfficialFile is committed.
		/// </summary>
		private bool _modalCanceled;

		private ResManager _resourceManager;

		K2Ribbon _listRibbon = new K2Ribbon();
		K2RibbonItem _addFile;
		K2RibbonItem _removeFile;
		K2RibbonItem _editFile;
		K2RibbonItem _removeAll;

		/// <summary>
		/// Working record edited by the mini wizard pages. It reaches the collection only when the
		/// modal was not cancelled.
		/// </summary>
		private SPOfficialFiles _tempOfficialFile;
		K2TextBox _k2PartOfProcessField ;


		#region " Constructors "

		/// <summary>
		/// Constructor for descendant pages
		/// </summary>
		/// <param name="obj">Persistable Container object containing the properties passed from the wizard</param>
		public MultipleRecordsPage(PersistableContainerObject obj)
			: base(obj)
		{
			InitializeComponent();
		}

		/// <summary>
		/// RecordsManagement Wizard Data Object
		/// </summary>
		private RecordsManagementWizard RecordsManagementWizard
		{
			get
			{
				return this.DataObject as RecordsManagementWizard;
			}
		}

		/// <summary>
		/// RecordsManagement Wizard Data Object
		/// </summary>
		private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
		{
			get
			{
				return this.DataObject as RecordsManagementPropertyWizard;
			}
		}

		private SPOfficialFiles _OfficialFile;
		public SPOfficialFiles OfficialFile
		{
			get {return _OfficialFile;}
			set {_OfficialFile = value;}
		}
		#endregion

		#region " Overriden Methods "

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// instantiate ResourceManager

			_resourceManager = new ResManager(SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.RecordsManagementWizard.ResourcePath);
			_resourceManager.InitializeResources(this);

			// create the context menu

			K2ContextMenu addButtonContextMenu = new K2ContextMenu();
			// create the ribbon controls
			_addFile = new K2RibbonItem();
			// The Add button's own click and the first menu item both go to addFile_Click, which
			// opens the mini wizard for a new record that is not a process field.
			_addFile.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonAdd, GetImage(SPSharedResources.Add));
			_addFile.Click += new System.Windows.RoutedEventHandler(addFile_Click);



			K2MenuItem addPageRecord = new K2MenuItem();
			addPageRecord.Header = SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.MultipleRecordsPageCol2 ;
			addPageRecord.Click += new System.Windows.RoutedEventHandler(addFile_Click);


			// This menu item goes through addProcessFields_Click instead, which opens the mini
			// wizard with the process-field flag set.
			K2MenuItem addPartOfProcess = new K2MenuItem();
			addPartOfProcess.Header = SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.MultipleRecordsPageCol1 ;
			addPartOfProcess.Click += new System.Windows.RoutedEventHandler(addProcessFields_Click);

			addButtonContextMenu.Items.Add(addPageRecord);
			addButtonContextMenu.Items.Add(addPartOfProcess);

			_addFile.SetContextMenu(addButtonContextMenu);


			_listRibbon.Items.Add(_addFile);
			_listRibbon.Items.Add(new K2RibbonSeperator());

			_editFile = new K2RibbonItem();
			_editFile.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonEdit, GetImage(SPSharedResources.Edit));
			_editFile.Click += new System.Windows.RoutedEventHandler(editFile_Click);

			_listRibbon.Items.Add(_editFile);
			_listRibbon.Items.Add(new K2RibbonSeperator());

			_removeFile = new K2RibbonItem();
			_removeFile.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemove, GetImage(SPSharedResources.Delete));
			_removeFile.Click += new System.Windows.RoutedEventHandler(removeFile_Click);

			_listRibbon.Items.Add(_removeFile);
			_listRibbon.Items.Add(new K2RibbonSeperator());

			_removeAll = new K2RibbonItem();
			_removeAll.SetContent(Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemoveAll, GetImage(SPSharedResources.DeleteAll));
			_removeAll.Click += new System.Windows.RoutedEventHandler(removeAll_Click);
			_listRibbon.Items.Add(_removeAll);



			// The ribbon sits in row 0 of grdMain and spans both columns, above the list.
			Grid.SetColumn(_listRibbon, 0);
			Grid.SetRow(_listRibbon, 0);
			Grid.SetColumnSpan(_listRibbon, 2);
			grdMain.Children.Add(_listRibbon);

			_RecordTable = new DataTable();
			_RecordDataset = new DataSet();
			// Tables.Add returns the table owned by _RecordDataset. That is the table the list
			// sees through its DataContext, so _RecordTable must refer to it.
			_RecordTable = _RecordDataset.Tables.Add("tbl1");
			lstRecords.Focusable = false;  // no selection just like Checkboxlist
			// Cells hold K2Field objects rather than strings, so they are drawn by the
			// FieldPartRenderer templates below, not as plain text.
			_RecordTable.Columns.Add("Col1", typeof(K2Field));
			_RecordTable.Columns.Add("Col2", typeof(K2Field));

			// Each factory builds a FieldPartRenderer whose K2FieldProperty binds to the DataTable
			// column of the same name. The two templates become the cell templates of the
			// GridView's first two columns, so the view must define at least two columns.
			FrameworkElementFactory txtProcessField = new FrameworkElementFactory(typeof(FieldPartRenderer));
			FrameworkElementFactory txtProcessField2 = new FrameworkElementFactory(typeof(FieldPartRenderer));

			txtProcessField.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col1"));

			txtProcessField2.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col2"));

			DataTemplate addressTemplate = new DataTemplate(typeof(FieldPartRenderer));
			addressTemplate.VisualTree = txtProcessField;

			DataTemplate addressTemplate2 = new DataTemplate(typeof(FieldPartRenderer));
			addressTemplate2.VisualTree = txtProcessField2;

			(lstRecords.View as System.Windows.Controls.GridView).Columns[0].CellTemplate = addressTemplate;
			(lstRecords.View as System.Windows.Controls.GridView).Columns[1].CellTemplate = addressTemplate2;
			lstRecords.DataContext = _RecordDataset;
			// PopulateRecordTable sets IsEnabled on the ribbon items, so it must run after they
			// are created above.
			PopulateRecordTable();
			lstRecords.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(lstRecords_SelectionChanged);
			lstRecords.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(lstRecords_MouseDoubleClick);


			//New Field inliine Edit field part
			_k2PartOfProcessField = new K2TextBox();
			_k2PartOfProcessField.SingleField = true;


			// Sets the title and info text from mEventProperties.Action. LoadData calls it again
			// on every activation.
			ConfigurePageView();
		}

		/// <summary>
		/// The list and the button states are rebuilt each time the page becomes active.
		/// </summary>
		protected override bool OnActivate()
		{
			// Load data
			LoadData();
			return true;
		}

		/// <summary>
		/// No list data is copied here, because edits are written straight into the wizard's
		/// collection by ShowMiniWizard and the remove handlers.
		/// </summary>
		protected override bool OnDeactivate()
		{
			SaveData();
			return true;
		}

		protected override bool OnValidate()
		{
			this.HideErrors();

			// The only check is that at least one row is listed; the error is attached to the
			// list.
			if (this.lstRecords.Items.Count == 0)
			{
				this.ShowK2Error(this.lstRecords, Resources.Resource.errorSpecifyAtLeastOneEntry);
				return false;
			}

			SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;

			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{


				if (_resourceManager != null)
					_resourceManager.Dispose();

				if (_RecordTable != null)
					_RecordTable.Dispose();
				if (_RecordDataset != null)
					_RecordDataset.Dispose();
				if (_addFile != null)
					_addFile.Dispose();
				if (_removeFile != null)
					_removeFile.Dispose();
				if (_editFile != null)
					_editFile.Dispose();
				if (_removeAll != null)
					_removeAll.Dispose();
				if (_k2PartOfProcessField != null)
					_k2PartOfProcessField.Dispose();

				_addFile.Click -= new System.Windows.RoutedEventHandler(addFile_Click);
				_removeFile.Click -= new System.Windows.RoutedEventHandler(removeFile_Click);
				_editFile.Click -= new System.Windows.RoutedEventHandler(editFile_Click);
				_removeAll.Click -= new System.Windows.RoutedEventHandler(removeAll_Click);
				lstRecords.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(lstRecords_SelectionChanged);
				lstRecords.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(lstRecords_MouseDoubleClick);

				lstRecords = null;
				_k2PartOfProcessField = null;

				_removeAll = null;
				_editFile = null;
				_removeFile = null;
				_addFile = null;

			}

			_tempOfficialFile = null;
			_RecordTable = null;
			_RecordTable = null;
			_resourceManager = null;
			base.Dispose(disposing);


		}
		#endregion

		#region " Handle Events "
		/// <summary>
		/// Handle Mouse Double click to show the next page in related to the selected Data item
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstRecords_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

			// Same as Edit. The selection is put back afterwards because ShowMiniWizard always
			// leaves SelectedIndex at -1.
			int selectedRecord = this.lstRecords.SelectedIndex;

			if (selectedRecord != -1)
				this.ShowMiniWizard(selectedRecord, false);

			this.lstRecords.SelectedIndex = selectedRecord;

		}

		/// <summary>
		/// Add more files
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void addFile_Click(object sender, RoutedEventArgs e)
		{
			this.HideErrors();
			// -1 asks for a new record. After a successful add the new record is the last row,
			// because the collection appends and PopulateRecordTable keeps collection order.
			this.ShowMiniWizard(-1, false);

			lstRecords.SelectedIndex = lstRecords.Items.Count - 1;

			// Remove All is enabled exactly when the table has rows.
			if (this._RecordTable.Rows.Count == 0)
			{
				_removeAll.IsEnabled = false;
			}
			else
			{
				_removeAll.IsEnabled = true;

			}
		}



		/// <summary>
		/// Remove Entry from the list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void removeFile_Click(object sender, RoutedEventArgs e)
		{
			this.HideErrors();

			// The row index is mapped to a collection index, because unnamed records get no row.
			// Example: collection [blank, A, B] lists rows [A, B], so row 1 removes collection
			// index 2.
			if (!this.lstRecords.SelectedIndex.Equals(-1))
			{
				SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;
				collectionToUse.RemoveAt(this.GetCollectionIndex(this.lstRecords.SelectedIndex));
				this.PopulateRecordTable();
			}

			// All three buttons follow whether any rows are left after the rebuild.
			if (this.lstRecords.Items.Count == 0)
			{
				_removeFile.IsEnabled = false;
				_editFile.IsEnabled = false;
				_removeAll.IsEnabled = false;
			}


			else
			{


				_removeFile.IsEnabled = true;
				_editFile.IsEnabled = true;
				_removeAll.IsEnabled = true;

			}


			// After the rebuild nothing is selected, so the last remaining row is selected. This
			// raises SelectionChanged, which re-enables Edit and Remove.
			if (lstRecords.SelectedIndex.Equals((int)-1))
			{
				if (!(lstRecords.Items.Count.Equals((int)0)))
				{
					this.lstRecords.SelectedIndex = (this.lstRecords.Items.Count - 1);
				}
			}


		}

		/// <summary>
		/// Remove All entries from list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void removeAll_Click(object sender, RoutedEventArgs e)
		{
			this.HideErrors();
			// The collection and the table are both cleared here, rather than rebuilding the table
			// from the now empty collection.
			SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;
			if ((collectionToUse.Count > 0))
			{
				collectionToUse.Clear();
				_RecordTable.Rows.Clear();
			}

			_editFile.IsEnabled = false;


			// Remove All stays enabled only if rows remain.
			if (this._RecordTable.Rows.Count == 0)
				_removeAll.IsEnabled = false;
			else
				_removeAll.IsEnabled = true;

		}

		/// <summary>
		/// Edit current entry value
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void editFile_Click(object sender, RoutedEventArgs e)
		{
			this.HideErrors();
			// Edit opens the mini wizard on the mapped record and restores the selection that
			// ShowMiniWizard clears on exit.
			int selectedRecord = this.lstRecords.SelectedIndex;

			if (selectedRecord != -1)
				this.ShowMiniWizard(selectedRecord, false);

			this.lstRecords.SelectedIndex = selectedRecord;

		}

		/// <summary>
		/// Handle Modal Cancel button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			this.HideErrors();
			// Only records the cancel. ShowMiniWizard reads the flag after the modal returns and
			// skips the commit when it is set.
			_modalCanceled = true;
		}

		/// <summary>
		/// FIres when the index of the selected data item is changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstRecords_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.HideErrors();
			// Edit and Remove both need a selected row, so they follow SelectedIndex.
			if (!this.lstRecords.SelectedIndex.Equals(-1))
			{
				_removeFile.IsEnabled = true;

				_editFile.IsEnabled = true;

			}
			else
			{
				_removeFile.IsEnabled = false;

				_editFile.IsEnabled = false;

			}
		}

		/// <summary>
		/// Add Process Fields
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void addProcessFields_Click(object sender, RoutedEventArgs e)
		{
			// With IsProcessField true, the new record's Record.PartOfProcess is set, so its row
			// shows PartOfProcessField instead of Name.
			this.ShowMiniWizard(-1, true);

		}

		#endregion
		#region " Private Methods"

		/// <summary>
		/// Show warning message window
		/// </summary>
		/// <param name="Title"></param>
		/// <param name="Message"></param>
		private void ShowMessage(string Title, string Message)
		{
			// The message is owned by the host window handle from mHost and offers only an OK
			// button.
			WizardHost.ModalWindow.ShowMessage(mHost.WindowHandle, Title, Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
		}

		/// <summary>
		/// Add the specified column
		/// </summary>
		/// <param name="ColumnTitle"></param>
		/// <param name="ColumnBindingName"></param>
		/// <param name="ColumnWidth"></param>
		private void AddColumn(string ColumnTitle, string ColumnBindingName, int ColumnWidth)
		{
			GridViewColumn newColumn = new GridViewColumn();
			newColumn.Width = ColumnWidth;
			newColumn.Header = ColumnTitle;
			newColumn.DisplayMemberBinding = new Binding(ColumnBindingName);
			(lstRecords.View as System.Windows.Controls.GridView).Columns.Add(newColumn);

			DataColumn fileNameColumn = new DataColumn(ColumnBindingName);
			_RecordTable.Columns.Add(fileNameColumn);
		}



		/// <summary>
		/// Populate the list
		/// </summary>
		private void PopulateRecordTable()
		{
			try
			{
				// Reset for every record. A row is added only if this becomes true.
				bool newRecord = false;
				SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;
				// An empty collection simply leaves an empty table.
				if (collectionToUse.Count != 0)
				{
					DataRow _newRow;
					string[] field = new string[1];
					_RecordTable.Rows.Clear();


					for (int i = 0; i <= collectionToUse.Count - 1; i++)
					{
						newRecord = false;
						_newRow = _RecordTable.NewRow();
						field = new string[2];

						// A named record is listed only if its Name has parts, and a process-field
						// record is always listed. GetCollectionIndex uses the same test, so the
						// two must be changed together.
						if (!collectionToUse[i].Record.PartOfProcess)
						{
							_newRow[0] = collectionToUse[i].Record.Name.Clone();
							if (collectionToUse[i].Record.Name.Parts.Count > 0)
								newRecord = true;
						}
						else
						{
							_newRow[0] = collectionToUse[i].Record.PartOfProcessField.Clone();
							if (collectionToUse[i].Record.PartOfProcessField.Parts.Count > 0)
								newRecord = true;
						}

						if (collectionToUse[i].Record.PartOfProcess)
						{
							_newRow[0] = collectionToUse[i].Record.PartOfProcessField.Clone(); ;
							newRecord = true;
						}

						SourceCode.Workflow.Design.ValueTypePart myValue = null;
						SourceCode.Workflow.Authoring.K2Field myText = null;

						// Col2 shows the hold count as a K2Field with a single ValueTypePart; a
						// record with 3 holds shows "3". Delete and other actions leave Col2
						// empty, and LoadData hides that column for Delete.
						switch (this.mEventProperties.Action)
						{
							case ActionTypes.PlaceOnHold:
								myValue = new ValueTypePart(collectionToUse[i].Holds.Count.ToString());
								myText = new SourceCode.Workflow.Authoring.K2Field();
								myText.Parts.Add(myValue);
								_newRow[1] = myText.Clone();
								break;
							case ActionTypes.RemoveHold:
								myValue = new ValueTypePart(collectionToUse[i].Holds.Count.ToString());
								myText = new SourceCode.Workflow.Authoring.K2Field();
								myText.Parts.Add(myValue);
								_newRow[1] = myText.Clone();
								break ;
							case ActionTypes.Delete:
								break;
						}
						if (newRecord)
						{
							_RecordTable.Rows.Add(_newRow);
						}
					}
				}
				else
					_RecordTable.Rows.Clear();

				// After any rebuild nothing is selected yet, so Edit and Remove are disabled. If
				// the table is empty the states are left to the caller.
				if (this._RecordTable.Rows.Count > 0)
				{
					_removeFile.IsEnabled = false;
					_editFile.IsEnabled = false;
					_removeAll.IsEnabled = true;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Get Strings for the specified Tags from the resource file
		/// </summary>
		/// <param name="field">Tag String</param>
		/// <returns></returns>
		private string GetResString(string field)
		{
			// Looks up a display string by key in the resource set loaded in OnInitialized.
			return this._resourceManager.ResMngr.GetString(field);
		}

		/// <summary>
		/// Rebuilds the table, then clears the selection and sets the buttons to match. Edit and
		/// Remove always start disabled.
		/// </summary>
		private void InitilizeResource()
		{
			PopulateRecordTable();
			_removeFile.IsEnabled = false;
			_editFile.IsEnabled = false;

			lstRecords.SelectedIndex = -1;

			if (lstRecords.Items.Count == 0)
				_removeAll.IsEnabled = false;
			else
				_removeAll.IsEnabled = true;

		}

		private void ShowMiniWizard(int selectedRecord, bool IsProcessField)
		{

			try
			{

				IWizardHostService WizardHost = SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.RecordsManagementWizard.wizardHost;
				IWizardPage[] WizardPages = null;
				// A new entry starts as a fresh SPOfficialFiles whose process-field flag comes
				// from the caller.
				_tempOfficialFile = new SPOfficialFiles(this.RecordsManagementWizard);
				_tempOfficialFile.Record.PartOfProcess = IsProcessField;


				SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;
				// For an existing row the index is first mapped to the collection position. The
				// pages then work on a clone, so a cancel leaves the stored record untouched.
				if (selectedRecord != -1)
				{
					selectedRecord = this.GetCollectionIndex(selectedRecord);
					_tempOfficialFile = collectionToUse[selectedRecord].Clone();
					// In New mode, an edited record with no holds gets one blank SPRecordHold
					// before the pages open.
					if (_tempOfficialFile.Holds.Count == 0 && (this.Wizard.WizardMode == SourceCode.Framework.WizardModes.New))
						_tempOfficialFile.Holds.Add(new SPRecordHold());

					// For an existing record, the process-field flag comes from whether its stored
					// PartOfProcessField has any parts. It is only set on RecordsManagementWizard.
					if (this.RecordsManagementWizard != null)
						this.RecordsManagementWizard.IsProcessField = _tempOfficialFile.Record.PartOfProcessField.Parts.Count != 0;


				}
				else
				{
					// New records take the flag from the caller on whichever wizard hosts the
					// page. HasDuplicateEntry later reads it back through mIsprocess.
					if (this.RecordsManagementWizard != null)
						this.RecordsManagementWizard.IsProcessField = IsProcessField;
					else
						this.RecordsManagementPropertyWizard.IsProcessField = IsProcessField;

				}

				RecordsConnectionPage RecordsConnPage = null;
				MultipleHoldsPage MultipleHoldPage = null;
				IModalWindow modal = null;

				// Hold actions show the connection page followed by the holds page; Delete shows
				// only the connection page. All pages share _tempOfficialFile.
				switch (mEventProperties.Action)
				{
					case ActionTypes.PlaceOnHold:

						RecordsConnPage = new RecordsConnectionPage(mPropertyWizard, _tempOfficialFile);
						RecordsConnPage.IsEditing = true;
						MultipleHoldPage = new MultipleHoldsPage(mPropertyWizard, _tempOfficialFile);

						WizardPages = new IWizardPage[] { RecordsConnPage, MultipleHoldPage };
						break;
					case ActionTypes.RemoveHold:
						RecordsConnPage = new RecordsConnectionPage(mPropertyWizard, _tempOfficialFile);
						RecordsConnPage.IsEditing = true;
						MultipleHoldPage = new MultipleHoldsPage(mPropertyWizard, _tempOfficialFile);

						WizardPages = new IWizardPage[] { RecordsConnPage, MultipleHoldPage };
						break;
					case ActionTypes.Delete:
						RecordsConnPage = new RecordsConnectionPage(mPropertyWizard, _tempOfficialFile);
						RecordsConnPage.IsEditing = true;

						WizardPages = new IWizardPage[] { RecordsConnPage };
						break;

				}

				try
				{
					modal = WizardHost.ShowModalWindow(WizardPages, new System.Drawing.Size(560, 95), false);

					modal.SetTitle(GetResString("RecordsManagementDisplayName"));

					// The handler is attached and _modalCanceled reset before Show, so a cancel
					// from an earlier run cannot block this commit.
					modal.CancelClicked += this.modal_CancelClicked;

					modal.EnableStandardWizardBehaviour();
					_modalCanceled = false;
					modal.Show();
				}
				finally
				{
					// The modal is disposed and the handler detached on every path, including when
					// Show throws.
					modal.Dispose();
					modal.CancelClicked -= this.modal_CancelClicked;
					modal = null;
				}

				if (!_modalCanceled)
				{
					//empty collection of entries that give no row, such as the blank default entry
					if (this.lstRecords.Items.Count == 0)
						collectionToUse.Clear();

					// An edit replaces the record at the mapped collection index.
					if (selectedRecord != -1)
						collectionToUse[selectedRecord] = _tempOfficialFile;
					else
					{
						// A new record is rejected with a message when another record has the same
						// site URL, library and name. Otherwise a clone of it is appended.
						if (HasDuplicateEntry(_tempOfficialFile, collectionToUse))
						{
							ShowMessage("", Resources.Resource.errorDuplicateEntry);
						}
						else
							collectionToUse.Add(_tempOfficialFile.Clone());
					}
					PopulateRecordTable();
				}

				// Always cleared here. Edit and double-click restore the previous index, and
				// addFile_Click selects the last row.
				this.lstRecords.SelectedIndex = -1;

			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Hide All Errors
		/// </summary>
		private void HideErrors()
		{
			// Errors can sit on the list (from OnValidate) and on the ribbon, so both are cleared.
			this.HideK2Error(lstRecords);
			this.HideK2Error(_listRibbon);
		}

		// Rows are listed only for records with a name or taken from a process field, so a list
		// row is mapped to the collection index of the record behind it.
		private int GetCollectionIndex(int rowIndex)
		{
			SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;
			// Example: collection [A named, B blank, C process field] lists rows A and C. For row
			// 1, A reduces rowIndex to 0, B is skipped, and C returns 2. A row beyond the listed
			// records gives -1.
			for (int i = 0; i < collectionToUse.Count; i++)
			{
				if (collectionToUse[i].Record.PartOfProcess || collectionToUse[i].Record.Name.Parts.Count > 0)
				{
					if (rowIndex == 0)
						return i;
					rowIndex--;
				}
			}
			return -1;
		}

		private string BrokenString(string mString)
		{
			string myString = "";
			try
			{
				myString = mString.Replace("\r", "");
				myString = myString.Replace("\n", "");
				myString = myString.Trim();
				if (myString.Length > 50)
				{
					myString = myString.Substring(0, 50);
				}
			}
			catch
			{
				return mString;

			}
			return myString;
		}

		private void SaveData()
		{
			// The page toggle runs on whichever wizard hosts the page.
			if (this.RecordsManagementWizard != null)
				this.RecordsManagementWizard.ToggleCorrectPages();
			else
				this.RecordsManagementPropertyWizard.ToggleCorrectPages();
		}

		private void LoadData()
		{
			// The table is rebuilt first, so the Items.Count checks below see the current rows.
			InitilizeResource();

			// The help index is chosen by action. Actions not listed keep whatever PageHelpIndex
			// already holds.
			if (this.mEventProperties.Action == ActionTypes.Submit)
				this.PageHelpIndex = "17007";
			if (this.mEventProperties.Action == ActionTypes.PlaceOnHold)
				this.PageHelpIndex = "17011";
			if (this.mEventProperties.Action == ActionTypes.RemoveHold)
				this.PageHelpIndex = "17013";
			if (this.mEventProperties.Action == ActionTypes.UpdateProperties)
				this.PageHelpIndex = "17016";
			if (this.mEventProperties.Action == ActionTypes.CreateFolder)
				this.PageHelpIndex = "17018";




			// For Delete, Col2 is always empty, so the second column is hidden with zero width and
			// the first is widened.
			if (this.mEventProperties.Action == ActionTypes.Delete)
			{
				(lstRecords.View as System.Windows.Controls.GridView).Columns[0].Width = 480;
				(lstRecords.View as System.Windows.Controls.GridView).Columns[1].Width = 0;
			}


			SPOfficialFilesCollection collectionToUse = mGetCollectionToUse;



			_removeFile.IsEnabled = false;
			_editFile.IsEnabled = false;

			lstRecords.SelectedIndex = -1;

			if (lstRecords.Items.Count == 0)
				_removeAll.IsEnabled = false;
			else
				_removeAll.IsEnabled = true;


			// A nonnegative static lastselection on RecordsManagementWizard reselects that row
			// whenever the list has rows, which also re-enables Edit and Remove.
			if (SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.RecordsManagementWizard.lastselection >= 0)
			{
				if (lstRecords.Items.Count > 0)
					lstRecords.SelectedIndex = SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.RecordsManagementWizard.lastselection;
			}

			ConfigurePageView();

		}

		/// <summary>
		/// Process-field entries are never treated as duplicates. Otherwise two records match when
		/// site URL, library and name are all equal under IsFieldsEqual.
		/// </summary>
		private bool HasDuplicateEntry(SPOfficialFiles offFile, SPOfficialFilesCollection collection)
		{
			if (mIsprocess)
				return false;

			foreach (SPOfficialFiles offfile in collection)
			{
				if (IsFieldsEqual(offfile.Record.SiteURL, offFile.Record.SiteURL) && IsFieldsEqual(offfile.Record.Library, offFile.Record.Library) && IsFieldsEqual(offfile.Record.Name, offFile.Record.Name))
				{
					return true;
				}
			}

			return false;
		}


		private bool IsFieldsEqual(SourceCode.Workflow.Authoring.K2Field field1, SourceCode.Workflow.Authoring.K2Field field2)
		{
			// Compares design-time values after lower-casing with the current culture and
			// trimming; " Docs" and "docs" count as equal.
			return field1.DesignTimeValue.ToLower().Trim().Equals(field2.DesignTimeValue.ToLower().Trim());
		}

		private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
		{
			// Converts a System.Drawing bitmap into a WPF Image through a PNG encoding, for the
			// ribbon icons.
			System.Windows.Controls.Image myImage = new System.Windows.Controls.Image();
			myImage.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
			return myImage;
		}

		public void ConfigurePageView()
		{
			// Only Delete and the two hold actions change the title and info text. Other actions
			// keep the text set in markup.
			switch (this.mEventProperties.Action)
			{
				case ActionTypes.Delete:
					pageRecordsManagementMultipleRecordsPage.TitleBarContent = GetResString("pageRecordsManagementMultipleRecordsPageDelete_TitleBarContent");
					pageRecordsManagementMultipleRecordsPage.InfoBarContent = GetResString("pageRecordsManagementMultipleRecordsPageDelete_InfoBarContent");
					break;
				case ActionTypes.PlaceOnHold:
					pageRecordsManagementMultipleRecordsPage.TitleBarContent = GetResString("pageRecordsManagementMultipleRecordsPagePlaceHold_TitleBarContent");
					pageRecordsManagementMultipleRecordsPage.InfoBarContent = GetResString("pageRecordsManagementMultipleRecordsPagePlaceHold_InfoBarContent");
					break;
				case ActionTypes.RemoveHold:
					pageRecordsManagementMultipleRecordsPage.TitleBarContent = GetResString("pageRecordsManagementMultipleRecordsPageRemoveHold_TitleBarContent");
					pageRecordsManagementMultipleRecordsPage.InfoBarContent = GetResString("pageRecordsManagementMultipleRecordsPageRemoveHold_InfoBarConten");
					break;

			}
		}

		public SPOfficialFilesCollection mGetCollectionToUse
		{
			get
			{

				// The collection the list shows is the hosting wizard's own collection; this
				// property returns null when DataObject is neither wizard type.
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.GetCollectionToUse();
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.GetCollectionToUse();
				else
					return null;

			}
		}

		public PropertyBag mEventProperties
		{
			get
			{
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.EventProperties;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.EventProperties;
				else
					return null;

			}
			set
			{
				// The setter writes to every wizard type that DataObject matches.
				if (this.RecordsManagementWizard != null)
					this.RecordsManagementWizard.EventProperties = value;

				if (this.RecordsManagementPropertyWizard != null)
					this.RecordsManagementPropertyWizard.EventProperties = value;

			}

		}

		public CredentialCache mCredentialCache
		{
			get
			{

				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.CredentialCache;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.CredentialCache;
				else
					return null;


			}
		}

		public PropertyWizard mPropertyWizard
		{
			get
			{
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard;
				else
					return null;


			}
		}

		public RecordsManagementEvent mRecordsManagementEvent
		{
			get
			{
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.RecordsManagementEvent;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.RecordsManagementEvent;
				else
					return null;


			}
			set
			{
				if (this.RecordsManagementWizard != null)
					this.RecordsManagementWizard.RecordsManagementEvent = value;
				if (this.RecordsManagementPropertyWizard != null)
					this.RecordsManagementPropertyWizard.RecordsManagementEvent = value;

			}


		}

		public WizardModes mMode
		{
			get
			{

				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.WizardMode;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.WizardMode;
				else
					return WizardModes.New;

			}
		}

		public bool mIsprocess
		{
			get
			{
				// This flag is shared with the wizard. ShowMiniWizard sets it before the modal
				// opens, and HasDuplicateEntry reads it after the modal closes.
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.IsProcessField;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.IsProcessField;
				else
					return false;

			}
			set
			{
				if (this.RecordsManagementWizard != null)
					this.RecordsManagementWizard.IsProcessField = value;

				if (this.RecordsManagementPropertyWizard != null)
					this.RecordsManagementPropertyWizard.IsProcessField = value;
			}
		}

		public IWizardHostService mHost
		{
			get
			{
				// ShowMessage uses this host's window handle as the owner of its message window.
				if (this.RecordsManagementWizard != null)
					return this.RecordsManagementWizard.Host;
				else if (this.RecordsManagementPropertyWizard != null)
					return this.RecordsManagementPropertyWizard.Host;
				else
					return null;

			}
		}

		private void mTogglePages()
		{
			if (this.RecordsManagementWizard != null)
				this.RecordsManagementWizard.ToggleCorrectPages();
			if (this.RecordsManagementPropertyWizard != null)
				this.RecordsManagementPropertyWizard.ToggleCorrectPages();
		}

		#endregion
	}


}
