/*
 * A tab that shows an activity instance's data fields and XML fields in a grid, fetching them once
 * from the SOAP service and caching them on the ActivityInstance. Initialize must run first: it
 * stores the activity, view type and client and subscribes the completion handler. LoadData then
 * either reuses the cached list, when HasData is set, or shows the loader and starts the
 * asynchronous request. The completion handler parses the XML reply into Data items with audit
 * history, sets HasData and binds a copied list to the grid. Close unsubscribes the handler and
 * hides the loader.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls.VFService;
using SourceCode.Viewflow.Controls.Resources;
using System.Collections.ObjectModel;

namespace SourceCode.Viewflow.Controls
{
    /// <summary>
    /// A tab containing a data grid of activity data items, has 
    /// the ability to download data from the webservice.
    /// </summary>
    public partial class ActivityDataTab : TabItem
    {
        /// <summary>
        /// Busy indicator hosted inside brdData; it is animated only while a request is
        /// outstanding.
        /// </summary>
        private Loader16 _loader;
        private WSViewFlowSoapClient _webServiceSoapClient;
        private ActivityInstance _activity;
        /// <summary>
        /// Passed unchanged to the service call in LoadData.
        /// </summary>
        private string _viewType;

        /// <summary>
        /// Initializes a new instance of the ActivityDataTab class.
        /// </summary>
        public ActivityDataTab()
        {
            InitializeComponent();

            // The loader is created once here so that LoadData, the completion handler and Close
            // all start and stop the same instance.
            _loader = new Loader16();
            brdData.Child = _loader;
            textActData.Text = Resource.ActivityData;
        }

        private void soapClient_GetActivityInstanceDataCompleted(object sender, GetActivityInstanceDataCompletedEventArgs e)
        {
            // The UI is restored before the result is checked, so the tab is re-enabled and the
            // loader hidden even when the call failed.
            _loader.StopAnimation();
            brdData.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            Header = Resource.ActivityData;

            // Parsing happens only for an error-free reply that mentions the root element;
            // otherwise the cached list is left as it was and only the HasData check at the end
            // runs.
            if (e.Error == null && !string.IsNullOrEmpty(e.Result) && e.Result.Contains("ActivityInstanceData"))
            {
                // Cleared before refilling so that a repeated reply replaces the list instead of
                // appending duplicates.
                _activity.ActInsData.Clear();
                // Single requires exactly one root element of this name, and likewise one
                // DataFields and one XmlFields child; otherwise it throws.
                XElement activityInstanceData = XDocument.Parse(e.Result).Elements().Single(x => x.Name == "ActivityInstanceData");

                XElement dataFields = activityInstanceData.Elements().Single(x => x.Name == "DataFields");

                foreach (XElement item in dataFields.Elements())
                {
                    Data data = new Data();
                    // Name and Value attributes are required on every field; a missing attribute
                    // makes Single throw.
                    data.Name = item.Attributes().Single(x => x.Name == "Name").Value;
                    data.Value = item.Attributes().Single(x => x.Name == "Value").Value;
                    data.DataType = DataType.DataField;

                    // An audit entry whose Value equals the field's current value supplies
                    // ChangedBy and DateChanged for that value; every other entry becomes history.
                    // For example, with current value B and audits A and B, B sets the change
                    // details and A is added to AuditValues. If several entries match, the last
                    // one wins.
                    foreach (XElement itema in item.Elements("AuditValues").Elements())
                    {
                        Data auditData = new Data();
                        auditData.Value = itema.Attributes().Single(x => x.Name == "Value").Value;
                        auditData.DateChanged = itema.Attributes().Single(x => x.Name == "DateChanged").Value;
                        auditData.ChangedBy = itema.Attributes().Single(x => x.Name == "ChangedBy").Value;
                        auditData.DataType = DataType.DataField;

                        if (data.Value == auditData.Value)
                        {
                            data.ChangedBy = auditData.ChangedBy;
                            data.DateChanged = auditData.DateChanged;
                        }
                        else
                        {
                            data.AuditValues.Add(auditData);
                        }
                    }
                    _activity.ActInsData.Add(data);
                }

                // XML fields have the same shape as data fields and are parsed the same way, but
                // the field itself is tagged XmlField.
                XElement xmlFields = activityInstanceData.Elements().Single(x => x.Name == "XmlFields");
                foreach (XElement item in xmlFields.Elements())
                {
                    Data data = new Data();
                    data.Name = item.Attributes().Single(x => x.Name == "Name").Value;
                    data.Value = item.Attributes().Single(x => x.Name == "Value").Value;
                    data.DataType = DataType.XmlField;

                    foreach (XElement itema in item.Elements("AuditValues").Elements())
                    {
                        Data auditData = new Data();
                        auditData.Value = itema.Attributes().Single(x => x.Name == "Value").Value;
                        auditData.DateChanged = itema.Attributes().Single(x => x.Name == "DateChanged").Value;
                        auditData.ChangedBy = itema.Attributes().Single(x => x.Name == "ChangedBy").Value;
                        auditData.DataType = DataType.DataField;

                        if (data.Value == auditData.Value)
                        {
                            data.ChangedBy = auditData.ChangedBy;
                            data.DateChanged = auditData.DateChanged;
                        }
                        else
                        {
                            data.AuditValues.Add(auditData);
                        }
                    }

                    // After the loop, the first non-matching audit entry is dropped. For example,
                    // audits A, B and C with current value C give AuditValues [A, B], which
                    // becomes [B].
                    if (data.AuditValues.Count > 0) data.AuditValues.RemoveAt(0);
                    _activity.ActInsData.Add(data);
                }

                // Refreshing, setting HasData and binding happen only when at least one field was
                // read.
                if (_activity.ActInsData.Count > 0)
                {
                    _activity.Refresh();
                    _activity.HasData = true;
                    instanceData.Initialize(CreateTemporaryDataList(_activity.ActInsData));
                }
            }

            // Reached on both success and failure, so an empty or failed reply sets HasData to
            // false. LoadData then treats the activity as loaded and does not request it again.
            if (_activity.ActInsData.Count == 0)
            {
                _activity.HasData = false;
            }
        }

        /// <summary>
        /// Initializes an ActivityDataTab instance to a specific activity and 
        /// viewtype.
        /// </summary>
        /// <param name="activity">An ActivityInstance for setting the underlying
        /// data.</param>
        /// <param name="viewType">String representing a viewtype as defined in 
        /// the webservice, consult the webservice documentation for correct 
        /// values.</param>
        /// <param name="soapClient">The webservice instance to be used.</param>
        public void Initialize(ActivityInstance activity, string viewType, WSViewFlowSoapClient soapClient)
        {
            if (activity == null)
            {
                throw new ArgumentException("The process object cannot be null", "process");
            }

            if (soapClient == null)
            {
                throw new ArgumentException("The Webservice instance should be initialized.", "soapClient");
            }

            _activity = activity;
            _webServiceSoapClient = soapClient;
            _viewType = viewType;
            // The handler is shared by every request made through this client; Close removes it
            // again.
            _webServiceSoapClient.GetActivityInstanceDataCompleted += new EventHandler<GetActivityInstanceDataCompletedEventArgs>(soapClient_GetActivityInstanceDataCompleted);
        }

        /// <summary>
        /// Loads the data in the data grid, if not already loaded 
        /// then it fetches the data from the webservice.
        /// </summary>
        public void LoadData()
        {
            // The tab stays disabled until data is available: the cached path re-enables it at
            // once, and the fetch path leaves this to the completion handler.
            IsEnabled = false;
            // HasData is nullable: null means no reply has been processed yet, and true or false
            // records the outcome of a completed fetch.
            if (_activity.HasData.HasValue)
            {
                Header = Resource.ActivityData;
                IsEnabled = true;

                if (_activity.HasData == true)
                {
                    _activity.Refresh();
                    instanceData.Initialize(CreateTemporaryDataList(_activity.ActInsData));
                }
            }
            else
            {
                brdData.Visibility = Visibility.Visible;
                _loader.StartAnimation();
                // The process ID, the activity instance ID and the server all come from the
                // activity's process, and the view type comes from Initialize.
                _webServiceSoapClient.GetActivityInstanceDataAsync(_activity.Activity.Proc.ID, _activity.ID, _viewType, _activity.Activity.Proc.K2Server);
            }
        }

        /// <summary>
        /// Deconstructs all the underlying resources to prevent memory leaks
        /// </summary>
        public void Close()
        {
            if (_webServiceSoapClient != null)
            {
                // A new delegate instance still removes the earlier subscription, because
                // delegates compare equal by target and method.
                _webServiceSoapClient.GetActivityInstanceDataCompleted -= new EventHandler<GetActivityInstanceDataCompletedEventArgs>(soapClient_GetActivityInstanceDataCompleted);
            }

            IsEnabled = true;
            brdData.Visibility = Visibility.Collapsed;
            _loader.StopAnimation();
        }

        #region Utilities

        /// <summary>
        /// Temporarily clone the data list, this is done to prevent page from binding to the
        /// datagrid's datasource otherwise the the row details will not become smart. This 
        /// is the way the datagrid works and we do not want that.
        /// </summary>
        private ObservableCollection<Data> CreateTemporaryDataList(ObservableCollection<Data> datas)
        {
            // Each item and its AuditValues are copied into new Data objects one level deep, so
            // the grid is bound to the copies rather than to the cached list; the audit entries'
            // own AuditValues are not copied.
            ObservableCollection<Data> newDatas = new ObservableCollection<Data>();

            foreach (Data item in datas)
            {
                Data newData = new Data();
                newData.Icon = item.Icon;
                newData.Name = item.Name;
                newData.ChangedBy = item.ChangedBy;
                newData.DataType = item.DataType;
                newData.DateChanged = item.DateChanged;
                newData.ID = item.ID;
                newData.Value = item.Value;

                foreach (Data item2 in item.AuditValues)
                {
                    Data newData2 = new Data();
                    newData2.Icon = item2.Icon;
                    newData2.Name = item2.Name;
                    newData2.ChangedBy = item2.ChangedBy;
                    newData2.DataType = item2.DataType;
                    newData2.DateChanged = item2.DateChanged;
                    newData2.ID = item2.ID;
                    newData2.Value = item2.Value;

                    newData.AuditValues.Add(newData2);
                }

                newDatas.Add(newData);
            }

            return newDatas;
        }

        #endregion
    }
}
