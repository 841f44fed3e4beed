/*
 * Holds a display name and a description, and reads and writes them as a display element with
 * displayname and description children. On read, displayname is expected first and description is
 * optional.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class Display : ContainerXmlTextSerializable
    {
        private string _description = string.Empty;
        private string _displayName = string.Empty;

        public Display(string displayName, string description)
        {
            DisplayName = displayName;
            Description = description;
        }

        /// <summary>
        /// Description keeps its empty-string default.
        /// </summary>
        public Display(string displayName)
        {
            DisplayName = displayName;
        }

        public Display()
        {
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("display"))
            {
                // MoveToContent after the start tag skips whitespace, so the empty-element test
                // applies to the first child, which ReadStartElement then requires to be
                // displayname.
                reader.ReadStartElement("display");
                reader.MoveToContent();
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("displayname");
                    DisplayName = reader.ReadContentAsString();
                    reader.ReadEndElement();
                }
                else
                {
                    // An empty displayname element is skipped, leaving DisplayName unchanged.
                    reader.Skip();
                }

                // A missing description is allowed; Description then keeps its previous value.
                if (reader.IsStartElement("description"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("description");
                        Description = reader.ReadContentAsString();
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Both children are always written, in the order ReadXml expects.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("display");

            writer.WriteStartElement("displayname");
            writer.WriteValue(DisplayName);
            writer.WriteEndElement();

            writer.WriteStartElement("description");
            writer.WriteValue(Description);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
