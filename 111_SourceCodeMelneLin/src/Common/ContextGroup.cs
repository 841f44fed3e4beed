using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A group of buttons on a ribbon context's tab.
    /// </summary>
    public class ContextGroup
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlElement("Button")]
        public List<GroupButton> Buttons { get; set; } = new List<GroupButton>();
    }
}
