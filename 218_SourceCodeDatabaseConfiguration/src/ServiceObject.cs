/*
 * Holds a read-only record of a service object: the guid of its service instance, its XML
 * definition, system name, version and active flag, set once through the constructor and exposed
 * only through getters.
 */
#region Using Directives
using System;
using System.Xml;
#endregion

namespace SourceCode.Database.Configuration
{
    #region ServiceObject
    // a representation of a ServiceInstance Object
    public class ServiceObject
    {
        /// <summary>
        /// Values kept by the parameterless constructor: inactive, empty strings and a new empty
        /// XmlDocument.
        /// </summary>
        private bool _active = false;
        private string _serviceInstanceGuid = string.Empty;
        private XmlDocument _serviceObjectXML = new XmlDocument();
        private string _systemName = string.Empty;
        private string _version = string.Empty;

        public ServiceObject() { }
        public ServiceObject(string serviceInstanceGuid, XmlDocument serviceObjectXML, string systemName, string version, bool active)
        {
            _serviceInstanceGuid = serviceInstanceGuid;
            // Keeps the caller's XmlDocument reference, so edits made through serviceObjectXML
            // change that same document.
            _serviceObjectXML = serviceObjectXML;
            _systemName = systemName;
            _version = version;
            _active = active;
        }

        public string serviceInstanceGuid { get { return _serviceInstanceGuid; } }
        public XmlDocument serviceObjectXML { get { return _serviceObjectXML; } }
        public string systemName { get { return _systemName; } }
        public string version { get { return _version; } }
        public bool active { get { return _active; } }
    }
    #endregion ServiceObject
}
