/*
 * Holds a display name and a description. ReadXml fills them from a "display" element in which
 * displayname comes first and description is optional.
 */
namespace SourceCode.SmartObjects.Runtime
{
    public class Display : ContainerXmlTextSerializable
    {
        private string _displayName = string.Empty;
        private string _description = string.Empty;

        public Display() { }

        public string DisplayName 
        { 
            get { return this._displayName; } 
            set { this._displayName = value; } 
        }

        public string Description 
        { 
            get { return this._description; } 
            set { this._description = value; } 
        }

        /// <summary>
        /// Read the Display Xml.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            // When the reader is not on a display element, nothing is read and the reader does not
            // move.
            if (reader.IsStartElement("display"))
            {
                reader.ReadStartElement("display");
                // MoveToContent passes over whitespace and comments, so IsEmptyElement below tests
                // the displayname element itself.
                reader.MoveToContent();
                // A self-closing displayname is skipped and DisplayName keeps its previous value.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("displayname");
                    this.DisplayName = reader.ReadContentAsString();
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
                // Description is optional; when it is absent, Description keeps its previous
                // value.
                if (reader.IsStartElement("description"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("description");
                        this.Description = reader.ReadContentAsString();
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                // Consumes the display end tag.
                reader.ReadEndElement();
            }
        }
    }
}
