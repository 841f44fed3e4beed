/*
 * A tab that shows the data fields of one process instance, fetched from a web service or taken
 * from data already stored on the Process object. Initialize checks the nullable HasData flag on
 * that object: null means nothing has been loaded yet, so the tab is disabled, a loading animation
 * is shown and an asynchronous GetProcessInstanceData call is started. The completion handler
 * parses the returned XML into Data objects in the process's Data collection, sets HasData, and
 * passes copies to the instanceData view. Close detaches the handler and resets the loading state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls.VFService;
using System.Windows.Controls.DataVisualization.Charting;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class ProcessDataTab : TabItem
    {
        /// <summary>
        /// Loading animation placed inside the brdData border; it runs only while the asynchronous
        /// fetch is pending.
        /// </summary>
        private Loader16 _loader;
        private WSViewFlowSoapClient _webServiceSoapClient;
        private Process _process;
        private string _viewType;

        public ProcessDataTab()
        {
            InitializeComponent();
            _loader = new Loader16();
            brdData.Child = _loader;
            
            textProcData.Text = Resource.ProcessData;           
        }

        /// <summary>
        /// Runs when the asynchronous call finishes. The loading state is cleared first, so the tab
        /// is usable again even when the call failed.
        /// </summary>
        void soapClient_GetProcessInstanceDataCompleted(object sender, GetProcessInstanceDataCompletedEventArgs e)
        {
            _loader.StopAnimation();
            brdData.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            Header = Resource.ProcessData;
            // Parsing happens only if the call succeeded, was not cancelled and returned text that
            // mentions ProcessInstanceData. Otherwise _process.Data is left as it was.
            if (e.Error == null && !e.Cancelled && !string.IsNullOrEmpty(e.Result) && e.Result.Contains("ProcessInstanceData"))
            {
                _process.Data.Clear();

                // Single throws unless there is exactly one root element with this name. The same
                // holds for the DataFields and XmlFields sections, and for the Name and Value
                // attributes on each field.
                XElement instanceElement = XDocument.Parse(e.Result).Elements().Single(x => x.Name == "ProcessInstanceData");
                foreach (var elem in instanceElement.Elements().Single(x => x.Name == "DataFields").Elements())
                {
                    Data data = new Data();
                    data.Name = elem.Attributes().Single(x => x.Name == "Name").Value;
                    data.Value = elem.Attributes().Single(x => x.Name == "Value").Value;
                    data.DataType = DataType.DataField;
                    
                    // The first audit entry that has the field's current value, while DateChanged
                    // is still unset, supplies the field's ChangedBy and DateChanged; every other
                    // entry is kept as history. For example, with value "B" and entries [B, A], B
                    // fills the field and A goes into AuditValues. With [A, B], A is listed and
                    // then B fills the field.
                    foreach (var auditElem in elem.Elements("AuditValues").Elements())
                    {
                        Data data2 = new Data();
                        data2.Value = auditElem.Attributes().Single(x => x.Name == "Value").Value; ;
                        data2.DateChanged = auditElem.Attributes().Single(x => x.Name == "DateChanged").Value;
                        data2.ChangedBy = auditElem.Attributes().Single(x => x.Name == "ChangedBy").Value;
                        data2.DataType = DataType.DataField;
                        if (data.Value == data2.Value && data.DateChanged == null)
                        {
                            data.ChangedBy = data2.ChangedBy;
                            data.DateChanged = data2.DateChanged;
                        }
                        else
                            data.AuditValues.Add(data2);
                    }
                    _process.Data.Add(data);
                }
                // Same parsing as the data fields, except that the field itself is marked as
                // XmlField.
                foreach (var elem in instanceElement.Elements().Single(x => x.Name == "XmlFields").Elements())
                {
                    Data data = new Data();
                    data.Name = elem.Attributes().Single(x => x.Name == "Name").Value;
                    data.Value = elem.Attributes().Single(x => x.Name == "Value").Value;
                    data.DataType = DataType.XmlField;
                    
                    foreach (var auditElem in elem.Elements("AuditValues").Elements())
                    {
                        Data data2 = new Data();
                        data2.Value = auditElem.Attributes().Single(x => x.Name == "Value").Value; ;
                        data2.DateChanged = auditElem.Attributes().Single(x => x.Name == "DateChanged").Value;
                        data2.ChangedBy = auditElem.Attributes().Single(x => x.Name == "ChangedBy").Value;
                        data2.DataType = DataType.DataField;
                        if (data.Value == data2.Value && data.DateChanged == null)
                        {
                            data.ChangedBy = data2.ChangedBy;
                            data.DateChanged = data2.DateChanged;
                        }
                        else
                            data.AuditValues.Add(data2);
                    }
                    _process.Data.Add(data);
                }

                // Refresh, HasData = true and the view update happen only when at least one field
                // was parsed.
                if (_process.Data.Count > 0)
                {
                    _process.Refresh();
                    _process.HasData = true;
                    // The view is given newly created Data objects, not the instances stored in
                    // _process.Data.
                    instanceData.Initialize(CreateTemporaryDataList(_process.Data));
                    IsEnabled = true;
                }
            }
            // An empty result, including a failed call, sets HasData to false rather than null. A
            // later Initialize then takes the cached path and does not call the service again.
            if (_process.Data.Count == 0)
            {
                _process.HasData = false;
            }
        }

        /// <summary>
        /// Builds new Data objects with the same Name, ChangedBy, DataType, DateChanged, ID, Value
        /// and Icon, plus copies of each AuditValues entry. Only one level of audit values is
        /// copied.
        /// </summary>
        private ObservableCollection<Data> CreateTemporaryDataList(ObservableCollection<Data> datas)
        {
            ObservableCollection<Data> data = new ObservableCollection<Data>();
            foreach (Data d in datas)
            {
                Data newData = new Data();
                
                newData.Name = d.Name;
                newData.ChangedBy = d.ChangedBy;
                newData.DataType = d.DataType;
                newData.DateChanged = d.DateChanged;
                newData.ID = d.ID;
                newData.Value = d.Value;
                newData.Icon = d.Icon;
                
                foreach (Data ad in d.AuditValues)
                {
                    Data data2 = new Data();
                    data2.Icon = ad.Icon;
                    data2.Name = ad.Name;
                    data2.ChangedBy = ad.ChangedBy;
                    data2.DataType = ad.DataType;
                    data2.DateChanged = ad.DateChanged;
                    data2.ID = ad.ID;
                    data2.Value = ad.Value;
                    newData.AuditValues.Add(data2);
                }
                data.Add(newData);
            }
            return data;
        }

        public void Initialize(Process process, string viewType, WSViewFlowSoapClient soapClient)
        {
            // A null process or client raises ArgumentException before any state is stored.
            if (process == null) 
                throw new ArgumentException("The process object cannot be null", "process");
            
            if (soapClient == null)
                throw new ArgumentException("The Webservice instance should be initialized.", "soapClient");

            _process = process;
            _webServiceSoapClient = soapClient;
            _viewType = viewType;

            // A non-null HasData means an earlier load already finished, so the stored data is
            // shown directly and no service call is made.
            if (_process.HasData != null)
            {
                Header = Resource.ProcessData;
                IsEnabled = true;
                if (_process.HasData == true)
                {
                    _process.Refresh();
                    instanceData.Initialize(CreateTemporaryDataList(_process.Data));
                }
                return;
            }

            // The tab stays disabled and the loader visible until the completion handler runs.
            IsEnabled = false;
            brdData.Visibility = Visibility.Visible;

            _loader.StartAnimation();
            // The handler is attached before the call starts, so the completion event is not
            // missed.
            _webServiceSoapClient.GetProcessInstanceDataCompleted += new EventHandler<GetProcessInstanceDataCompletedEventArgs>(soapClient_GetProcessInstanceDataCompleted);
            // The request is made with the process ID, the view type passed to Initialize and the
            // process's K2Server value.
            _webServiceSoapClient.GetProcessInstanceDataAsync(_process.ID, _viewType, _process.K2Server);
            

        }

        /// <summary>
        /// Removes the completion handler so that a late response no longer updates this tab, then
        /// clears the loading state the same way the handler does.
        /// </summary>
        public void Close()
        {
            if (_webServiceSoapClient != null)
            {
                _webServiceSoapClient.GetProcessInstanceDataCompleted -= new EventHandler<GetProcessInstanceDataCompletedEventArgs>(soapClient_GetProcessInstanceDataCompleted);
            }
            _loader.StopAnimation();
            brdData.Visibility = Visibility.Collapsed;
            IsEnabled = true;
        }
    }
}
