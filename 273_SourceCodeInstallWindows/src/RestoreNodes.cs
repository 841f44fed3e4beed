using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Windows
{
    public class RestoreNodes
    {
        public Dictionary<string, XmlNode> PreservedNodes
        {
            get { return _preservedNodes; }
            set { _preservedNodes = value; }
        }

        /// <summary>
        /// Static, so every instance and the PreservedNodes property share one dictionary. Setting
        /// the property replaces it for all instances.
        /// </summary>
        public static Dictionary<string, XmlNode> _preservedNodes = new Dictionary<string, XmlNode>();
        public string _nodeKey;
        public XmlNode _nodeValue;

        /// <summary>
        /// This method will add an XmlNode object based on a string key, to a filepath
        /// </summary>
        /// <param name="file"></param>
        /// <param name="node"></param>
        public void Add(string file, XmlNode node)
        {
            _nodeKey = file;
            _nodeValue = node;
            // Throws if this file already has a node, or if file is null.
            _preservedNodes.Add(_nodeKey, _nodeValue);
        }
    }
}
