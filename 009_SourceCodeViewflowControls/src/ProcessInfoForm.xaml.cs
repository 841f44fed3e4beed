/*
 * Fills a tabbed process-details panel from a Process record. The constructor sets the localized
 * labels from resources, and Initialize fills in the values. Initialize lays out the running-time
 * area by view type and formats dates and durations. When the host page supplies a service
 * address, it also builds a SOAP client and hands it, with the process, to the process data tab.
 * When the form sits in a ChildWindow, closing that window closes the data tab and the client.
 */
namespace SourceCode.Viewflow.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using SourceCode.Viewflow.Controls.VFService;
    

    public partial class ProcessInfoForm : UserControl
    {
        /// <summary>
        /// Stays null when the host page gives no usable address, which is why the closing handler
        /// checks it.
        /// </summary>
        private WSViewFlowSoapClient _webServiceSoapClient = null;
        private Process _process;
        private string _viewType;

        public ProcessInfoForm()
        {
            InitializeComponent();

            //tab headers
            this.tabProcOverview.Header = SourceCode.Viewflow.Controls.Resources.Resource.Overview;
            
            //info headers
            this.textName.Text = SourceCode.Viewflow.Controls.Resources.Resource.Name2;
            this.textDesc.Text = SourceCode.Viewflow.Controls.Resources.Resource.Description;
            this.textVersion.Text = SourceCode.Viewflow.Controls.Resources.Resource.Version;
            this.textStatus.Text = SourceCode.Viewflow.Controls.Resources.Resource.Status;
            this.textDateStarted.Text = SourceCode.Viewflow.Controls.Resources.Resource.StartDate;
            this.textDateEnded.Text = SourceCode.Viewflow.Controls.Resources.Resource.FinishDate;
            this.textRunningTime.Text = SourceCode.Viewflow.Controls.Resources.Resource.RunningDuration;
            this.textOrigin.Text = SourceCode.Viewflow.Controls.Resources.Resource.Originator;
            this.textExpectedDuration.Text = SourceCode.Viewflow.Controls.Resources.Resource.ExpectedDuration;
            this.textFolio.Text = SourceCode.Viewflow.Controls.Resources.Resource.Folio;

            this.Loaded += this.ProcessInfoForm_Loaded;
        }

        private void ProcessInfoForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Fixes the current rendered height as an explicit Height once the form has loaded.
            this.Height = this.ActualHeight;

            // Only a ChildWindow parent gets the closing hook; in any other host this form closes
            // nothing itself.
            if(this.Parent is ChildWindow)
                (this.Parent as ChildWindow).Closing += ProcessInfoForm_Closing;
        }

        /// <summary>
        /// Unsubscribes itself first, so it runs once per subscription and a later closing of the
        /// same window does not call it again.
        /// </summary>
        void ProcessInfoForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (sender as ChildWindow).Closing -= ProcessInfoForm_Closing;
            if(this.tabProcessData != null)
                this.tabProcessData.Close();

            if(this._webServiceSoapClient != null)
                this._webServiceSoapClient.CloseAsync();
        }

        public void Initialize(Process process,string viewType)
        {
            this._process = process;
            _viewType = viewType;
            this.DataContext = this._process;

            this.txtName.Text = process.Name;
            this.txtDescription.Text = process.Description;
            
            // WebView hides the expected-duration row and the indicator, and lets the running-time
            // text span both columns. ProcessView feeds the indicator instead, and any other value
            // changes neither.
            if (_viewType == "WebView")
            {
                ExpectedDurationRow.Height = new GridLength(0);
                txtRunningTime.SetValue(Grid.ColumnSpanProperty, 2);
                txtRunningTime.Margin = new Thickness(0, 0, 0, 0);
                RunningTimeIndicator.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (_viewType == "ProcessView")
            {
                bool IsCompleted = false;

                // Completed and Aborted both count as finished for the indicator; every other
                // status is treated as still running.
                if (this._process.Status == (int)ProcessStatus.Completed ||
                    this._process.Status == (int)ProcessStatus.Aborted
                   ) IsCompleted = true;

               RunningTimeIndicator.Initialize(	this._process.RunningDuration,_process.ExpectedDuration,	IsCompleted);

            }

            txtExpectedDuration.Text = process.ExpectedDuration.FormatToCurrentCulture();

            if (this._process.Folio != null)
                txtFolio.Text = this._process.Folio;
            else
                txtFolio.Text = string.Empty;

            this.txtRunningTime.Text = this._process.RunningDuration.FormatToCurrentCulture();
            this.txtStatus.Text = ((ProcessStatus)process.Status).ToString();
            // DateTime.MinValue marks a process without an end date, which is shown as an empty
            // field.
            if (process.EndDate == DateTime.MinValue)
                this.txtTimeEnded.Text = string.Empty;
            else
                this.txtTimeEnded.Text = process.EndDate.FormatToCurrentCulture();

            this.txtTimeStarted.Text = process.StartDate.FormatToCurrentCulture();
            this.txtVersion.Text = process.Version;

            // The data tab is initialized only when a client was built.
            if (InitializeWebService())
                this.tabProcessData.Initialize(process, this._viewType, this._webServiceSoapClient);
        }

        private bool InitializeWebService()
        {
            // Reads the service address from the value attribute of the host page element with id
            // WebServiceURL. A missing element or an empty formatted URL returns false and leaves
            // the client null.
            if (System.Windows.Browser.HtmlPage.Document.GetElementById("WebServiceURL") != null)
            {
                var url = System.Windows.Browser.HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");
                url = Helpers.FormatUrl(url);

                if (!string.IsNullOrEmpty(url))
                {
                    System.ServiceModel.EndpointAddress endPointAddressObj = new System.ServiceModel.EndpointAddress(url);
                    System.ServiceModel.BasicHttpBinding webServiceHttpBinding = new System.ServiceModel.BasicHttpBinding();
                    // Both size limits are raised to the Int32 maximum (2147483647), so the
                    // binding's default limits do not reject large responses.
                    webServiceHttpBinding.MaxBufferSize = Int32.MaxValue;
                    webServiceHttpBinding.MaxReceivedMessageSize = 2147483647;
                    webServiceHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                    webServiceHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                    webServiceHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                    webServiceHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);

                    webServiceHttpBinding.Security.Mode = (endPointAddressObj.Uri.Scheme.ToLower() == "https") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None;
                    _webServiceSoapClient = new WSViewFlowSoapClient(webServiceHttpBinding, endPointAddressObj);

                    return true;
                }
            }

            return false;
        }
    }
}
