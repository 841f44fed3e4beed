/*
 * Shows a process instance's workflow comments in a rich text box. The constructor reads the
 * server, instance ID and service URLs from hidden elements on the host HTML page, builds a SOAP
 * client whose security mode follows the URL scheme, and immediately requests the comments; Update
 * asks for them again. The reply handler skips redrawing when the payload's CRC32 matches the last
 * one drawn. Otherwise it parses the XML and writes the comments oldest first, each as a message
 * paragraph, an author-and-date paragraph and a blank spacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Xml.Linq;
using System.ServiceModel;
using System.Globalization;
using System.Threading;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class WorkflowComments : UserControl
    {
        private string _server;
        private int _procInstID;
        private string _websiteUrl;
        private string _webservice;
        private VFService.WSViewFlowSoapClient _webServiceSoapClient;
        /// <summary>
        /// Guards the checksum and the rebuild of the text box inside the reply handler.
        /// </summary>
        private object _updateLock;
        /// <summary>
        /// CRC32 of the last reply drawn; starting at -1 means the first reply is drawn unless its
        /// checksum is itself -1.
        /// </summary>
        private int _oldDataCrc32 = -1;

        public WorkflowComments()
        {
            InitializeComponent();

            // Each of these ids must exist in the host page; the instance ID must be numeric or
            // Convert.ToInt32 throws.
            _server = HtmlPage.Document.GetElementById("K2Server").GetAttribute("value");
            _procInstID = Convert.ToInt32(HtmlPage.Document.GetElementById("InstanceID").GetAttribute("value"));
            _websiteUrl = HtmlPage.Document.GetElementById("WebSiteUrl").GetAttribute("value");
            _webservice = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");

            _webservice = Helpers.FormatUrl(_webservice);

            EndpointAddress endpointAddress = new EndpointAddress(_webservice);
            // A scheme of "https", in any case since it is lowered, selects Transport security;
            // any other scheme selects None.
            System.ServiceModel.Channels.Binding binding = GetWebServiceBinding(endpointAddress.Uri.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            _webServiceSoapClient = new SourceCode.Viewflow.Controls.VFService.WSViewFlowSoapClient(binding, endpointAddress);
            _webServiceSoapClient.GetWorkflowCommentsCompleted += new System.EventHandler<SourceCode.Viewflow.Controls.VFService.GetWorkflowCommentsCompletedEventArgs>(_webServiceSoapClient_GetWorkflowCommentsCompleted);

            _updateLock = new object();

            // The first request goes out during construction; its reply arrives later in the
            // completed handler.
            Update();
        }

        //Retreive comments based on Instance Id
        public void Update()
        {
            _webServiceSoapClient.GetWorkflowCommentsAsync(_procInstID, _server);
        }

        private void _webServiceSoapClient_GetWorkflowCommentsCompleted(object sender, SourceCode.Viewflow.Controls.VFService.GetWorkflowCommentsCompletedEventArgs e)
        {
            List<Comment> comments = null;
            Comment comment = null;
            Run r = null;
            SolidColorBrush brush = null;
            Paragraph p = null;
            string createdDate = null;
            int crc32 = 0;

            try
            {
                lock (_updateLock)
                {
                    // A failed call leaves the current text and checksum as they are.
                    if (e.Error != null)
                    {
                        return;
                    }

                    // An equal checksum means the content matches the last draw, so the box is not
                    // rebuilt.
                    crc32 = Crc32.GetCrc32(e.Result);

                    if (crc32 == _oldDataCrc32)
                    {
                        return;
                    }
                    else
                    {
                        _oldDataCrc32 = crc32;
                    }

                    // The box is disabled while it is rebuilt; an empty result leaves it cleared
                    // with no message.
                    CommentsRichTextBox.IsEnabled = false;
                    CommentsRichTextBox.Blocks.Clear();

                    if (!String.IsNullOrEmpty(e.Result))
                    {
                        XDocument doc = XDocument.Parse(e.Result);
                        comments = new List<Comment>();
                        brush = new SolidColorBrush();

                        // Matches "Comment" elements at any depth, ignoring case and namespace;
                        // their children are looked up by exact unqualified name.
                        foreach (XElement element in doc.Descendants())
                        {
                            if (element.Name.LocalName.Equals("Comment", StringComparison.OrdinalIgnoreCase))
                            {
                                comment = new Comment();
                                // Missing children fall back to Id -1, empty text and
                                // DateTime.MinValue; CreatedDate must match "yyyy-MM-dd HH:mm:ss"
                                // or ParseExact throws.
                                comment.Id = element.Element("Id") != null ? Convert.ToInt32(element.Element("Id").Value) : -1;
                                comment.Message = element.Element("Message") != null ? element.Element("Message").Value : String.Empty;
                                comment.CreatedDate = element.Element("CreatedDate") != null ? DateTime.ParseExact(element.Element("CreatedDate").Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None) : DateTime.MinValue;
                                comment.CreatedBy = element.Element("CreatedBy") != null ? element.Element("CreatedBy").Value : String.Empty;
                                comments.Add(comment);
                            }
                        }

                        if (comments.Count > 0)
                        {
                            // OrderBy is stable, so comments with equal timestamps keep their
                            // order in the document.
                            foreach (Comment c in comments.OrderBy<Comment, System.DateTime>((c) => { return c.CreatedDate; }))
                            {
                                //Adding Comment
                                if (!String.IsNullOrEmpty(c.Message))
                                {
                                    // A comment with an empty message gets no message paragraph
                                    // but still gets its author line.
                                    r = new Run();
                                    r.Text = c.Message;
                                    r.FontSize = 12;

                                    p = new Paragraph();
                                    p.Inlines.Add(r);
                                    CommentsRichTextBox.Blocks.Add(p);
                                }

                                //Added by and added date
                                if (!String.IsNullOrEmpty(Resource.OptionalCommentsAndAttachmentsDateTimeFormat))
                                {
                                    // A non-empty resource format overrides the current UI
                                    // culture's formatting.
                                    createdDate = c.CreatedDate.ToString(Resource.OptionalCommentsAndAttachmentsDateTimeFormat);
                                }
                                else
                                {
                                    createdDate = c.CreatedDate.ToString(Thread.CurrentThread.CurrentUICulture);
                                }

                                r = new Run();
                                r.Text = c.CreatedBy + ", " + createdDate;
                                // One brush is shared by every author run, so all of them share
                                // this grey.
                                brush.Color = Color.FromArgb(255, 130, 130, 130);
                                r.Foreground = brush;
                                r.FontSize = 11;

                                p = new Paragraph();
                                p.Inlines.Add(r);
                                CommentsRichTextBox.Blocks.Add(p);

                                
                                // An empty paragraph separates one comment from the next.
                                p = new Paragraph();                                
                                CommentsRichTextBox.Blocks.Add(p);
                            }
                        }
                        else
                        {
                            // Reached when the XML parsed but held no Comment elements.
                            r = new Run();
                            r.Text = Resource.NoComments;
                            r.FontSize = 12;

                            p = new Paragraph();
                            p.Inlines.Add(r);
                            CommentsRichTextBox.Blocks.Add(p);
                        }
                    }

                    CommentsRichTextBox.IsEnabled = true;
                }
            }
            finally
            {
                brush = null;
                r = null;
                p = null;
                comments = null;
            }
        }

        /// <summary>
        /// The security mode is passed to the constructor and set again on Security.Mode. Message
        /// and buffer limits are raised to Int32.MaxValue; the timeouts are close 59, open 53,
        /// receive 30 and send 21 minutes.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding binding = null;
         
            try
            {
                binding = new System.ServiceModel.BasicHttpBinding(securityMode);

                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue; //2147483647L
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                binding.Security.Mode = securityMode;

                return binding;
            }
            finally
            {
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        /// <summary>
        /// Holds one parsed comment until it is sorted and written.
        /// </summary>
        private class Comment
        {
            public int Id;
            public string Message;
            public DateTime CreatedDate;
            public string CreatedBy;
        }
    }
}
