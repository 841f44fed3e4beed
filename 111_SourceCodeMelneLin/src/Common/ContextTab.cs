using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A tab of a ribbon context.
    /// </summary>
    public class ContextTab
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlElement("Group")]
        public List<ContextGroup> Groups { get; set; } = new List<ContextGroup>();
    }
}
