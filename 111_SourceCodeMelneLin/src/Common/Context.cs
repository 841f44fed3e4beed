using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A ribbon context as a provider describes it in XML: its tabs, their groups and the groups' buttons.
    /// </summary>
    [XmlRoot("Ribbon", Namespace = Context.XmlNamespace)]
    public class Context
    {
        public const string XmlNamespace = "ComponentFactory.Krypton.Ribbon";

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Tab")]
        public List<ContextTab> Tabs { get; set; } = new List<ContextTab>();

        /// <summary>
        /// Every button of every group of every tab, in document order.
        /// </summary>
        public IEnumerable<GroupButton> GroupButtons
        {
            get
            {
                foreach (ContextTab tab in Tabs)
                    foreach (ContextGroup group in tab.Groups)
                        foreach (GroupButton button in group.Buttons)
                            yield return button;
            }
        }

        public static Context Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (Context)new XmlSerializer(typeof(Context)).Deserialize(reader);
        }
    }
}
