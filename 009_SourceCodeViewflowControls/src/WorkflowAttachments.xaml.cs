/*
 * A user control that lists the attachments of one process instance. The constructor reads the
 * server, instance ID, site URL and service URL from elements on the hosting page, builds a SOAP
 * client with a binding from WorkflowComments, and calls Update. Update starts an asynchronous
 * call. The completion handler hashes the returned XML and redraws only when the hash differs from
 * the last one. It parses the Attachment elements into private Attachment records and writes them
 * oldest first into the rich text box as a message, a file link, an author and date line, and a
 * blank spacer. If the call fails or is cancelled, whatever is shown stays as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Globalization;
using SourceCode.Viewflow.Controls.VFService;
using System.Windows.Browser;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class WorkflowAttachments : UserControl
    {
        #region Variables

        /// <summary>
        /// Server name
        /// </summary>
        private string _server;

        /// <summary>
        /// Process instance ID
        /// </summary>
        private int _procInstID;

        /// <summary>
        /// Web site URL
        /// </summary>
        private string _websiteUrl;

        /// <summary>
        /// Web service URL
        /// </summary>
        private string _webservice;

        /// <summary>
        /// Web service object
        /// </summary>
        private VFService.WSViewFlowSoapClient _webServiceSoapClient;

        /// <summary>
        /// _updateLock makes the bodies of completion handlers run one at a time. _oldDataCrc32
        /// starts at -1 to mark that nothing has been shown yet, and the first result is compared
        /// against it.
        /// </summary>
        private object _updateLock;
        private int _oldDataCrc32 = -1;

        #endregion

        #region Construction

        public WorkflowAttachments()
        {
            InitializeComponent();

            // Each value comes from the value attribute of an element on the hosting page, so the
            // page must render these IDs before the control is created.
            _server = HtmlPage.Document.GetElementById("K2Server").GetAttribute("value");
            // Convert.ToInt32 gives 0 for a null string and throws FormatException for text that
            // is not a number.
            _procInstID = Convert.ToInt32(HtmlPage.Document.GetElementById("InstanceID").GetAttribute("value"));
            _websiteUrl = HtmlPage.Document.GetElementById("WebSiteUrl").GetAttribute("value");
            _webservice = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");
            _webservice = Helpers.FormatUrl(_webservice);

            var Endpoint = new System.ServiceModel.EndpointAddress(_webservice);

            var binding = WorkflowComments.GetWebServiceBinding(Endpoint.Uri.Scheme.ToLower() == "https" ?
                BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            _webServiceSoapClient = new VFService.
                WSViewFlowSoapClient(binding, Endpoint);

            // The handler is attached once, before the first call, so results from every later
            // Update call arrive here too.
            _webServiceSoapClient.GetWorkflowAttachmentsCompleted += new
                EventHandler<GetWorkflowAttachmentsCompletedEventArgs>(_webServiceSoapClient_GetWorkflowAttachmentsCompleted);

            _updateLock = new object();

            // The first load starts during construction; later refreshes need another call to
            // Update.
            Update();
        }

        #endregion

        #region Attachment Web Service Calls

        public void Update()
        {
            // Returns at once, and the result arrives in the completion handler. If calls overlap,
            // the lock makes the handlers run one at a time, and a result identical to the last
            // one is skipped.
            _webServiceSoapClient.GetWorkflowAttachmentsAsync(_procInstID, _server);
        }

        void _webServiceSoapClient_GetWorkflowAttachmentsCompleted(object sender,
            GetWorkflowAttachmentsCompletedEventArgs e)
        {
            List<Attachment> attachments = null;
            Attachment attachment = null;
            Run messageRun = null;
            SolidColorBrush brush = null;

            try
            {
                lock (_updateLock)
                {
                    // This return comes before the hash or the box is touched, so a failed call
                    // leaves the previous list on screen, and the next success is still compared
                    // with the last good hash.
                    if (e.Error != null || e.Cancelled)
                    {
                        return;
                    }

                    // Result is read only after the error check, because on generated async event
                    // args reading Result when Error is set throws.
                    int newDataCrc32 = Crc32.GetCrc32(e.Result);
                    // An unchanged result returns here, so repeated calls with the same data leave
                    // the box untouched.
                    if (newDataCrc32 == _oldDataCrc32)
                    {
                        return;
                    }
                    else
                    {
                        _oldDataCrc32 = newDataCrc32;
                    }

                    // The box is cleared before the empty check. A null or empty result with a new
                    // hash therefore leaves it blank, and the NoAttachments text appears only for
                    // XML that contains no Attachment elements.
                    AttachmentsRichTextBox.IsEnabled = false;
                    AttachmentsRichTextBox.Blocks.Clear();

                    if (!string.IsNullOrEmpty(e.Result))
                    {
                        XDocument xdoc = XDocument.Parse(e.Result);
                        attachments = new List<Attachment>();

                        brush = new SolidColorBrush();

                        // Descendants searches every nesting level, and the local name is compared
                        // ignoring case, so both "attachment" and a namespaced "Attachment" match.
                        foreach (var element in xdoc.Descendants())
                        {
                            if (element.Name.LocalName.Equals("Attachment",
                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                attachment = new Attachment();
                                // Child elements are looked up with no namespace. Missing children
                                // fall back to -1 for Id and FileSize, an empty string for Message
                                // and CreatedBy, null for FileName and MinValue for CreatedDate.
                                // An Id that is present but not a number throws.
                                attachment.Id = element.Element("Id") != null ?
                                    Convert.ToInt32(element.Element("Id").Value) : -1;
                                attachment.Message = element.Element("Message") != null ?
                                    element.Element("Message").Value : string.Empty;
                                // The date must match the pattern yyyy-MM-dd HH:mm:ss exactly
                                // under the invariant culture; any other layout throws
                                // FormatException.
                                attachment.CreatedDate = element.Element("CreatedDate") != null ?
                                    DateTime.ParseExact(element.Element("CreatedDate").Value,
                                        "yyyy-MM-dd HH:mm:ss",
                                        CultureInfo.InvariantCulture,
                                        DateTimeStyles.None) : DateTime.MinValue;
                                attachment.CreatedBy = element.Element("CreatedBy") != null ?
                                    element.Element("CreatedBy").Value : string.Empty;
                                attachment.FileName = element.Element("FileName") != null ?
                                    element.Element("FileName").Value : null;
                                attachment.FileSize = element.Element("FileSize") != null ?
                                    Convert.ToInt32(element.Element("FileSize").Value) : -1;
                                attachments.Add(attachment);
                            }
                        }

                        if (attachments.Count > 0)
                        {
                            // OrderBy is a stable sort, so attachments with equal dates keep their
                            // document order, and entries with no date (MinValue) come first.
                            foreach (Attachment attch in attachments.OrderBy(c => c.CreatedDate))
                            {
                                // An attachment without a message gets no message paragraph, only
                                // its link and footer.
                                if (!string.IsNullOrEmpty(attch.Message))
                                {
                                    messageRun = new Run();

                                    messageRun.Text = attch.Message;
                                    messageRun.FontSize = 12;

                                    var par = new Paragraph();
                                    par.Inlines.Add(messageRun);

                                    AttachmentsRichTextBox.Blocks.Add(par);
                                }

                                if (!string.IsNullOrEmpty(attch.FileName))
                                {
                                    var hlink = new Hyperlink();
                                    // Only the last path segment is shown, so "C:\docs\report.pdf"
                                    // appears as "report.pdf".
                                    hlink.Inlines.Add(System.IO.Path.GetFileName(attch.FileName));
                                    // The site URL and the fixed query parts are the same for
                                    // every link; only the ID parameter changes from one
                                    // attachment to the next.
                                    hlink.NavigateUri = new Uri(_websiteUrl + "/File.ashx" +
                                        "?_SOID=159e7ade-a2fa-4713-8d03-884cc8305108" +
                                        string.Format("&ID={0}", attch.Id) +
                                        "&_ReturnProperty=File" +
                                        "&_controlType=file");
                                    // "_self" opens the file link in the same browser window or
                                    // frame.
                                    hlink.TargetName = "_self";
                                    hlink.FontSize = 12;
                                    
                                    var par = new Paragraph();
                                    par.Inlines.Add(hlink);

                                    AttachmentsRichTextBox.Blocks.Add(par);
                                }

                                string datestring = string.Empty;
                                // The format resource is used when it is not empty; otherwise the
                                // date is formatted with the current UI culture.
                                if (!string.IsNullOrEmpty(Resource.OptionalCommentsAndAttachmentsDateTimeFormat))
                                {
                                    datestring = attch.CreatedDate.ToString(Resource.OptionalCommentsAndAttachmentsDateTimeFormat);
                                }
                                else
                                {
                                    datestring =
                                        attch.CreatedDate.ToString(Thread.CurrentThread.CurrentUICulture);
                                }

                                messageRun = new Run();
                                messageRun.Text = attch.CreatedBy + ", " + datestring;
                                // One brush is shared by every footer run, and each pass sets it
                                // to the same opaque gray (130, 130, 130).
                                brush.Color = Color.FromArgb(255, 130, 130, 130);
                                messageRun.Foreground = brush;
                                messageRun.FontSize = 11;
                                var paragraph = new Paragraph();
                                paragraph.Inlines.Add(messageRun);
                                AttachmentsRichTextBox.Blocks.Add(paragraph);

                                // The empty paragraph adds space between attachments.
                                paragraph = new Paragraph();
                                AttachmentsRichTextBox.Blocks.Add(paragraph);
                            }
                        }
                        else
                        {
                            messageRun = new Run();
                            messageRun.Text = Resource.NoAttachments;
                            messageRun.FontSize = 12;
                            var reqParagraph = new Paragraph();
                            reqParagraph.Inlines.Add(messageRun);
                            AttachmentsRichTextBox.Blocks.Add(reqParagraph);
                        }
                    }

                    // The early returns above happen before IsEnabled is set to false, so they do
                    // not leave the box disabled.
                    AttachmentsRichTextBox.IsEnabled = true;
                }
            }
            finally
            {
                // The finally block also runs on the early returns and releases the local
                // references.
                brush = null;
                messageRun = null;
                attachments = null;
            }
        }
        #endregion

        #region Attachment Private Class

        /// <summary>
        /// A record filled by the parser, holding the fallback values when child elements are
        /// missing.
        /// </summary>
        private class Attachment
        {
            public int Id;
            public string Message;
            public DateTime CreatedDate;
            public string CreatedBy;
            public string FileName;
            public int FileSize;
        }
        #endregion
    }
}
