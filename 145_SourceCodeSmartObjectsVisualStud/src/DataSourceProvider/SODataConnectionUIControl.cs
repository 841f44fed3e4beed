using System;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using SourceCode.Data.Common;
using SourceCode.Data.Design;
using SourceCode.Data.Properties;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
	/// <summary>
	/// General form to hold all of the connection UI
	/// </summary>
	[ToolboxItem(false)]
	public partial class SODataConnectionUIControl : DataConnectionUIControl
	{
		#region Enumerations

		/// <summary>
		/// Busy and Failed stop txtSmartObjects_TextChanged from writing the text into
		/// ConnectionProperties. Success is also set from progress 99 or more, before the worker
		/// completes.
		/// </summary>
		private enum LoadStatus
		{
			Empty = 0,
			Busy,
			Failed,
			Success
		}

		#endregion Enumerations

		#region Class Members

		/// <summary>
		/// Guards _selectorUI. The writer lock is taken to create or drop it, and the reader lock
		/// to use it. Reader locks may nest on one thread, but this thread must not ask for the
		/// writer lock while it holds a reader lock.
		/// </summary>
		private ReaderWriterLock _rwLock = new ReaderWriterLock();
		/// <summary>
		/// _chkIsAssigned and _txtIsAssigned stop the checkbox and text box handlers from setting
		/// each other in a loop.
		/// </summary>
		private bool _chkIsAssigned;
		private bool _txtIsAssigned;
		private bool _allowCancel;
		private LoadStatus _loadStatus;
		private string _allSmartObjects;
		private string _selectedSmartObjects;
		private DataTable _dataSources;
		private SmartObjectsSearchForm _selectorUI;

		#endregion Class Members

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public SODataConnectionUIControl()
		{
			InitializeComponent();
		}

		#endregion Constructor

		#region Public Methods

		public override void LoadProperties()
		{
			lock (this)
			{
				// Get the sever name from the server property (could be empty)
				string serverName = (ConnectionProperties["Server"] as string) ?? string.Empty;
				if ((txtServerName != null) && !string.IsNullOrEmpty(serverName))
				{
					txtServerName.Text = serverName;
				}

				// Get the port from the port property (could be empty)
				int? portNumber = ConnectionProperties["Port"] as int?;
				// A missing port, or port 0, leaves the control's current value.
				if ((txtPortNumber != null) && portNumber.GetValueOrDefault() > 0)
				{
					txtPortNumber.Value = (decimal)portNumber;
				}

				string allObjects = ConnectionProperties["SmartObjects"] as string;
				if (txtSmartObjects != null)
				{
					// Must come before the Text assignment, because TextChanged compares
					// SelectedSmartObjects against the full list.
					SelectedSmartObjects = allObjects;
					txtSmartObjects.Text = allObjects;
				}
			}
		}

		#endregion Public Methods

		#region Properties

		/// <summary>
		/// Temporary holder for all the SmartObjects in the connection string
		/// </summary>
		private string AllSmartObjects
		{
			get
			{
				if (!string.IsNullOrEmpty(_allSmartObjects))
				{
					return _allSmartObjects;
				}

				// ok we do not have the list, lets get them
				if (_selectorUI == null && !string.IsNullOrEmpty(ConnectionProperties["Server"] as string))
				{
					// Runs before the reader lock below is taken, because LoadSmartObjects takes
					// the writer lock.
					PrepareLoading();
					LoadSmartObjects(true, string.Empty);
					// calling with true will add the event handler to the background worker
				}

				_rwLock.AcquireReaderLock(Timeout.Infinite); //threadsafe
				if (_selectorUI != null)
				{
					// get the all SO list
					_selectorUI.SelectAllSmartObjects(true);
					_allSmartObjects = _selectorUI.SelectedSmartObjects;
					_selectorUI.SelectAllSmartObjects(false);
				}
				_rwLock.ReleaseReaderLock(); //remove the threadsafeness
				// Stays empty or null when no selector exists, for example when no server is set.
				return _allSmartObjects;
			}
			set
			{
				_allSmartObjects = value;
			}
		}

		/// <summary>
		/// Temporary holder for all of the selected SmartObjects in the connection string
		/// </summary>
		private string SelectedSmartObjects
		{
			get
			{
				return _selectedSmartObjects;
			}
			set
			{
				_selectedSmartObjects = value;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Updates the connection UI control when a property change in VS
		/// </summary>
		/// <param name="sender">the actual sender of the event</param>
		/// <param name="args">Additional arguments that are sent when the event occurs</param>
		private void SetProperty(object sender, EventArgs args)
		{
			lock (ConnectionProperties)
			{
				if (sender == txtServerName)
				{
					ConnectionProperties["Server"] = txtServerName.Text.Trim();
					return;
				}

				if (sender == txtPortNumber)
				{
					ConnectionProperties["Port"] = (int)txtPortNumber.Value;
					return;
				}

				if (sender == txtSmartObjects)
				{
					ConnectionProperties["SmartObjects"] = txtSmartObjects.Text.Trim();
				}
			}
		}

		/// <summary>
		/// Loads the available data sources
		/// </summary>
		private void LoadItems()
		{
			// Show our wait cursor
			Cursor = Cursors.WaitCursor;

			_dataSources = SODataSourceEnumerator.Instance.GetDataSources();
			if (_dataSources == null || _dataSources.Rows.Count == 0)
			{
				// set the cursor back
				Cursor = Cursors.Default;
				return;
			}

			// Add the server names to the combobox
			txtServerName.Items.Clear();
			foreach (DataRow row in _dataSources.Rows)
			{
				txtServerName.Items.Add(row["ServerName"]);
			}

			// set the cursor to default
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Loads the SmartObjects from the server while updating the UI
		/// </summary>
		private void LoadSmartObjects(bool addWorkerCompletedHandler, string selectedObjects)
		{
			// An early return below leaves Empty, never Busy.
			_loadStatus = LoadStatus.Empty;

			string server = ConnectionProperties["Server"] as string;
			if (string.IsNullOrEmpty(server))
			{
				return;
			}
			//lock the thread to stop other from connecting
			int? portNumber = ConnectionProperties["Port"] as int?;
			if (!portNumber.HasValue)
			{
				// A missing port is passed to the server load as 0.
				portNumber = 0;
			}

			_rwLock.AcquireWriterLock(Timeout.Infinite);

			_loadStatus = LoadStatus.Busy;
			if (_selectorUI == null)
			{
				_selectorUI = new SmartObjectsSearchForm();

				// set the SmartObjects that are already in the list:
				_selectorUI.SelectedSmartObjects = selectedObjects;
				// load the objects from the server:
				_selectorUI.LoadSmartObjects(server, (int)portNumber);

				// Handlers are attached only when the selector is first created, so they never
				// double up. From btnSelect no completion handler is added, and
				// workerAllObjectsLoaded does not run.
				_selectorUI.SearchTree.Worker.ProgressChanged += workerProgressChanged;
				if (addWorkerCompletedHandler)
				{
					_selectorUI.SearchTree.Worker.RunWorkerCompleted += workerAllObjectsLoaded;
				}
			}
			else
			{
				// An existing selector only gets the new selection and counts as loaded.
				_selectorUI.SelectSmartObjects(selectedObjects);
				_loadStatus = LoadStatus.Success;
			}
			_rwLock.ReleaseWriterLock();
		}

		private void PrepareLoading()
		{
			btnSelect.Enabled = false;
			chkBoxAllObjects.Enabled = false;
			// Tag is the dot counter used by tmrLoadTimer_Tick.
			_loadTimer.Tag = 0;
			_loadTimer.Enabled = true;
			_txtIsAssigned = true;
			txtSmartObjects.Text = Resources.ADP_LBL_SOLoading;
			_txtIsAssigned = false;
		}

		/// <summary>
		/// Drops the loaded list, so the next load for the new server or port starts from scratch.
		/// _loadStatus is left as it is.
		/// </summary>
		private void ResetLoading()
		{
			_rwLock.AcquireWriterLock(Timeout.Infinite);
			_selectorUI = null;
			_rwLock.ReleaseWriterLock();
			_loadTimer.Enabled = false;
			AllSmartObjects = string.Empty;
			SelectedSmartObjects = string.Empty;
			// Disabling before unchecking makes chkBoxAllObjects_CheckedChanged return at once for
			// this uncheck.
			chkBoxAllObjects.Enabled = false;
			chkBoxAllObjects.Checked = false;
			_txtIsAssigned = true;
			txtSmartObjects.Text = string.Empty;
			_txtIsAssigned = false;
		}

		private void ValidateSmartObjects()
		{
			bool validSetting = true;
			// Only the server is required. Port 0 still counts as valid.
			if (string.IsNullOrEmpty(ConnectionProperties["Server"] as string))
			{
				validSetting = false;
			}

			if (btnSelect.Enabled != validSetting)
			{
				btnSelect.Enabled = validSetting;
			}

			//only when the passed values are fine, can we allow to load all smartobjects, if not no-go.
			if (chkBoxAllObjects.Enabled != validSetting)
			{
				chkBoxAllObjects.Enabled = validSetting;
			}
		}

		#endregion Methods

		#region Event Handlers

		/// <summary>
		/// Updates the UI connection settings when the refresh button is clicked
		/// </summary>
		/// <param name="sender">the control itself</param>
		/// <param name="e">containts the refresh arguments</param>
		private void btnRefresh_Click(object sender, EventArgs e)
		{
			LoadItems();
		}

		/// <summary>
		/// Updates the connection UI control when the button to pick the smartobjects is clicked
		/// </summary>
		/// <param name="sender">the actual sender of the event</param>
		/// <param name="e">Additional arguments that are sent when the event occurs</param>
		private void btnSelect_Click(object sender, EventArgs e)
		{
			//this means we have connectione but no smartobjects, so we need to load the SO's from the server
			LoadSmartObjects(false, txtSmartObjects.Text);
			// Every path below must release this lock.
			_rwLock.AcquireReaderLock(Timeout.Infinite);
			if (_selectorUI == null)
			{
				_rwLock.ReleaseReaderLock();
				return;
			}
			// Show the SmartObject selection selectorUI, and store the selected smartobjects (will be an empty string when no SOs are found)
			if (_selectorUI.ShowDialog(this) == DialogResult.OK)
			{
				SelectedSmartObjects = _selectorUI.SelectedSmartObjects;
				txtSmartObjects.Text = SelectedSmartObjects;
				_rwLock.ReleaseReaderLock();
			}
			else
			{
				//objects still loading and can be cancelled, cancel the actions
				if (_loadStatus == LoadStatus.Busy && _allowCancel)
				{
					// Cancelling is only possible while progress is below 10.
					_selectorUI.SearchTree.Worker.CancelAsync();
				}

				// not cancellable, so we passed the 10% loading mark
				// and it could not connect / retrieve all the objects
				if (!string.IsNullOrEmpty(_selectorUI.SearchTree.ErrorMessage))
				{
					// The reader lock is released before the writer lock is requested. Otherwise
					// this thread would block on itself.
					_rwLock.ReleaseReaderLock();
					_rwLock.AcquireWriterLock(Timeout.Infinite);
					_loadStatus = LoadStatus.Failed;
					// Clearing the selector makes the next click load again from the server.
					_selectorUI = null;
					_rwLock.ReleaseWriterLock();
				}
				else
				{
					_rwLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// checks if the all smartobjects checkbox is checked and checks for errors
		/// </summary>
		/// <param name="sender">the actual sender of the event</param>
		/// <param name="args">Additional arguments that are sent when the event occurs</param>
		private void chkBoxAllObjects_CheckedChanged(object sender, EventArgs args)
		{
			// Skips the change while the text handler is setting the checkbox, and the unchecks
			// done by ResetLoading while it is disabled.
			if (_chkIsAssigned || !chkBoxAllObjects.Enabled)
			{
				//a update is already going on, so we do not have to continue
				return;
			}
			// check if we do not have all SO's already
			if (_selectorUI == null)
			{
				PrepareLoading();
				LoadSmartObjects(true, string.Empty);
				// The completion handler fills the text once the objects are loaded.
				return;
			}
			// check if we have a connection error
			_rwLock.AcquireReaderLock(Timeout.Infinite);
			if (_selectorUI == null)
			{
				_rwLock.ReleaseReaderLock();
				return;
			}
			if (!string.IsNullOrEmpty(_selectorUI.SearchTree.ErrorMessage))
			{
				_rwLock.ReleaseReaderLock();
				return;
			}

			_chkIsAssigned = true;
			// update the text box
			if (!_txtIsAssigned)
			{
				_txtIsAssigned = true;
				if (chkBoxAllObjects.Checked)
				{
					txtSmartObjects.Text = AllSmartObjects;
				}
				else
				{
					// check if the current selected SO is the same as the all list
					if ((SelectedSmartObjects ?? string.Empty).Equals(AllSmartObjects, StringComparison.CurrentCultureIgnoreCase)) // do not allow *
					{
						txtSmartObjects.Text = string.Empty;
					}
					else
					{
						txtSmartObjects.Text = SelectedSmartObjects;
					}
				}
				_txtIsAssigned = false;
			}
			_chkIsAssigned = false;
			_rwLock.ReleaseReaderLock();
		}

		/// <summary>
		/// Updates the textbox when the timer ticks (to set dots behind Loading...)
		/// </summary>
		/// <param name="sender">the actual sender of the event</param>
		/// <param name="e">Additional arguments that are sent when the event occurs</param>
		private void tmrLoadTimer_Tick(object sender, EventArgs e)
		{
			// Tag counts dots from 0 to 3. With a 1000 ms interval, three dots are added one per
			// second, then the fourth tick restores the plain label. Every text starts with the
			// label, so TextChanged ignores it.
			int loadCount = (int)_loadTimer.Tag;
			if (loadCount == 3)
			{
				txtSmartObjects.Text = Resources.ADP_LBL_SOLoading;
				loadCount = 0;
			}
			else
			{
				txtSmartObjects.Text = txtSmartObjects.Text + ".";
				loadCount++;
			}

			_loadTimer.Tag = loadCount;
		}

		private void txtPortNumber_ValueChanged(object sender, EventArgs args)
		{
			SetProperty(sender, args);
			// The loaded list belongs to the previous port, so it is discarded.
			ResetLoading();
			ValidateSmartObjects();
		}

		private void txtServerName_TextChanged(object sender, EventArgs args)
		{
			SetProperty(sender, args);
			ResetLoading();
			ValidateSmartObjects();

			// find the current row in the data table and set the port number
			if (_dataSources != null && !string.IsNullOrEmpty(txtServerName.Text))
			{
				// Rows.Find needs the table from GetDataSources to have a primary key.
				DataRow selectedRow = _dataSources.Rows.Find(txtServerName.Text);
				if (selectedRow != null)
				{
					// This raises ValueChanged, which stores the port and resets loading again.
					// The value must fall within the control's range of 0 to 9999.
					txtPortNumber.Value = int.Parse(selectedRow["PortNumber"].ToString(), null);
				}
			}
		}

		private void txtServerName_DropDown(object sender, EventArgs e)
		{
			// Servers are enumerated lazily on the first drop-down. An empty but non-null table is
			// not queried again; Refresh queries again.
			if (_dataSources == null)
			{
				LoadItems();
			}
		}

		private void txtSmartObjects_TextChanged(object sender, EventArgs args)
		{
			if (txtSmartObjects.Text.StartsWith(Resources.ADP_LBL_SOLoading))
			{
				return; //still loading, so do nothing
			}

			// While loading, or after a failed load, the text is never saved to the connection.
			if (_loadStatus == LoadStatus.Busy || _loadStatus == LoadStatus.Failed)
			{
				// a UI thread is already going on, or we got an error while retrieving the sos from the server, so do not SET a smartobject while busy
				return;
			}
			if (_selectorUI != null)
			{
				//update the selected smartobjects list
				// by calling setproperty, we also set the connectionstring
				SetProperty(sender, args);
			}
			else
			{
				// in connection string, but not loaded in the ui, so we are still busy to select the smartobjects
				// do not save the connection
				ConnectionProperties["SmartObjects"] = string.Empty;
			}

			// update the check box
			if (_txtIsAssigned)
			{
				return;
			}

			_txtIsAssigned = true;
			if (!_chkIsAssigned)
			{
				_chkIsAssigned = true;
				// The comparison ignores case. For example, "A;B" and "a;b" both count as all.
				if ((SelectedSmartObjects ?? string.Empty).Equals(AllSmartObjects, StringComparison.CurrentCultureIgnoreCase))
				{
					chkBoxAllObjects.Checked = true;
				}
				else
				{
					chkBoxAllObjects.Checked = false;
				}

				_chkIsAssigned = false;
			}
			_txtIsAssigned = false;
		}

		//handle the completed asynw task
		private void workerAllObjectsLoaded(object sender, RunWorkerCompletedEventArgs args)
		{
			//show all smartobjects
			if (args.Error != null)
			{
				// Failed is set first so that the error text below is never saved as the
				// SmartObjects property.
				_loadStatus = LoadStatus.Failed;
				ResetLoading();
				txtSmartObjects.Text = Resources.ADP_LBL_Error + ": " + args.Error.Message;
				return;
			}
			// Success must precede the text assignment, or TextChanged would skip saving the
			// selection.
			_loadStatus = LoadStatus.Success;
			//load done, stop the loading timer again
			_loadTimer.Enabled = false;
			_txtIsAssigned = true;
			txtSmartObjects.Text = chkBoxAllObjects.Checked ? AllSmartObjects : SelectedSmartObjects;
			_txtIsAssigned = false;
			// enable UI
			btnSelect.Enabled = true;
			chkBoxAllObjects.Enabled = true;
		}

		/// <summary>
		/// Called when the worker is reporting progress
		/// </summary>
		private void workerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// allow the selector UI to be cancalled as long as we only connected to the server, so not past the retrieving services:
			if (e.ProgressPercentage < 10)
			{
				_allowCancel = true;
			}
			else
			{
				_allowCancel = false;
			}
			// check if we are complete
			if (e.ProgressPercentage >= 99)
			{
				_loadStatus = LoadStatus.Success;
			}
		}

		/// <summary>
		/// Updates the UI items when the form loads
		/// </summary>
		/// <param name="sender">The form that is calling the load event</param>
		/// <param name="e">Additional event arguments</param>
		private void SODataConnectionUIControl_Load(object sender, EventArgs e)
		{
			lblServer.Text = Resources.ADP_LBL_Server + ":";
			btnRefresh.Text = Resources.ADP_BTN_Refresh;
			lblPort.Text = Resources.ADP_LBL_Port + ":";
			grpSmartObjects.Text = Resources.ADP_LBL_SmartObjects;
			chkBoxAllObjects.Text = Resources.ADP_LBL_AllSmartObjects;
			lblSmartObjects.Text = Resources.ADP_LBL_SelectedSmartObjects + ":";
		}

		/// <summary>
		/// Handles the size when the control size changes to make it looks nice
		/// </summary>
		private void SODataConnectionUIControl_SizeChanged(object sender, EventArgs e)
		{
			// The group tracks the control's width. For example, a 407-wide control with a
			// 307-wide group gives 100: the buttons move right by 100 and the widths grow by 100.
			int widthDiff = Width - grpSmartObjects.Width;
			if (widthDiff != 0)
			{
				// control is resized, so resize all child items
				btnRefresh.Left += widthDiff;
				btnSelect.Left += widthDiff;
				grpSmartObjects.Width += widthDiff;
				txtServerName.Width += widthDiff;
				txtSmartObjects.Width += widthDiff;
			}
		}

		#endregion Event Handlers
	}
}
