using System.Collections;
using System.Xml;
using System.Xml.XPath;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A method of a SmartObject as the management server lists it. ToXml writes the element that
    /// GetMethod reads back.
    /// </summary>
    public class SmartMethodInfo : BaseContainer
    {
        public string Name { get; internal set; }

        public string Type { get; internal set; }

        public SmartObjectInfo SmartObjectInfo { get { return Container as SmartObjectInfo; } }

        private MetaDataInfo _metadata;

        public MetaDataInfo Metadata
        {
            get
            {
                if (_metadata == null)
                    _metadata = new MetaDataInfo();
                return _metadata;
            }
        }

        protected internal override IEnumerable ContainedList
        {
            get
            {
                SmartObjectInfo smartObject = Container as SmartObjectInfo;
                return smartObject == null ? null : smartObject.Methods;
            }
        }

        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("method");
            element.SetAttribute("name", Name);
            return element.OuterXml;
        }

        /// <summary>
        /// Reads the method from its element; a missing name or type attribute reads as empty.
        /// </summary>
        public void GetMethod(XPathNavigator method)
        {
            Name = method.GetAttribute("name", string.Empty);
            Type = method.GetAttribute("type", string.Empty);
        }
    }
}
