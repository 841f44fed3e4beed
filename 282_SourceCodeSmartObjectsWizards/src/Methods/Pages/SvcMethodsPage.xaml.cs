/*
 * Shows the service methods behind one smart method as rows in a list view and lets the user add,
 * edit, remove, clear and reorder them. The rows live in the "svc" table of a DataSet, with one
 * row per execution block of the method and in the same order. Selected list indexes are used
 * directly as indexes into ExecutionBlocks, so every change updates both the definition and the
 * table. Adding and editing build a ServiceMethodMapping control inside a modal window. Its OK
 * handler writes the result into the definition and then updates the table.
 */
namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
	#region Namespace

	using System;
	using System.Data;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using SourceCode.SmartObjects.Authoring;
	using SourceCode.SmartObjects.Wizards.Methods.Resources;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.VisualDesigners.WizardHost;
	using SourceCode.Framework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using REM = SourceCode.Workflow.WizardFramework.Controls.CommonMethods;
	using WSR = SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources;

	#endregion

	public partial class SvcMethodsPage : WizardPage
	{

		#region private fields

		/// <summary>
		/// Smart method whose execution blocks are listed. It may be null from the constructor, in
		/// which case OnActivate takes it from the wizard.
		/// </summary>
		SmartMethodDefinition _soMethod = null;
		/// <summary>
		/// Owning smart object definition. It receives new properties on edit, and its IsExtendible
		/// and default List method are changed from here.
		/// </summary>
		SmartObjectDefinition _soDef = null;
		/// <summary>
		/// Holds the single "svc" table the list view is bound to. The table's row order must match
		/// ExecutionBlocks, because SelectedIndex is used to index the blocks.
		/// </summary>
		DataSet _set = null;
		/// <summary>
		/// Mapping control for the add or edit dialog in progress. It is disposed and rebuilt at
		/// the start of each dialog, and disposed again after a successful OK.
		/// </summary>
		ServiceMethodMapping _serviceMethodMapping;
		/// <summary>
		/// Add dialog window. It is set only while the dialog is shown, and the add OK handler
		/// passes its handle on.
		/// </summary>
		ModalWindow _methodWindow;
		/// <summary>
		/// Edit dialog window. It is set only while the dialog is shown.
		/// </summary>
		ModalWindow _methodEditWindow;
		#endregion

		#region Constructor

		/// <summary>
		/// Either argument may be null; OnActivate fills in whichever is missing from the wizard.
		/// The method's blocks are not read until then.
		/// </summary>
		public SvcMethodsPage(SmartObjectDefinition soDef, SmartMethodDefinition method)
		{
			_soMethod = method;
			_soDef = soDef;
			InitializeComponent();
			PageHelpIndex = "42004";

			//Initialize dataset
			InitializeDataSet();
			TitleBarContent = Resource.SvcObjectMethodsTitle;
			InfoBarContent = Resource.SvcMethodsInfo;
			// Headers are set by position, so the view must be a GridView with at least three
			// columns in the order instance, object, method.
			GridView gv = this.listView1.View as GridView;
			gv.Columns[0].Header = Resource.SvcTitle;
			gv.Columns[1].Header = Resource.SvcObjTitle;
			gv.Columns[2].Header = Resource.SvcMethodTitle;
			MethodAdd.Content = Resource.MethodAdd;
			MethodEdit.Content = Resource.MethodEdit;
			MethodRemove.Content = Resource.MethodRemove;
			MethodRemoveAll.Content = Resource.MethodRemoveAll;
			MethodMoveUp.Content = Resource.MethodMoveUp;
			MethodMoveDown.Content = Resource.MethodMoveDown;
			// Every action except Add starts dimmed and disabled. Selection and OnActivate enable
			// them later.
			AddImage.Source = REM.CreateBitmapFromSource(WSR.Add, System.Drawing.Imaging.ImageFormat.Gif);
			EditImage.Source = REM.CreateBitmapFromSource(WSR.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
			EditButton.IsEnabled = false;
			RemoveImage.Source = REM.CreateBitmapFromSource(WSR.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
			DeleteButton.IsEnabled = false;
			RemoveAllImage.Source = REM.CreateBitmapFromSource(WSR.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
			DeleteAllButton.IsEnabled = false;
			MoveUpImage.Source = REM.CreateBitmapFromSource(WSR.arrowupdim, System.Drawing.Imaging.ImageFormat.Gif);
			MoveDownButton.IsEnabled = false;
			MoveDownImage.Source = REM.CreateBitmapFromSource(WSR.arrowdowndim, System.Drawing.Imaging.ImageFormat.Gif);
			MoveUpButton.IsEnabled = false;
		}
		#endregion

		#region Page method implementations

		/// <summary>
		/// Rebuilds the table from the definition on every activation, so changes made on other
		/// pages appear here. If no method can be found even from the wizard, the wizard is sent to
		/// page index 1 and activation still succeeds.
		/// </summary>
		protected override bool OnActivate()
		{
			//Populating the items
			if (_soMethod == null)
			{
				_soMethod = ((SOMethodDefaultWizard)Wizard).SoMethod;
			}
			if (_soMethod == null)
			{
				// No method means there is nothing to list, so the wizard moves to the other page
				// instead of showing an empty grid.
				Wizard.CurrentPage = Wizard.Pages[1];
				return true;
			}

			if (_soDef == null)
			{
				_soDef = ((SOMethodDefaultWizard)Wizard).SoDef;
			}

			// refresh
			_set.Tables["svc"].Clear();
			// The table is cleared first so repeated activations do not duplicate rows. Rows are
			// added in ExecutionBlocks order to keep indexes aligned.
			for (int i = 0; i < _soMethod.ExecutionBlocks.Count; i++)
			{
				DataRow row = _set.Tables["svc"].NewRow();
				row["execName"] = _soMethod.ExecutionBlocks[i].Name;
				row["svcinstancesys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.Guid;
				row["svcinstance"] = _soMethod.ExecutionBlocks[i].ServiceInstance.Metadata.DisplayName;
				// Only the first service object of each block's instance, and that object's first
				// method, are shown.
				row["svcobj"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
				row["svcobjsys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Name;
				row["svcmethod"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
				row["svcmethodsys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0].Name;
				_set.Tables["svc"].Rows.Add(row);
			}
			// Remove All only needs at least one block; the per-row buttons wait for a selection.
			if (_soMethod.ExecutionBlocks.Count > 0)
			{
				RemoveAllImage.Source = REM.CreateBitmapFromSource(WSR.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
				DeleteAllButton.IsEnabled = true;
			}
			return true;
		}

		/// <summary>
		/// Leaving the page needs no work, because every change is written to the definition as it
		/// is made.
		/// </summary>
		protected override bool OnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Refuses to move on, showing an error against the list view, while the method has no
		/// execution blocks. Otherwise it only sets whether the joins page is visible.
		/// </summary>
		protected override bool OnValidate()
		{

			if (_soMethod.ExecutionBlocks.Count == 0)
			{
				ShowK2Error(listView1, Resource.NoSvcMethods);
				return false;
			}
			else
			{
				if (_soMethod != null)
				{
					// The joins page is shown only for a list method with two or more blocks; a
					// single block has nothing to join, so the page is hidden again after a
					// delete.
					if (_soMethod.Type == MethodDefinitionType.list && _soMethod.ExecutionBlocks.Count > 1)
					{
						((SOMethodDefaultWizard)Wizard).Pages["SvcJoins"].Visible = true;
					}
					else
					{
						((SOMethodDefaultWizard)Wizard).Pages["SvcJoins"].Visible = false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Empties and disposes the dataset, disposes the mapping control and any open dialog, then
		/// nulls every field whether or not disposing is true before calling the base.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_set != null)
				{
					for (int i = 0; i < _set.Tables.Count; i++)
					{
						_set.Tables[i].Rows.Clear();
					}
					_set.Dispose();
				}

				if (_serviceMethodMapping != null)
					_serviceMethodMapping.Dispose();

				if (_methodEditWindow != null)
				{
					// The OK handler is detached before disposal so the window no longer holds a
					// reference to this page.
					_methodEditWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_methodEditWindow_OKClicked);
					_methodEditWindow.Dispose();
				}
				if (_methodWindow != null)
				{
					_methodWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_methodWindow_OKClicked);
					_methodWindow.Dispose();
				}
			}
			_soMethod = null;
			_soDef = null;
			_set = null;
			_serviceMethodMapping = null;
			_methodEditWindow = null;
			_methodWindow = null;
			base.Dispose(disposing);
		}

		#endregion
		#region Event Handlers


		/// <summary>
		/// Creates seven string columns. "execName" is the key used to find both the block and the
		/// row. Columns ending in "sys" hold the instance Guid or the object and method names, and
		/// the others hold display names.
		/// </summary>
		void InitializeDataSet()
		{
			_set = new DataSet();
			DataTable myset = new DataTable("svc");
			myset.Columns.Add("execName");
			myset.Columns.Add("svcinstancesys");
			myset.Columns.Add("svcinstance");
			myset.Columns.Add("svcobj");
			myset.Columns.Add("svcobjsys");
			myset.Columns.Add("svcmethod");
			myset.Columns.Add("svcmethodsys");
			_set.Tables.Add(myset);
			this.listView1.DataContext = _set;
		}

		/// <summary>
		/// Enter edits the selected row and Delete removes it; every other key is left alone.
		/// </summary>
		private void Preview_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				Edit_Method(sender, e);
				return;
			}
			else if (e.Key == Key.Delete)
			{
				Delete_Method(sender, e);
				return;
			}
		}

		/// <summary>
		/// Edit is enabled only when a method is loaded. Remove and both move buttons are enabled
		/// for any selected row, including the first and last. Nothing is disabled here when the
		/// selection clears; Delete_Method does that.
		/// </summary>
		private void listView1_SelectionChanged(object sender, EventArgs e)
		{
			if (listView1.SelectedIndex > -1)
			{

				if (_soMethod != null)
				{
					EditImage.Source = REM.CreateBitmapFromSource(WSR.Edit, System.Drawing.Imaging.ImageFormat.Gif);
					EditButton.IsEnabled = true;
				}
				else
				{
					EditImage.Source = REM.CreateBitmapFromSource(WSR.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
					EditButton.IsEnabled = false;
				}
				DeleteButton.IsEnabled = true;
				MoveUpButton.IsEnabled = true;
				MoveDownButton.IsEnabled = true;
				RemoveImage.Source = REM.CreateBitmapFromSource(WSR.Remove, System.Drawing.Imaging.ImageFormat.Gif);
				MoveUpImage.Source = REM.CreateBitmapFromSource(WSR.arrowup, System.Drawing.Imaging.ImageFormat.Gif);
				MoveDownImage.Source = REM.CreateBitmapFromSource(WSR.arrowdown, System.Drawing.Imaging.ImageFormat.Gif);
			}
		}

		/// <summary>
		/// Opens the add dialog for the whole method. If building the mapping throws, a connection
		/// error with the exception text is shown and no window opens. After Show returns, the OK
		/// handler is detached and the window is disposed and cleared.
		/// </summary>
		private void Add_Method(object sender, EventArgs e)
		{
			bool showWindow = true;
			try
			{
				if (_serviceMethodMapping != null)
				{
					_serviceMethodMapping.Dispose();
					_serviceMethodMapping = null;
				}
				_serviceMethodMapping = new ServiceMethodMapping(Wizard as Wizard, _soDef, _soMethod);
			}
			catch (Exception error)
			{
				showWindow = false;
				// With no host, the error message is shown with a zero window handle.
				IntPtr wHandle = IntPtr.Zero;
				if (Wizard != null && Wizard.Host != null)
				{
					wHandle = Wizard.Host.WindowHandle;
				}
				ModalWindow.ShowMessage(wHandle, ModalWindowIconTypes.Error, Resource.InformationHead, Resource.UnableToConnect, error.ToString(), ModalWindowButtonTypes.OK);
			}
			if (showWindow)
			{

				_methodWindow = ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, _serviceMethodMapping, new Size(_serviceMethodMapping.Width, _serviceMethodMapping.Height), false) as ModalWindow;
				// The mapping control is given its hosting window before the buttons and handlers
				// are set up.
				_serviceMethodMapping.Window = _methodWindow;
				_methodWindow.CreateButtonArea(true);
				_methodWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_methodWindow_OKClicked);
				_methodWindow.SetTitle(string.Format(Resource.addSvcMethodTitleWithSOName, _soMethod.Metadata.DisplayName));
				_serviceMethodMapping.TitleBarContent = Resource.addSvcMethodTitle;
				_methodWindow.ShowButton(ModalWindowButtonTypes.OK);
				_methodWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				_methodWindow.Show();
				_methodWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_methodWindow_OKClicked);
				_methodWindow.Dispose();
				_methodWindow = null;
			}

		}

		/// <summary>
		/// A service method must be chosen, otherwise a warning is shown and OK is cancelled. With
		/// valid mappings, Map adds a new execution block and returns its name. The wizard applies
		/// the mappings under that name, a row is appended, and unmapped items are checked against
		/// the dialog's handle.
		/// </summary>
		private void _methodWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			if (_serviceMethodMapping.SvcMethod != null)
			{
				if (_serviceMethodMapping.CheckIfValidMappings())
				{
					// it's always a new svc addition
					string execName = _soMethod.Map(_serviceMethodMapping.SvcMethod);
					((SOMethodDefaultWizard)Wizard).MapServiceMethod(_serviceMethodMapping, execName);
					// This must follow Map, because the new block is looked up by the name Map
					// returned.
					AddServiceMethod(_soMethod.ExecutionBlocks[execName]);
					_serviceMethodMapping.CheckForUnmappedStuff(_methodWindow.WindowHandle);
					this.RemoveAllImage.Source = REM.CreateBitmapFromSource(WSR.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
					this.DeleteAllButton.IsEnabled = true;
					if (_serviceMethodMapping != null)
					{
						_serviceMethodMapping.Dispose();
						_serviceMethodMapping = null;
					}
				}
				else
				{
					// Invalid mappings cancel OK so the user can correct them; no message is shown
					// from this page.
					e.Cancelled = true;
				}
			}
			else
			{
				ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, Resource.NoSvcDropMethod, ModalWindowButtonTypes.OK);
				e.Cancelled = true;
			}
		}

		/// <summary>
		/// Opens the edit dialog for the block at the selected index. This relies on the table
		/// order matching ExecutionBlocks. The window lifecycle and connection-error handling are
		/// the same as for adding.
		/// </summary>
		private void Edit_Method(object sender, EventArgs e)
		{
			if (listView1.SelectedIndex > -1)
			{
				if (_soMethod != null)
				{
					if (_soDef == null)
					{
						_soDef = ((SOMethodDefaultWizard)Wizard).SoDef;
					}
					// now connect to the actual service and get the methods
					bool showWindow = true;
					try
					{
						if (_serviceMethodMapping != null)
						{
							_serviceMethodMapping.Dispose();
							_serviceMethodMapping = null;
						}
						// The selected list index is used directly as the ExecutionBlocks index.
						_serviceMethodMapping = new ServiceMethodMapping(Wizard as Wizard, _soDef, _soMethod.ExecutionBlocks[listView1.SelectedIndex]);
					}
					catch (Exception error)
					{
						showWindow = false;
						IntPtr wHandle = IntPtr.Zero;
						if (Wizard != null && Wizard.Host != null)
						{
							wHandle = Wizard.Host.WindowHandle;
						}
						ModalWindow.ShowMessage(wHandle, ModalWindowIconTypes.Error, Resource.InformationHead, Resource.UnableToConnect, error.ToString(), ModalWindowButtonTypes.OK);
					}
					if (showWindow)
					{
						_methodEditWindow = ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, _serviceMethodMapping, new Size(_serviceMethodMapping.Width, _serviceMethodMapping.Height), false) as ModalWindow;
						_serviceMethodMapping.Window = _methodEditWindow;
						_methodEditWindow.CreateButtonArea(true);
						_methodEditWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_methodEditWindow_OKClicked);
						_methodEditWindow.SetTitle(string.Format(Resource.editSvcMethodTitleWithSOName, _soMethod.Metadata.DisplayName));
						_serviceMethodMapping.TitleBarContent = Resource.editSvcMethodTitle;
						_methodEditWindow.ShowButton(ModalWindowButtonTypes.OK);
						_methodEditWindow.ShowButton(ModalWindowButtonTypes.Cancel);
						_methodEditWindow.Show();
						_methodEditWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_methodEditWindow_OKClicked);
						_methodEditWindow.Dispose();
						_methodEditWindow = null;
					}
				}
			}
		}

		/// <summary>
		/// Applies an edit only when mappings are valid and the mapping is editable. When it is not
		/// editable, OK closes without writing anything. When it is editable but invalid, OK is
		/// cancelled. Temporary properties go onto the smart object and temporary parameters onto
		/// the method before the block is remapped.
		/// </summary>
		private void _methodEditWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			if (_serviceMethodMapping.SvcMethod != null)
			{
				if (_serviceMethodMapping.CheckIfValidMappings() && _serviceMethodMapping.Editable)
				{
					//add in the new properties to the smartobject level
					SmartObjectDefinition so = _soDef;
					// New properties made in the dialog are added to the object before the
					// mappings that refer to them are applied.
					foreach (SmartPropertyDefinition prop in _serviceMethodMapping.TempProperties)
					{
						so.Properties.Add(prop);
					}

					foreach (SmartMethodParameterDefinition param in _serviceMethodMapping.TempParameters)
					{
						_soMethod.Parameters.Add(param);
					}
					// need to find the current execName
					string execName = _serviceMethodMapping.CurrentExecutionBlock.Name;

					// need to check if it's the same type of svc method, if not, swap it!
					if (_serviceMethodMapping.InconsistentMethod)
					{

						// Map creates a new block for the newly chosen service method. The swap
						// then moves it into the old block's position so list order is kept.
						string svcName = _soMethod.Map(_serviceMethodMapping.SvcMethod);
						// need to swap the two
						_soMethod.ExecutionBlocks.Swap(_soMethod.ExecutionBlocks[svcName], _soMethod.ExecutionBlocks[execName]);
						// Drops the mapping to the old service method now that the new block has
						// replaced it.
						_soMethod.RemoveMapping(_serviceMethodMapping.CurrentExecutionBlock.ServiceInstance.ServiceObjects[0].Methods[0]);
						// The selected row is rewritten in place from the new block, so its index
						// stays the same.
						DataRow row = _set.Tables["svc"].Rows[listView1.SelectedIndex];
						row["execName"] = _soMethod.ExecutionBlocks[svcName].Name;
						row["svcinstancesys"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.Guid;
						row["svcinstance"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.Metadata.DisplayName;
						row["svcobj"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
						row["svcobjsys"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.ServiceObjects[0].Name;
						row["svcmethod"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
						row["svcmethodsys"] = _soMethod.ExecutionBlocks[svcName].ServiceInstance.ServiceObjects[0].Methods[0].Name;
						// refresh
						listView1.DataContext = null;
						// Clearing and resetting DataContext makes the view re-read the changed
						// row.
						listView1.DataContext = _set;

						// need to make sure the svcName gets mapped
						execName = svcName;
					}
					else
					{
						// remap the thing
						_soMethod.Remap(_serviceMethodMapping.CurrentExecutionBlock, _serviceMethodMapping.SvcMethod.ServiceObject.Version);
						// The same block is kept and remapped to the service object's version. Its
						// old mappings are cleared before MapServiceMethod applies the dialog's
						// mappings under execName.
						_serviceMethodMapping.CurrentExecutionBlock.ClearMappings();

					}

					((SOMethodDefaultWizard)Wizard).MapServiceMethod(_serviceMethodMapping, execName);
					// Unlike the add handler, this checks unmapped items against the wizard host's
					// window handle.
					_serviceMethodMapping.CheckForUnmappedStuff(this.Wizard.Host.WindowHandle);
					if (_serviceMethodMapping != null)
					{
						_serviceMethodMapping.Dispose();
						_serviceMethodMapping = null;
					}
				}
				else
				{
					if (_serviceMethodMapping.Editable)
					{
						e.Cancelled = true;
					}
				}
			}
			else
			{
				ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, Resource.NoSvcDropMethod, ModalWindowButtonTypes.OK);
				e.Cancelled = true;
			}

		}

		/// <summary>
		/// Removes the selected block after the user confirms. The block is found by the row's
		/// execName, and the table row is removed by filtering on the same name. When nothing is
		/// selected afterwards, every action button, including Remove All, is dimmed and disabled.
		/// </summary>
		private void Delete_Method(object sender, EventArgs e)
		{
			if (listView1.SelectedIndex > -1)
			{
				ExecutionBlock exec = null;
				if (!string.IsNullOrEmpty(((DataRowView)listView1.SelectedValue)["execName"].ToString()))
				{
					if (_soMethod != null)
					{
						exec = _soMethod.ExecutionBlocks[((DataRowView)listView1.SelectedValue)["execName"].ToString()];
					}
				}
				string methodName = ((DataRowView)listView1.SelectedValue)["svcmethod"].ToString();
				string svcObjName = ((DataRowView)listView1.SelectedValue)["svcobj"].ToString();
				// The confirmation names the selected row's service object and method display
				// names; only OK goes on.
				ModalWindowButtonTypes response = ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead, string.Format(Resource.DeleteSvcMessage, svcObjName, methodName), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel);
				if (response == ModalWindowButtonTypes.OK)
				{
					if (exec != null)
					{
						_soMethod.ExecutionBlocks.RemoveAt(_soMethod.ExecutionBlocks.IndexOf(exec));
					}
					// Once no block anywhere on the object still points at its extending object,
					// the object is marked as not extendible.
					if (!HasSmartBoxMethods())
					{
						_soDef.IsExtendible = false;
					}
					// The first table row whose execName matches the selected row's is removed.
					_set.Tables["svc"].Rows.Remove(_set.Tables["svc"].Select("execName ='" + ((DataRowView)listView1.SelectedValue)["execName"].ToString() + "'")[0]);
				}
			}
			// This also runs when nothing was selected, leaving every button disabled.
			if (listView1.SelectedIndex == -1)
			{
				EditImage.Source = REM.CreateBitmapFromSource(WSR.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
				EditButton.IsEnabled = false;
				RemoveImage.Source = REM.CreateBitmapFromSource(WSR.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
				DeleteButton.IsEnabled = false;
				RemoveAllImage.Source = REM.CreateBitmapFromSource(WSR.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
				DeleteAllButton.IsEnabled = false;
				MoveUpImage.Source = REM.CreateBitmapFromSource(WSR.arrowupdim, System.Drawing.Imaging.ImageFormat.Gif);
				MoveDownButton.IsEnabled = false;
				MoveDownImage.Source = REM.CreateBitmapFromSource(WSR.arrowdowndim, System.Drawing.Imaging.ImageFormat.Gif);
				MoveUpButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Returns false when there is no ExtendingObject. Otherwise it scans every block of every
		/// method of the object and returns true at the first one that uses the default service
		/// instance and whose first service object has the extending object's name.
		/// </summary>
		private bool HasSmartBoxMethods()
		{
			if (_soDef.ExtendingObject != null)
			{
				foreach (SmartMethodDefinition method in _soDef.Methods)
				{
					foreach (ExecutionBlock exe in method.ExecutionBlocks)
					{
						// The Guid comes from the configuration setting "SmartObject Default
						// ServiceInstance GUID" and is parsed again for each block. The Guid
						// constructor throws if the setting is not a GUID string.
						Guid guid = new Guid(SourceCode.Configuration.ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value);
						if (exe.ServiceInstance.Guid == guid)
						{
							if (_soDef.ExtendingObject.Name == exe.ServiceInstance.ServiceObjects[0].Name)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// After confirmation, removes every block, applies the same extendible check as a single
		/// delete, empties the table and disables all buttons.
		/// </summary>
		private void DeleteAll_Methods(object sender, EventArgs e)
		{
			ModalWindowButtonTypes response = ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead, Resource.DeleteSvcsMessage, ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel);
			if (response == ModalWindowButtonTypes.OK)
			{
				// Removing from the last index down keeps the remaining indexes valid throughout
				// the loop.
				for (int i = this._soMethod.ExecutionBlocks.Count - 1; i >= 0; i--)
				{
					this._soMethod.ExecutionBlocks.RemoveAt(i);
				}
				if (!HasSmartBoxMethods())
				{
					_soDef.IsExtendible = false;
				}
				_set.Tables["svc"].Rows.Clear();
				EditImage.Source = REM.CreateBitmapFromSource(WSR.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
				EditButton.IsEnabled = false;
				RemoveImage.Source = REM.CreateBitmapFromSource(WSR.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
				DeleteButton.IsEnabled = false;
				RemoveAllImage.Source = REM.CreateBitmapFromSource(WSR.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
				DeleteAllButton.IsEnabled = false;
				MoveUpImage.Source = REM.CreateBitmapFromSource(WSR.arrowupdim, System.Drawing.Imaging.ImageFormat.Gif);
				MoveDownButton.IsEnabled = false;
				MoveDownImage.Source = REM.CreateBitmapFromSource(WSR.arrowdowndim, System.Drawing.Imaging.ImageFormat.Gif);
				MoveUpButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Moves the selected row and its block up one place; the top row cannot move. For blocks
		/// [A,B,C] with B selected at 1, the swap gives [B,A,C]. Removing row B leaves [A,C],
		/// inserting its copy at 0 gives [B,A,C], and B is selected at 0.
		/// </summary>
		private void MoveUp_Method(object sender, EventArgs e)
		{
			if (listView1.SelectedIndex > 0)
			{
				try
				{
					// reorder the smartobject execblocks
					int selIndex = listView1.SelectedIndex;
					string execName = ((DataRowView)listView1.SelectedValue)["execName"].ToString();
					DataRow row = _set.Tables["svc"].Rows[selIndex];
					// A copy of the row is built before the original is removed, then inserted at
					// the new position.
					DataRow row2 = _set.Tables["svc"].NewRow();
					row2["execName"] = row["execName"];
					row2["svcinstance"] = row["svcinstance"];
					row2["svcinstancesys"] = row["svcinstancesys"];
					row2["svcobj"] = row["svcobj"];
					row2["svcobjsys"] = row["svcobjsys"];
					row2["svcmethod"] = row["svcmethod"];
					row2["svcmethodsys"] = row["svcmethodsys"];
					ExecutionBlock ex1, ex2;
					ex1 = this._soMethod.ExecutionBlocks[execName];
					// The neighbour is taken by index and the selected block by name; the two are
					// then swapped in the definition.
					ex2 = this._soMethod.ExecutionBlocks[selIndex - 1];
					_soMethod.ExecutionBlocks.Swap(ex2, ex1);
					DataRow[] rows = _set.Tables["svc"].Select("execName='" + execName + "'");
					_set.Tables["svc"].Rows.Remove(rows[0]);
					_set.Tables["svc"].Rows.InsertAt(row2, selIndex - 1);
					listView1.SelectedIndex = selIndex - 1;
				}
				catch (Exception)
				{
					//if some problem of index, do nothing
				}
			}

		}

		/// <summary>
		/// Moves the selected row and its block down one place; the last row cannot move. For
		/// [A,B,C] with B at 1, the swap gives [A,C,B]. Removing row B leaves [A,C], inserting at 2
		/// appends it to give [A,C,B], and B is selected at 2.
		/// </summary>
		private void MoveDown_Method(object sender, EventArgs e)
		{
			if (listView1.SelectedIndex > -1 && listView1.SelectedIndex < listView1.Items.Count - 1)
			{
				try
				{
					// reorder the smartobject execblocks
					int selIndex = listView1.SelectedIndex;
					string execName = ((DataRowView)listView1.SelectedValue)["execName"].ToString();
					DataRow row = _set.Tables["svc"].Rows[selIndex];
					DataRow row2 = _set.Tables["svc"].NewRow();
					row2["execName"] = row["execName"];
					row2["svcinstance"] = row["svcinstance"];
					row2["svcinstancesys"] = row["svcinstancesys"];
					row2["svcobj"] = row["svcobj"];
					row2["svcobjsys"] = row["svcobjsys"];
					row2["svcmethod"] = row["svcmethod"];
					row2["svcmethodsys"] = row["svcmethodsys"];
					ExecutionBlock ex1, ex2;
					ex1 = this._soMethod.ExecutionBlocks[execName];
					ex2 = this._soMethod.ExecutionBlocks[selIndex + 1];
					_soMethod.ExecutionBlocks.Swap(ex2, ex1);

					DataRow[] rows = _set.Tables["svc"].Select("execName='" + execName + "'");
					_set.Tables["svc"].Rows.Remove(rows[0]);
					_set.Tables["svc"].Rows.InsertAt(row2, selIndex + 1);
					listView1.SelectedIndex = selIndex + 1;
				}
				catch (Exception)
				{
					//if some problem of index, do nothing
				}
			}

		}

		/// <summary>
		/// Appends a row for a newly added block, then sets the smart method's type from that
		/// block's service method. The only block passes its type on; a block whose type differs
		/// from the method's when other blocks exist makes the method execute. For example, a list
		/// method given a second list block stays list, but given a read block it becomes execute.
		/// </summary>
		private void AddServiceMethod(ExecutionBlock exec)
		{
			DataRow row = _set.Tables["svc"].NewRow();
			row["execName"] = exec.Name;
			row["svcinstancesys"] = exec.ServiceInstance.Guid;
			row["svcinstance"] = exec.ServiceInstance.Metadata.DisplayName;
			row["svcobj"] = exec.ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
			row["svcobjsys"] = exec.ServiceInstance.ServiceObjects[0].Name;
			row["svcmethod"] = exec.ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
			row["svcmethodsys"] = exec.ServiceInstance.ServiceObjects[0].Methods[0].Name;
			_set.Tables["svc"].Rows.Add(row);
			// The type comes from the first method of the block's first service object, matching
			// what the row shows.
			MethodDefinitionType mdt = exec.ServiceInstance.ServiceObjects[0].Methods[0].Type;
			// Only should make the smartmethod definition a certain type if it hasn't already been defined as one
			if (exec.SmartMethodDefinition.Type != mdt)
			{
				if (exec.SmartMethodDefinition.ExecutionBlocks.Count == 1)
				{
					exec.SmartMethodDefinition.Type = mdt;
				}
				else
				{
					exec.SmartMethodDefinition.Type = MethodDefinitionType.execute;
				}
			}

			// A list method of several blocks (a join) becomes the default List method only when the
			// object has no default List yet.
			if (exec.SmartMethodDefinition.Type == MethodDefinitionType.list && !_soDef.Default.DefaultMethods.ContainsType(DefaultMethodType.List))
			{
				_soDef.Default.AddDefaultMethod(DefaultMethodType.List, exec.SmartMethodDefinition);
			}
		}

		/// <summary>
		/// A double-click edits only when it lands on a Border, TextBlock or CheckBox. Borders
		/// painted with a LinearGradientBrush are excluded.
		/// </summary>
		private void listView_DoubleClick(object sender, MouseEventArgs e)
		{
			if (listView1.SelectedIndex > -1)
			{
				if ((e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is CheckBox))
				{
					if (!((e.OriginalSource is Border) && ((Border)e.OriginalSource).Background is LinearGradientBrush))
					{
						Edit_Method(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// While the left button is held, the data row under the item is read. The casts require
		/// the sender to be a Border holding a GridViewRowPresenter bound to a DataRowView.
		/// </summary>
		private void ListViewItemMouseMove(object sender, MouseEventArgs args)
		{
			if (args.LeftButton == MouseButtonState.Pressed)
			{
				GridViewRowPresenter grid = (GridViewRowPresenter)((Border)sender).Child;
				DataRow dataRow = ((DataRowView)grid.Content).Row;
			}
		}

		/// <summary>
		/// Only a dragged DataRow is accepted, as a copy. The target is highlighted in either case,
		/// and DragLeave resets it to white.
		/// </summary>
		private void ListViewItemDragOver(object sender, DragEventArgs args)
		{
			if (args.Data.GetDataPresent(typeof(DataRow)))
			{
				args.Effects = DragDropEffects.Copy;
			}
			else
			{
				args.Effects = DragDropEffects.None;
			}
			(sender as Border).Background = Brushes.Gainsboro;
		}

		private void ListViewItemDragLeave(object sender, DragEventArgs args)
		{
			(sender as Border).Background = Brushes.White;
		}

		/// <summary>
		/// Swaps the blocks of the dragged row and the row dropped on, both found by execName. The
		/// table is then rebuilt from the definition, and the selection is set one past the
		/// previous selected index.
		/// </summary>
		private void ListViewItemDrop(object sender, DragEventArgs args)
		{
			if (args.Data.GetDataPresent(typeof(DataRow)))
			{
				DataRow dataRow = (DataRow)args.Data.GetData(typeof(DataRow));
				// Get the row that was dropped on
				GridViewRowPresenter gridPrepresenter = ((GridViewRowPresenter)(((Border)sender).Child));
				DataRow dataRow2 = ((DataRowView)(gridPrepresenter).Content).Row;
				// Get the two fields in question, then swap them.
				string execName1 = dataRow["execName"].ToString();
				string execName2 = dataRow2["execName"].ToString();
				ExecutionBlock ex1 = _soMethod.ExecutionBlocks[execName1];
				ExecutionBlock ex2 = _soMethod.ExecutionBlocks[execName2];
				_soMethod.ExecutionBlocks.Swap(ex1, ex2);
				int selIndex = listView1.SelectedIndex;
				ReloadMethod();
				listView1.SelectedIndex = selIndex + 1;
			}
			else
			{
				args.Effects = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Rebuilds the table in ExecutionBlocks order in the same way as OnActivate, without
		/// changing any button state.
		/// </summary>
		private void ReloadMethod()
		{
			_set.Tables["svc"].Clear();
			for (int i = 0; i < _soMethod.ExecutionBlocks.Count; i++)
			{
				DataRow row = _set.Tables["svc"].NewRow();
				row["execName"] = _soMethod.ExecutionBlocks[i].Name;
				row["svcinstancesys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.Guid;
				row["svcinstance"] = _soMethod.ExecutionBlocks[i].ServiceInstance.Metadata.DisplayName;
				row["svcobj"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
				row["svcobjsys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Name;
				row["svcmethod"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
				row["svcmethodsys"] = _soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0].Name;
				_set.Tables["svc"].Rows.Add(row);
			}
		}

		/// <summary>
		/// Each service instance cell is a StackPanel whose first child is a TextBlock. An empty
		/// display name gets a 14-by-14 warning icon in front, red text and the Tag's text as a
		/// fallback.
		/// </summary>
		private void svc_onLoaded(object sender, EventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
			TextBlock tb = sp.Children[0] as TextBlock;
			if (string.IsNullOrEmpty(tb.Text))
			{
				Image imgWarning = new Image();
				imgWarning.Source = REM.CreateBitmapFromSource(WSR.attention, System.Drawing.Imaging.ImageFormat.Png);
				imgWarning.Height = 14;
				imgWarning.Width = 14;
				imgWarning.ToolTip = Resource.InconsistentServiceInstance;
				sp.Children.Insert(0, imgWarning);
				tb.Foreground = Brushes.Red;
				tb.Text = tb.Tag.ToString();
			}
		}

		/// <summary>
		/// Same handling as for the instance column, with the service object warning tooltip.
		/// </summary>
		private void svcObj_onLoaded(object sender, EventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Orientation = Orientation.Horizontal;
			TextBlock tb = sp.Children[0] as TextBlock;
			if (string.IsNullOrEmpty(tb.Text))
			{
				Image imgWarning = new Image();
				imgWarning.Source = REM.CreateBitmapFromSource(WSR.attention, System.Drawing.Imaging.ImageFormat.Png);
				imgWarning.Height = 14;
				imgWarning.Width = 14;
				imgWarning.ToolTip = Resource.InconsistentServiceObject;
				sp.Children.Insert(0, imgWarning);
				tb.Foreground = Brushes.Red;
				tb.Text = tb.Tag.ToString();
			}
		}

		/// <summary>
		/// Same handling as for the instance column, with the service method warning tooltip.
		/// </summary>
		private void svcMethod_onLoaded(object sender, EventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Orientation = Orientation.Horizontal;
			TextBlock tb = sp.Children[0] as TextBlock;
			if (string.IsNullOrEmpty(tb.Text))
			{
				Image imgWarning = new Image();
				imgWarning.Source = REM.CreateBitmapFromSource(WSR.attention, System.Drawing.Imaging.ImageFormat.Png);
				imgWarning.Height = 14;
				imgWarning.Width = 14;
				imgWarning.ToolTip = Resource.InconsistentServiceMethod;
				sp.Children.Insert(0, imgWarning);
				tb.Foreground = Brushes.Red;
				tb.Text = tb.Tag.ToString();
			}
		}

		#endregion
	}
}
