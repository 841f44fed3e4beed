/*
 * Stateless helpers shared by the designer's framework methods. Error replies are built by
 * BuildErrorFromException and recognized by IsErrorResponse. The XML helpers create each new node
 * in the parent's own document. CreateSmartObjectClient fills in a caller's server reference and
 * opens it.
 */
using System;
using System.Security;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Utils
{
    /// <summary>
    /// The web designer's shared helpers: the XML replies its framework methods return (an error is
    /// &lt;Error&gt;message&lt;/Error&gt;), reading and writing the designer's XML, and the SmartObject connection.
    /// </summary>
    public static class GeneralUtils
    {
        /// <summary>
        /// Also the prefix that IsErrorResponse looks for, so the builder and the check keep to the
        /// same start.
        /// </summary>
        private const string ErrorStart = "<Error>";

        public static string BuildErrorFromException(Exception ex)
        {
            // Only the innermost exception's message is kept, so a wrapper around a database
            // exception reports the database message. A null ex throws NullReferenceException.
            Exception inner = ex;
            while (inner.InnerException != null)
                inner = inner.InnerException;
            // Escape replaces <, >, &, and both quote characters, so a message such as "a < b"
            // still gives well-formed XML.
            return ErrorStart + SecurityElement.Escape(inner.Message) + "</Error>";
        }

        public static bool IsErrorResponse(string response)
        {
            // Leading whitespace is skipped and the comparison is ordinal. So "  <Error>x</Error>"
            // counts as an error, but "<error>" does not, and null is never an error.
            return response != null && response.TrimStart().StartsWith(ErrorStart, StringComparison.Ordinal);
        }

        public static string BuildErrordiv(string message)
        {
            // HtmlEncode keeps the message from being read as markup inside the div.
            return "<div class=\"error\">" + System.Web.HttpUtility.HtmlEncode(message) + "</div>";
        }

        public static string BuildMessage(Exception e)
        {
            return e.Message;
        }

        public static string BuildMessageSOException(SmartObjectException e)
        {
            var message = new StringBuilder();
            // One line is written per broker entry, as ServiceName: Message. With no entries, the
            // exception's own message is used.
            foreach (SmartObjectExceptionData data in e.BrokerData)
            {
                if (message.Length > 0)
                    message.AppendLine();
                message.Append(data.ServiceName).Append(": ").Append(data.Message);
            }
            return message.Length > 0 ? message.ToString() : e.Message;
        }

        /// <summary>
        /// Turns a SmartObject list (&lt;smartobjects&gt;&lt;smartobject&gt;properties...) into the destination
        /// search reply: one Destination a row, of the searched type and label, holding the row's properties.
        /// </summary>
        public static string BuildDestinationXML(string listXml, string type, string label, string searchValue)
        {
            var list = new XmlDocument();
            // Malformed list XML throws XmlException to the caller.
            list.LoadXml(listXml);
            var result = new XmlDocument();
            XmlElement root = result.CreateElement("Destinations");
            root.SetAttribute("searchvalue", searchValue);
            result.AppendChild(root);
            // Rows are the smartobject children of the document element. Each row's inner XML is
            // copied into the new document as text, so its property elements carry over unchanged;
            // a list with no rows gives an empty Destinations element.
            foreach (XmlNode row in list.DocumentElement.SelectNodes("smartobject"))
            {
                XmlElement destination = result.CreateElement("Destination");
                destination.SetAttribute("type", type);
                destination.SetAttribute("label", label);
                destination.InnerXml = row.InnerXml;
                root.AppendChild(destination);
            }
            return result.OuterXml;
        }

        public static XmlElement AppendXmlElement(XmlNode parent, string name, string value)
        {
            // A document as parent creates the element in itself, and any other node uses its
            // owner document. A null value gives an empty element.
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            element.InnerText = value ?? string.Empty;
            parent.AppendChild(element);
            return element;
        }

        public static XmlElement AppendXml(XmlNode parent, string name, string xml)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            // InnerXml parses the text, so xml must be a well-formed fragment or it throws
            // XmlException.
            element.InnerXml = xml ?? string.Empty;
            parent.AppendChild(element);
            return element;
        }

        public static string GetXmlNodeAsString(XmlNode node, string xpath)
        {
            return GetXmlNodeAsString(node, xpath, string.Empty);
        }

        public static string GetXmlNodeAsString(XmlNode node, string xpath, string defaultValue)
        {
            XmlNode found = node.SelectSingleNode(xpath);
            // A missing node gives the default value; a node that exists but is empty gives an
            // empty string.
            return found == null ? defaultValue : found.InnerText;
        }

        public static bool GetXmlNodeAsBoolean(XmlNode node, string xpath, bool defaultValue)
        {
            bool value;
            // A missing node passes null, which fails to parse, so the default is returned.
            // TryParse also accepts True or FALSE with surrounding whitespace.
            return bool.TryParse(GetXmlNodeAsString(node, xpath, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Opens a SmartObject connection to the host server the connection string names.
        /// </summary>
        public static void CreateSmartObjectClient(ref SmartObjectClientServer server, string connectionString)
        {
            // An existing server object is reused, and a new connection is created on it every
            // time.
            if (server == null)
                server = new SmartObjectClientServer();
            server.CreateConnection();
            server.Connection.Open(connectionString);
        }
    }
}
