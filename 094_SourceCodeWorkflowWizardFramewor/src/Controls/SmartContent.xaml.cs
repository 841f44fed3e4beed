/*
 * Shows an ISmartFormat's inputs as rows with a SmartEditBox value cell and its returns as a
 * selectable list, then writes edits back. On Loaded it builds the input columns and two
 * single-table DataSets, fills rows from the format's Inputs and Returns, and starts a short
 * timer. The row containers do not exist yet at that point, so the tick walks the visual tree to
 * collect the edit boxes and then copies the recorded K2Field values into them. SaveData and
 * ValidData match boxes to input rows by position. The return selection is mirrored from each
 * return's IsSelected once containers are generated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// Interaction logic for SmartContent.xaml
	/// </summary>
	public partial class SmartContent : Grid, IDisposable
	{

		/// <summary>
		/// True when the format is a ComplexTypeReferenceFieldPart; in that case an input that
		/// already has any non-empty design-time part gets no row.
		/// </summary>
		bool _isReference;
		DataSet _dsInputs;
		DataSet _dsReturns;
		ISmartFormat _smartData;
		List<SmartEditBox> _smartBoxes;
		/// <summary>
		/// _fieldValues and _requiredValues grow in step, one entry for each input row whose first
		/// value is non-null, so they can be shorter than the list of rows.
		/// </summary>
		List<K2Field> _fieldValues;
		List<bool> _requiredValues;
		List<K2Error> _errorCtrl;
		System.Windows.Threading.DispatcherTimer _timer;

		object _context;
		/// <summary>
		/// Counts extra box lookups made when none were found; it is capped at 3.
		/// </summary>
		int _tryTimes;

		IntPtr _parentHandle;

		bool _isDisposed;

		public SmartContent()
		{
			InitializeComponent();
			_timer = new System.Windows.Threading.DispatcherTimer();
			// 1,000,000 ticks of 100 ns is 0.1 s between Loaded and the first box lookup.
			_timer.Interval = new TimeSpan(1000000);
			_timer.Tick += new EventHandler(_timer_Tick);
			lstReturns.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
		}

		void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			// The selection is restored from the model before the handler is attached, so these
			// programmatic changes do not pass through lstReturns_SelectionChanged.
			if (lstReturns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				lstReturns.SelectedItems.Clear();
				foreach (DataRowView dr in lstReturns.Items)
				{
					if (_smartData.Properties.Returns[dr["colName"].ToString()].IsSelected)
						lstReturns.SelectedItems.Add(dr);
				}
				lstReturns.SelectionChanged += new SelectionChangedEventHandler(lstReturns_SelectionChanged);
			}
		}

		public SmartContent(ISmartFormat data)
			: this(data, null)
		{
		}
		public SmartContent(ISmartFormat data, object context)
			: this()
		{
			this._context = context;

			if (data is ComplexTypeReferenceFieldPart)
				_isReference = true;

			_fieldValues = new List<K2Field>();
			_requiredValues = new List<bool>();
			_smartBoxes = new List<SmartEditBox>();

			this._smartData = data;
			this.Loaded += new RoutedEventHandler(SmartContent_Loaded);
		}

		void SmartContent_Loaded(object sender, RoutedEventArgs e)
		{
			CreateColumns();

			_dsInputs = CreateInputDataSet();
			lstInputs.DataContext = _dsInputs;

			_dsReturns = CreateReturnsDataSet();
			lstReturns.DataContext = _dsReturns;

			LoadColumnData();

			_timer.Start();
		}

		void _timer_Tick(object sender, EventArgs e)
		{
			_timer.Stop();
			GetReferences();
			LoadDataIntoBoxes();
		}

		void lstReturns_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// When returns may not change, any user change is undone by reapplying IsSelected from
			// the model. The handler is detached meanwhile so the reset does not re-enter it.
			if (!_smartData.Properties.AllowReturnsChange)
			{
				lstReturns.SelectionChanged -= new SelectionChangedEventHandler(lstReturns_SelectionChanged);
				lstReturns.SelectedItems.Clear();
				foreach (DataRowView dr in lstReturns.Items)
				{
					if (_smartData.Properties.Returns[dr["colName"].ToString()].IsSelected)
						lstReturns.SelectedItems.Add(dr);
				}
				lstReturns.SelectionChanged += new SelectionChangedEventHandler(lstReturns_SelectionChanged);
			}
		}

		void LoadColumnData()
		{
			foreach (string name in _smartData.Properties.Inputs.Keys)
			{
				if (_isReference)
				{
					if (_smartData.Properties.Inputs[name].Values.Count <= 0)
					{
						AddInputRow(_smartData.Properties.Inputs[name].Name, _smartData.Properties.Inputs[name].DisplayName, _smartData.Properties.Inputs[name].Type);
						if (_smartData.Properties.Inputs[name].Values.Count > 0 && _smartData.Properties.Inputs[name].Values[0] != null)
						{
							_requiredValues.Add(_smartData.Properties.Inputs[name].IsRequired);
							_fieldValues.Add(_smartData.Properties.Inputs[name].Values[0]);
						}
					}
					else
					{
						// An input gets a row only if every part's DesignTimeValue is null or
						// empty; the first non-empty part ends the scan and the input is skipped.
						bool alltTheWayThrough = true;
						// Check if all the parts are empty
						for (int i = 0; i < _smartData.Properties.Inputs[name].Values.Count; i++)
						{
							K2FieldPart part = (K2FieldPart)_smartData.Properties.Inputs[name].Values[i];
							if (!string.IsNullOrEmpty(part.DesignTimeValue))
							{
								alltTheWayThrough = false;
								break;
							}
						}

						if (alltTheWayThrough)
						{
							AddInputRow(_smartData.Properties.Inputs[name].Name, _smartData.Properties.Inputs[name].DisplayName, _smartData.Properties.Inputs[name].Type);
							if (_smartData.Properties.Inputs[name].Values.Count > 0 && _smartData.Properties.Inputs[name].Values[0] != null)
							{
								_requiredValues.Add(_smartData.Properties.Inputs[name].IsRequired);
								_fieldValues.Add(_smartData.Properties.Inputs[name].Values[0]);
							}
						}
					}
				}
				else
				{
					AddInputRow(_smartData.Properties.Inputs[name].Name, _smartData.Properties.Inputs[name].DisplayName, _smartData.Properties.Inputs[name].Type);
					if (_smartData.Properties.Inputs[name].Values.Count > 0 && _smartData.Properties.Inputs[name].Values[0] != null)
					{
						_requiredValues.Add(_smartData.Properties.Inputs[name].IsRequired);
						_fieldValues.Add(_smartData.Properties.Inputs[name].Values[0]);
					}
				}
			}

			foreach (string name in _smartData.Properties.Returns.Keys)
			{
				AddReturnRow(_smartData.Properties.Returns[name].Name, _smartData.Properties.Returns[name].DisplayName, _smartData.Properties.Returns[name].Type);
			}
		}

		internal void SaveData()
		{
			// Boxes are matched to inputs by position, so values are written back only when there
			// is exactly one box per input. If a reference input was skipped, the counts differ
			// and no input is saved.
			if (_smartBoxes.Count == _smartData.Properties.Inputs.Count)
			{
				int counter = 0;
				foreach (string name in _smartData.Properties.Inputs.Keys)
				{
					try
					{
						// An input with no values gets the box's field appended; otherwise its
						// first value is replaced.
						if (_smartData.Properties.Inputs[name].Values.Count == 0)
						{
							_smartData.Properties.Inputs[name].Values.Add(_smartBoxes[counter].K2TextBox.K2Field);
						}
						else
						{
							_smartData.Properties.Inputs[name].Values[0] = _smartBoxes[counter].K2TextBox.K2Field;
						}
					}
					catch { }
					counter++;
				}
			}

			foreach (DataRowView r in lstReturns.Items)
			{
				bool returnSelected = false;
				if (lstReturns.SelectedItems.Contains(r))
				{
					returnSelected = true;
				}
				// Each return's IsSelected is set from the list selection; r[0] is the colName
				// column.
				_smartData.Properties.Returns[(string)r[0]].IsSelected = returnSelected;
			}

		}

		internal bool ValidData()
		{
			bool valid = true;
			// Errors from the previous check are hidden first, so only current problems stay
			// shown.
			HideK2Error(lstInputs);
			HideK2Error(lstReturns);

			int counter = 0;
			foreach (DataRowView dr in lstInputs.Items)
			{
				// The Count guard skips required checks until the boxes are found. Past that point
				// it assumes there is one box for each input row.
				if (_smartData.Properties.Inputs[dr["colName"].ToString()].IsRequired && _smartBoxes.Count > 0 && K2Field.IsNullOrEmpty(_smartBoxes[counter].K2TextBox.K2Field))
				{
					ShowK2Error(lstInputs, "Not all required input(s) specified.");
					valid = false;
				}
				counter++;
			}

			// A returns list that has any rows needs at least one selected.
			if ((lstReturns.Items.Count > 0) && (lstReturns.SelectedItems.Count == 0))
			{
				ShowK2Error(lstReturns, "Please select a Return Property.");
				valid = false;
			}

			return valid;
		}

		void AddInputRow(string name, string displayname, string type)
		{
			DataRow r = _dsInputs.Tables["Inputs"].NewRow();

			// Column order is colName, colType, colDisplayName, so type goes in 1 and display name
			// in 2, unlike the parameter order.
			r[0] = name;
			r[1] = type;
			r[2] = displayname;

			_dsInputs.Tables["Inputs"].Rows.Add(r);

		}
		void AddReturnRow(string name, string displayname, string type)
		{
			DataTable t = _dsReturns.Tables["Returns"];
			DataRow r = t.NewRow();

			r[0] = name;
			r[1] = type;
			r[2] = displayname;
			t.Rows.Add(r);
		}

		internal void LoadDataIntoBoxes()
		{
			// Boxes are filled only when their count equals the number of recorded values. For
			// example, inputs A with a value and B without give two rows and two boxes but one
			// recorded value, so nothing is filled.
			if (_smartBoxes.Count == _fieldValues.Count)
			{
				for (int i = 0; i < _fieldValues.Count; i++)
				{
					_smartBoxes[i].K2TextBox.IsRequired = _requiredValues[i];
					_smartBoxes[i].K2TextBox.K2Field = _fieldValues[i];
					_smartBoxes[i].K2TextBox.PluginContext = _context;
				}
			}
		}

		internal void GetReferences()
		{
			_smartBoxes.Clear();
			foreach (DataRowView drv in lstInputs.Items)
			{
				ListViewItem item = (ListViewItem)lstInputs.ItemContainerGenerator.ContainerFromItem(drv);
				if (item != null)
				{
					// Path through the row container: the item's child 0 is a Border, its child 0
					// the GridViewRowPresenter, and that presenter's child 2 the ContentPresenter
					// of the third (Value) column. A container with a different visual structure
					// makes these casts throw.
					ContentPresenter cp = (ContentPresenter)VisualTreeHelper.GetChild((GridViewRowPresenter)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(item, 0), 0), 2);
					DataTemplate dt = cp.ContentTemplate;
					// Finds the template root by its name inside that presenter; a result that is
					// not a SmartEditBox is added as null.
					SmartEditBox text = dt.FindName(dt.VisualTree.Name, cp) as SmartEditBox;
					_smartBoxes.Add(text);
				}
			}

			// Containers may still be missing after 0.1 s, so an empty result restarts the timer.
			// The tick still runs LoadDataIntoBoxes each time, and after three retries the lookup
			// stops.
			if (_smartBoxes.Count == 0 && _tryTimes < 3)
			{
				_tryTimes++;
				_timer.Start();
			}
		}

		void CreateColumns()
		{
			GridView gv = new GridView();
			lstInputs.View = gv;

			//Create the first Column
			GridViewColumn gvc = new GridViewColumn();
			gvc.Header = "Name";
			gvc.Width = 160;
			gvc.DisplayMemberBinding = new System.Windows.Data.Binding("colDisplayName");

			gv.Columns.Add(gvc);

			//Second Column
			gvc = new GridViewColumn();
			gvc.Header = "Type";
			gvc.Width = 80;
			gvc.DisplayMemberBinding = new System.Windows.Data.Binding("colType");
			gv.Columns.Add(gvc);


			//Third Column
			gvc = new GridViewColumn();
			gvc.Header = "Value";
			gvc.Width = 280;

			DataTemplate dt = new DataTemplate();
			dt.DataType = typeof(SmartEditBox);
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(SmartEditBox));
			// The handle and context are copied into the factory now, so ParentHandle and the
			// context must be set before Loaded to reach the boxes.
			factory.SetValue(SmartEditBox.ParentHandleProperty, _parentHandle);
			factory.SetValue(SmartEditBox.ContextProperty, _context);
			dt.VisualTree = factory;

			gvc.CellTemplate = dt;

			gv.Columns.Add(gvc);
		}

		DataSet CreateInputDataSet()
		{
			// Column names match the bindings in CreateColumns and the colName lookups used
			// elsewhere.
			DataSet ds = new DataSet() { Tables = { "Inputs" } };
			ds.Tables[0].Columns.Add("colName");
			ds.Tables[0].Columns.Add("colType");
			ds.Tables[0].Columns.Add("colDisplayName");

			return ds;
		}

		DataSet CreateReturnsDataSet()
		{
			DataSet ds = new DataSet() { Tables = { "Returns" } };
			ds.Tables[0].Columns.Add("colName");
			ds.Tables[0].Columns.Add("colType");
			ds.Tables[0].Columns.Add("colDisplayName");
			return ds;
		}

		void ShowK2Error(UIElement control, string errorMessage)
		{
			if (_errorCtrl == null)
				_errorCtrl = new List<K2Error>();

			K2Error err = null;

			// The last error found for the control is reused with the new message, so repeated
			// checks do not stack popups.
			foreach (K2Error error in _errorCtrl)
			{
				if (error.PlacementControl == control)
					err = error;
			}

			if (err == null)
			{
				err = new K2Error(control, errorMessage);
				_errorCtrl.Add(err);
			}
			else
			{
				err.ErrorMessage = errorMessage;
			}

			err.Show();
		}

		void HideK2Error(UIElement control)
		{
			if (_errorCtrl != null)
			{
				// Walks backwards so removing an entry does not skip the one after it.
				for (int i = _errorCtrl.Count - 1; i >= 0; i--)
				{
					K2Error error = _errorCtrl[i];
					if (error.PlacementControl == control)
					{
						error.Hide();
						_errorCtrl.Remove(error);
					}
				}
				// An empty list is dropped to null; ShowK2Error recreates it when needed.
				if (_errorCtrl.Count == 0)
				{
					_errorCtrl.Clear();
					_errorCtrl = null;
				}
			}
		}

		public K2FieldPart Data
		{
			get
			{
				// Null when the format is not a K2FieldPart.
				return _smartData as K2FieldPart;
			}
		}

		public IntPtr ParentHandle
		{
			get
			{
				return _parentHandle;
			}
			set
			{
				_parentHandle = value;
			}
		}

		~SmartContent()
		{
			// Finalizer calls OnDispose(false)
			OnDispose(false);
		}
		public void Dispose()
		{
			OnDispose(true);
			// tell the GC not to finalize
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}
		protected virtual void OnDispose(bool disposing)
		{
			// The flag is set only after Dispose's own call, so a second Dispose returns here.
			// Only the explicit Dispose path unhooks the events, and the finalizer path does
			// nothing.
			if (_isDisposed) return;
			if (disposing)
			{
				if (_timer != null)
					_timer.Tick -= new EventHandler(_timer_Tick);

				if (lstReturns != null && lstReturns.ItemContainerGenerator != null)
				{
					lstReturns.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
					lstReturns.SelectionChanged -= new SelectionChangedEventHandler(lstReturns_SelectionChanged);
				}

				this.Loaded -= new RoutedEventHandler(SmartContent_Loaded);
			}
		}
		public bool IsDisposed
		{
			get { return _isDisposed; }
			set { _isDisposed = value; }
		}
	}
}
