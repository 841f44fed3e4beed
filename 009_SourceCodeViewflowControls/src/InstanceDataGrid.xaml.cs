/*
 * Shows a list of Data items in a four-column grid. Long values get a tooltip, hyperlink values
 * open an XML preview window, and Ctrl+C copies the current cell's text. Initialize binds the
 * collection, wires each item's hyperlink to ViewValue_Click and notes whether any item has audit
 * values; the Loaded handler later reads that flag to size the columns and takes over copying.
 * ViewAuditTrail_Click builds a second, pruned instance of this control in a child window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using SourceCode.Viewflow.Controls;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class InstanceDataGrid : UserControl
    {
        #region Variable Declarations
        /// <summary>
        /// Values longer than this many characters give their row a full-text tooltip; a value of
        /// exactly 20 characters gets none.
        /// </summary>
        private const int TooltipTrimTextLength = 20;
        /// <summary>
        /// Counts the rows loaded; rows take their item from their DataContext. It wraps to 0 once
        /// past the end of _data.
        /// </summary>
        private int _loadingIndex;
        /// <summary>
        /// Set by Initialize when any item has audit values and read only in the Loaded handler, so
        /// Initialize must run before the control loads for the widths to apply.
        /// </summary>
        private bool _reorderColumnHeaders;
        private ObservableCollection<Data> _data;
        #endregion

        /// <summary>
        /// Headers of the first four columns come from localized resources; any fifth column keeps
        /// the header given in markup.
        /// </summary>
        public InstanceDataGrid()
        {
            InitializeComponent();

            _loadingIndex = 0;
            Loaded += InstanceDataGrid_Loaded;

            gridData.Columns[0].Header = Resource.NameTab;
            gridData.Columns[1].Header = Resource.ValueTab;
            gridData.Columns[2].Header = Resource.LastChangeTab;
            gridData.Columns[3].Header = Resource.ByTab;
        }

        #region Events
        private void InstanceDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (_reorderColumnHeaders)
                OrderColumnHeadersForAuditTrail();

            // Built-in copying is turned off so that Ctrl+C goes only through GridData_KeyDown,
            // which copies a single cell's text.
            gridData.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            gridData.KeyDown += GridData_KeyDown;
        }
        /// <summary>
        /// The DataGrid raises LoadingRow again when it reuses a row for another item, so the
        /// tooltip is rebuilt for each new item.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (_loadingIndex > _data.Count - 1)
                _loadingIndex = 0;

            Data _currentData = e.Row.DataContext as Data;

            // A row already tagged with its current item keeps its tooltip. The counter still
            // advances to stay in step with row order.
            if (e.Row.Tag == _currentData)
            {
                _loadingIndex++;
                return;
            }

            e.Row.Tag = _currentData;
            // Clearing first keeps a reused row from showing the previous item's tooltip when the
            // new value is short or empty.
            ToolTipService.SetToolTip(e.Row, null);

            if (!String.IsNullOrEmpty(_currentData.Value))
            {
                // For example, a 25-character value gets a TooltipContent holding the whole text,
                // while a 12-character value leaves the row without a tooltip.
                if (_currentData.Value.Length > TooltipTrimTextLength)
                {
                    TooltipContent ttContent = new TooltipContent();
                    ttContent.SetText(_currentData.Value);
                    ToolTipService.SetToolTip(e.Row, ttContent);
                }
            }
            _loadingIndex++;
        }

        private void ViewValue_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement sndr = (FrameworkElement)sender;
            if (sndr.Tag is Data)
            {
                Data _data = (Data)sndr.Tag;

                if (!String.IsNullOrEmpty(_data.Value))
                {
                    XmlPreviewForm _x = new XmlPreviewForm();

                    // The child window is created and shown only when SetXml returns true;
                    // otherwise the click has no visible effect.
                    if (_x.SetXml(_data.Value))
                    {
                        ViewFlowChildWindow _w = new ViewFlowChildWindow();
                        _w.Title = string.Format(Resource.TitleXmlPreview, _data.Name);
                        _w.Content = _x;
                        _w.Show();
                    }
                }
            }
        }
        /// <summary>
        /// The first row copies the clicked item. Each audit value then adds a row that carries the
        /// clicked item's name but its own value, date, author and type.
        /// </summary>
        private void ViewAuditTrail_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement sndr = (FrameworkElement)sender;
            if (sndr.Tag is Data)
            {
                Data sndrData = (Data)sndr.Tag;
                ObservableCollection<Data> data = new ObservableCollection<Data>();
                Data d = new Data { Name = sndrData.Name, ChangedBy = sndrData.ChangedBy, DataType = sndrData.DataType, DateChanged = sndrData.DateChanged, ID = sndrData.ID, Value = sndrData.Value };
                data.Add(d);
                foreach (Data av in sndrData.AuditValues)
                {
                    Data _d = new Data { Name = d.Name, ChangedBy = av.ChangedBy, DataType = av.DataType, DateChanged = av.DateChanged, ID = av.ID, Value = av.Value };
                    data.Add(_d);
                }

                ViewFlowChildWindow w = new ViewFlowChildWindow();
                string strTitle = "{0} - {1}";
                // Only the DataField and XmlField types get a title; any other type leaves the
                // window title unset.
                if (sndrData.DataType == DataType.DataField)
                    w.Title = string.Format(strTitle, Resource.DataField, sndrData.Name);
                else if (sndrData.DataType == DataType.XmlField)
                    w.Title = string.Format(strTitle, Resource.XmlField, sndrData.Name);
                w.Width = 640;

                InstanceDataGrid idg = new InstanceDataGrid();
                idg.PruneColumnHeaders();
                idg.Initialize(data);
                idg.Height = 480;
                w.Content = idg;
                w.Show();
            }
        }
        private void GridData_KeyDown(object sender, KeyEventArgs e)
        {
            // The value comes from the current column's header text. A header that is not exactly
            // one of the four strings below leaves the value empty, which clears the clipboard.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.C)
                {
                    if (gridData.SelectedItem != null)
                    {
                        Data _dataContext = (Data)gridData.SelectedItem;
                        string sValue = string.Empty;

                        switch (gridData.CurrentColumn.Header.ToString())
                        {
                            case "Name":
                                sValue = _dataContext.Name;
                                break;
                            case "Value":
                                sValue = _dataContext.Value;
                                break;
                            case "Last Change":
                                sValue = _dataContext.DateChanged;
                                break;
                            case "By":
                                sValue = _dataContext.ChangedBy;
                                break;
                        }
                        if (!String.IsNullOrEmpty(sValue))
                        {
                            Clipboard.SetText("");
                            Clipboard.SetText(sValue);
                        }
                        else
                        {
                            Clipboard.SetText("");
                        }
                    }
                    //set handled so the datagrid functionality does not kick in
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Assigns fixed pixel widths to five columns, so the grid must have at least five columns
        /// when this runs.
        /// </summary>
        private void OrderColumnHeadersForAuditTrail()
        {
            gridData.Columns[0].Width = new DataGridLength(160);
            gridData.Columns[1].Width = new DataGridLength(150);
            gridData.Columns[2].Width = new DataGridLength(166);
            gridData.Columns[3].Width = new DataGridLength(104);
            gridData.Columns[4].Width = new DataGridLength(122);
        }
        /// <summary>
        /// RemoveAt(0) shifts the remaining columns down, so RemoveAt(3) then drops what was the
        /// fifth column. Columns A, B, C, D, E become B, C, D, which get the three widths below.
        /// </summary>
        private void PruneColumnHeaders() //use only for single item view
        {
            gridData.Columns.RemoveAt(0);
            gridData.Columns.RemoveAt(3);
            gridData.Columns[0].Width = new DataGridLength(360);
            gridData.Columns[1].Width = new DataGridLength(166);
            gridData.Columns[2].Width = new DataGridLength(104);
        }

        /// <summary>
        /// Call this before the control loads, because the audit flag set here is read by the
        /// Loaded handler. ViewValue_Click expects each hyperlink button's Tag to hold its Data
        /// item.
        /// </summary>
        public void Initialize(ObservableCollection<Data> data)
        {
            _data = data;
            gridData.ItemsSource = _data;

            foreach (Data d in data)
            {
                if (d.ValueContent is HyperlinkButton)
                    ((HyperlinkButton)d.ValueContent).Click += ViewValue_Click;

                if (!_reorderColumnHeaders)
                {
                    if (d.HasAuditValues)
                        _reorderColumnHeaders = true;
                }
            }
        }
        /// <summary>
        /// Drops each item's ValueContent reference; Initialize must have run first, since _data is
        /// null before then.
        /// </summary>
        public void Close()
        {
            foreach (Data d in _data)
            {
                d.ValueContent = null;
            }
        }
        #endregion

    }
}
