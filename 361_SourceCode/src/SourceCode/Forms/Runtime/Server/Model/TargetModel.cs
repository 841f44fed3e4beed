using System;
using System.Linq;
using SourceCode.Forms.Client.Eventing;

namespace SourceCode.Forms.Runtime.Server.Model
{
    /// <summary>
    /// The destination of a mapping, read from attributes that sit on the same node as the mapping
    /// itself.
    /// </summary>
    internal class TargetModel
    {
        private Guid _targetInstanceGuid;
        private string _targetID;
        private MappingTargetType _targetType;
        private string _targetPath;

        /// <summary>
        /// Gets the Instance ID of the controller object on the server
        /// </summary>
        public Guid TargetInstanceGuid
        {
            get
            {
                return _targetInstanceGuid;
            }
            set
            {
                _targetInstanceGuid = value;
            }
        }

        /// <summary>
        /// Gets the ID of the object required e.g. Property name or the form object
        /// </summary>
        public string TargetID
        {
            get
            {
                return _targetID;
            }
            set
            {
                _targetID = value;
            }
        }

        /// <summary>
        /// Gets the path within the value required e.g. Ref:&lt;PropertyName&gt;
        /// </summary>
        public string TargetPath
        {
            get
            {
                return _targetPath;
            }
            set
            {
                _targetPath = value;
            }
        }


        /// <summary>
        /// Gets the source of the mapping
        /// </summary>
        public MappingTargetType TargetType
        {
            get
            {
                return _targetType;
            }
            set
            {
                _targetType = value;
            }
        }

        /// <summary>
        /// Loads the mapping target from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        /// <exception cref="ArgumentNullException">'currentNode' is a null reference</exception>
        internal void FromXml(System.Xml.XPath.XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }
            // Any missing attribute leaves that member empty: Guid.Empty, "", or the enum's
            // default for TargetType.
            Guid.TryParse(currentNode.GetAttribute("TargetInstanceID", string.Empty), out _targetInstanceGuid);
            _targetID = currentNode.GetAttribute("TargetID", string.Empty);
            _targetPath = currentNode.GetAttribute("TargetPath", string.Empty);
            // Parsing is case-sensitive, and an unknown name leaves TargetType at its default
            // value of 0.
            Enum.TryParse<MappingTargetType>(currentNode.GetAttribute("TargetType", string.Empty), out _targetType);
        }
    }
}
