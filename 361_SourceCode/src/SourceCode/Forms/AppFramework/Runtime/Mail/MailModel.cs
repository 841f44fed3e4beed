namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml.XPath;
    using SourceCode.Forms.Utilities;

    /// <summary>
    /// The mail model.
    /// </summary>
    internal class MailModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the to.
        /// </summary>
        internal List<string> To { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the cc.
        /// </summary>
        internal List<string> CC { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the bcc.
        /// </summary>
        internal List<string> BCC { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        internal List<string> Attachments { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the from.
        /// </summary>
        internal string From { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        internal string Subject { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        internal string Body { get; set; }

        #endregion Properties

        /// <summary>
        /// Parse xml message
        /// </summary>
        /// <param name="messageXml">
        /// </param>
        internal void FromXml(string messageXml)
        {
            // Each top-level mailmessage element is visited. Recipients and attachments are
            // selected from the document root, so with several mailmessage elements they are added
            // once per element.
            var docNavigator = XmlHelper.CreateXPathDocument(messageXml).CreateNavigator();

            XPathNodeIterator messageMailNode = docNavigator.Select("mailmessage");
            while (messageMailNode.MoveNext())
            {
                // Subject and body are read as the first child's value. The navigator is moved
                // back afterwards so the next MoveToChild starts from mailmessage again.
                if (messageMailNode.Current.MoveToChild("subject", string.Empty))
                {
                    this.Subject = this.GetMessageProperties(messageMailNode.Current);
                    messageMailNode.Current.MoveToParent();
                }

                if (messageMailNode.Current.MoveToChild("body", string.Empty))
                {
                    this.Body = this.GetMailBody(messageMailNode.Current);
                    messageMailNode.Current.MoveToParent();
                }
                else
                {
                    // A missing body element gives an empty body rather than null, so later HTML
                    // formatting and MailMessage construction do not see null.
                    this.Body = string.Empty;
                }

                XPathNodeIterator mailFromNode = docNavigator.Select("mailmessage/from");
                if (mailFromNode.MoveNext())
                {
                    this.From = this.GetMessageProperties(mailFromNode.Current);
                }

                XPathNodeIterator mailToNodeIterator = docNavigator.Select("mailmessage/to");
                while (mailToNodeIterator.MoveNext())
                {
                    // Only the first child node's value is taken for each entry. An empty element
                    // adds null to the list.
                    this.To.Add(this.GetMessageProperties(mailToNodeIterator.Current));
                    mailToNodeIterator.Current.MoveToParent();
                }

                XPathNodeIterator mailCCNodeIterator = docNavigator.Select("mailmessage/cc");
                while (mailCCNodeIterator.MoveNext())
                {
                    this.CC.Add(this.GetMessageProperties(mailCCNodeIterator.Current));
                    mailCCNodeIterator.Current.MoveToParent();
                }

                XPathNodeIterator mailBCCNodeIterator = docNavigator.Select("mailmessage/bcc");
                while (mailBCCNodeIterator.MoveNext())
                {
                    this.BCC.Add(this.GetMessageProperties(mailBCCNodeIterator.Current));
                    mailBCCNodeIterator.Current.MoveToParent();
                }

                XPathNodeIterator mailAttachmentNodeIterator = docNavigator.Select("mailmessage/attachment");
                while (mailAttachmentNodeIterator.MoveNext())
                {
                    this.Attachments.Add(this.GetMessageProperties(mailAttachmentNodeIterator.Current));
                    mailAttachmentNodeIterator.Current.MoveToParent();
                }
            }
        }
        /// <summary>
        /// Check if the value of the email body is HTML encoded.
        /// </summary>
        /// <param name="value">
        /// </param>
        /// <returns>
        /// The boolean encoded
        /// </returns>
        internal bool IsHtmlEncoded(string value)
        {
            // The value counts as encoded whenever HTML-decoding changes it. For example,
            // "&lt;p&gt;" is encoded, while "<p>" and plain text are not.
            bool encoded = value != HttpUtility.HtmlDecode(value);

            return encoded;
        }

        internal bool IsEmptyInnerText(string source)
        {
            // Tags are removed with a non-greedy pattern, so "<span> </span>" leaves only
            // whitespace and counts as empty.
            return (string.IsNullOrWhiteSpace(Regex.Replace(source, "<.*?>", string.Empty)));
        }

        /// <summary>
        /// Checks if it is an empty span.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The boolean result
        /// </returns>
        internal bool IsEmptySpan(string value)
        {
            bool isEmptySpan = false;

            // Returns true as soon as any span in the line has no visible text. Lines with no
            // closing span are never treated as empty.
            if (value.Contains("</span>"))
            {
                value = HttpUtility.HtmlDecode(value);
                Regex spanRegex = new Regex("<span[^>].*?>([^<]*)<\\/span>|<span>([^<]*)<\\/span>", RegexOptions.IgnoreCase);
                foreach (Match match in spanRegex.Matches(value))
                {
                    if (match.Groups[0] != null
                        && !string.IsNullOrWhiteSpace(match.Groups[0].Value)
                    )
                    {
                        isEmptySpan = this.IsEmptyInnerText(match.Groups[0].Value);
                        if (isEmptySpan)
                        {
                            break;
                        }
                    }
                }
            }

            return isEmptySpan;
        }

        /// <summary>
        /// Format a string with html style line breaks
        /// </summary>
        /// <param name="value">
        /// </param>
        /// <returns>
        /// result string
        /// </returns>
        internal string FormatHTMLNewLines(string value)
        {
            string result = string.Empty;
            using (StringReader sr = new StringReader(value))
            {
                string recordEntry = string.Empty;
                // Each line becomes a chunk of HTML. A line gets an added br tag unless it ends
                // with ">" and contains no empty span. For example, "text" becomes "text<br/>",
                // "<p>a</p>" stays as it is, and "<p><span></span></p>" gains a br tag.
                while ((recordEntry = sr.ReadLine()) != null)
                {
                    bool emptySpan = false;

                    // Check html in editor to see if each <P> tag has an empty span in it.
                    // DocumentFormat.OpenXML.Wordprocessing always has a span tag for <p> tags.
                    // For ex: <p><span></span></p><p><span></span></p> would be rendered by browser as two new lines.
                    // For this case we do not need to check for <br>.
                    // But for <P>we must check for <br>.. browser would render as one blank line.
                    bool hasEndTag = recordEntry.EndsWith(">");
                    if (hasEndTag)
                    {
                        emptySpan = this.IsEmptySpan(recordEntry);
                    }

                    if (!(hasEndTag && !emptySpan))
                    {
                        recordEntry = recordEntry + "<br/>";
                    }

                    result += recordEntry;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the mail body.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <returns>
        /// The mail body.
        /// </returns>
        internal string GetMailBody(XPathNavigator message)
        {
            // The encoding check runs on the raw inner XML before the value is extracted, because
            // the extracted value has already had its entities resolved.
            bool encoded = this.IsHtmlEncoded(message.InnerXml);
            string bodyValue = this.GetMessageProperties(message) ?? string.Empty;

            if (encoded)
            {
                bodyValue = this.FormatHTMLNewLines(bodyValue);
            }
            else
            {
                // Plain-text bodies keep their line breaks only as br tags, because the message is
                // always sent as HTML.
                bodyValue = bodyValue.Replace("\n", "<br/>");
            }

            return bodyValue;
        }

        /// <summary>
        /// Gets the current property.
        /// </summary>
        /// <param name="currentProperty">
        /// The current property.
        /// </param>
        /// <returns>
        /// The message properties.
        /// </returns>
        internal string GetMessageProperties(XPathNavigator currentProperty)
        {
            // Returns null when the element has no children, and otherwise the value of its first
            // child only.
            string propertyValue = null;

            if (currentProperty.HasChildren && currentProperty.MoveToFirstChild())
            {
                propertyValue = currentProperty.Value;
                currentProperty.MoveToParent();
            }

            return propertyValue;
        }
    }
}
