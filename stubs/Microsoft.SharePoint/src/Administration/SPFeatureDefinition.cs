// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Globalization;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A feature's definition: its id, name and scope.
    /// </summary>
    public class SPFeatureDefinition
    {
        static readonly System.Collections.Generic.List<SPFeatureDefinition> _installed = new System.Collections.Generic.List<SPFeatureDefinition>();

        readonly string _featureXml;

        /// <param name="featureXml">The feature's Feature.xml, if any.</param>
        public SPFeatureDefinition(Guid id, string displayName, SPFeatureScope scope, string featureXml = null)
        {
            _featureXml = featureXml;
            lock (_installed)
            {
                _installed.RemoveAll(d => d.Id == id);
                _installed.Add(this);
            }
            Id = id;
            DisplayName = displayName;
            Scope = scope;
        }

        public Guid Id { get; private set; }

        public string DisplayName { get; private set; }

        public SPFeatureScope Scope { get; private set; }

        /// <summary>
        /// The installed definition with the id, or null.
        /// </summary>
        internal static SPFeatureDefinition Find(Guid id)
        {
            lock (_installed) return _installed.Find(d => d.Id == id);
        }

        /// <summary>
        /// The feature's receiver, which its Feature.xml names by ReceiverClass and
        /// ReceiverAssembly, or null.
        /// </summary>
        internal SPFeatureReceiver CreateReceiver()
        {
            if (_featureXml == null)
                return null;
            XmlElement feature = (XmlElement)GetXmlDefinition(CultureInfo.InvariantCulture);
            string receiverClass = feature.GetAttribute("ReceiverClass");
            if (receiverClass.Length == 0)
                return null;
            Type type = Type.GetType(receiverClass + ", " + feature.GetAttribute("ReceiverAssembly"), true);
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }

        public XmlNode GetXmlDefinition(CultureInfo culture)
        {
            if (_featureXml == null)
                throw new SPException("The feature " + DisplayName + " has no definition file.");
            XmlDocument document = new XmlDocument();
            document.LoadXml(_featureXml);
            return document.DocumentElement;
        }
    }
}
