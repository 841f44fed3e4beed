/*
 * Renders a message page from an XML document passed in the MESSAGE request field. Page_Load reads
 * the field from the query string and then the form, registers the shared style and script bundles
 * plus message.js, and URL-decodes the value before ExtractMessage parses it. ExtractMessage fills
 * the heading and body elements and the page title from the children of the message element.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.XPath;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// The purpose of this page is to redirect the user to a different page depending on the Message file for the specified proces.
    /// </summary>
    public partial class Message : SourceCode.Forms.AppFramework.BasePage
    {
        /// <summary>
        /// Page Load
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Set incoming parameters
            this.setRequestVariables(this.Request.QueryString);
            // The form is read after the query string, so a form value for MESSAGE wins.
            this.setRequestVariables(this.Request.Form);

            RegisterCssBundle(this, "~/Bundles/Css/core");
            MasterPages.MasterPagesGeneric.EnsureClientResources(this, this.Style);

            // The legacy script bundle is registered only when legacy browser support is switched
            // on.
            if (!AppFramework.BundlingUtility.LegacyBrowserSupport)
            {
                RegisterJSBundle(Page, "Common");
            }
            else
            {
                RegisterJSBundle(Page, "CommonLegacy");
            }


            this.RegisterJavaScript("Script/message.js");


            // With no message, the page renders with an empty heading and body.
            if (!string.IsNullOrEmpty(message))
            {
                this.ExtractMessage(HttpUtility.UrlDecode(message));

            }
        }

        /// <summary>
        /// This function takes a list of values and converts them into Private class variables for use later in the page.
        /// </summary>
        /// <param name="Collection">List of Parameters</param>
        private void setRequestVariables(NameValueCollection Collection)
        {
            foreach (string key in Collection)
            {
                // Keys match regardless of case, so "message" and "Message" both set the field.
                string upperKey = key.ToUpperInvariant();

                switch (upperKey)
                {
                    case "MESSAGE":
                        this.message = Collection[key];
                        break;

                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The message variable sent to the message.aspx page.
        /// </summary>
        private string message = string.Empty;

        /// <summary>
        /// This function takes a xml message file, and renders it to the screen.  It is used when displaying the values for messages.
        /// </summary>
        /// <param name="messageXml">The xml message</param>
        public void ExtractMessage(string messageXml)
        {
            TextReader xmlTextReader = new StringReader(messageXml);
            // Parsing happens before the try block, so malformed XML throws out of this method
            // instead of being logged; only root elements named message are visited.
            XPathNodeIterator nodeIte = XmlHelper.CreateXPathDocument(xmlTextReader).CreateNavigator().Select("message");
            string messageBody = string.Empty;
            string messageHeader = string.Empty;
            string titleText = string.Empty;

            try
            {
                while (nodeIte.MoveNext())
                {
                    if (nodeIte.Current.MoveToChild("body", string.Empty))
                    {
                        // The body is HTML-encoded before line breaks become <br/> tags, so the
                        // tags survive while markup in the text shows literally; "a\r\nb" becomes
                        // "a<br/><br/>b" because \n and \r are each replaced.
                        StringBuilder sb = new StringBuilder(HttpUtility.HtmlEncode(getMessageProperties(nodeIte.Current)));
                        sb.Replace("\n", "<br/>");
                        sb.Replace("\r", "<br/>");
                        this.MessageBody.InnerHtml = sb.ToString();
                        // Moving back to the message element lets the next MoveToChild search its
                        // children again.
                        nodeIte.Current.MoveToParent();
                    }

                    if (nodeIte.Current.MoveToChild("heading", string.Empty))
                    {
                        messageHeader = getMessageProperties(nodeIte.Current);
                        this.MessageHeading.InnerHtml = HttpUtility.HtmlEncode(messageHeader);
                        nodeIte.Current.MoveToParent();
                    }

                    if (nodeIte.Current.MoveToChild("title", string.Empty))
                    {
                        titleText = getMessageProperties(nodeIte.Current);
                        nodeIte.Current.MoveToParent();
                    }
                    // The page title falls back to the heading when the message has no title or an
                    // empty one.
                    this.Page.Header.Title = !string.IsNullOrEmpty(titleText) ? titleText : messageHeader;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Form, ex.Message, SourceCode.Forms.Utilities.LogType.Error);
            }
            finally
            {
                nodeIte = null;
                xmlTextReader.Dispose();
                xmlTextReader = null;
            }
        }

        /// <summary>
        /// Pulls data from the xml file.
        /// </summary>
        /// <param name="currentProperty">The current xml element.</param>
        /// <returns>A string value of the contents of the xml element, or else null.</returns>
        private string getMessageProperties(XPathNavigator currentProperty)
        {
            string message = null;

            // An element with no child nodes, such as an empty <body/>, yields null; otherwise its
            // typed value is returned as text.
            if (currentProperty.HasChildren)
            {
                message = currentProperty.TypedValue.ToString();
            }

            return message;
        }
    }
}
