/*
 * Parses a SmartObject definition from its XML (name, guid, version, default list method,
 * properties and list methods) and keeps the raw XML for two later transformations. GetMethodXml
 * trims that XML to one method. GetClientXml asks the Store for each referenced service instance
 * and service object, builds an ExecuteServiceObject for it, and merges that object's method and
 * property metadata into a copy of the SmartObject XML. MethodToExecute selects the list method
 * used by ExecuteMethod and ExecuteMethodInputProperties, so it must be set before those are read.
 * Unload drops the raw XML, after which both XML methods return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class DirectSmartObject : ICloneable
    {
        private string _defaultListMethod;
        private Guid _guid;
        /// <summary>
        /// True when the object is built from XML alone, false when an explicit version is passed
        /// to the constructor.
        /// </summary>
        private bool _latestVersion;
        private DirectListMethodCollection _listMethods;
        private string _name;
        private DirectSmartPropertyCollection _properties;
        private long _version;
        /// <summary>
        /// Raw definition XML. GetMethodXml and GetClientXml parse it afresh on each call and never
        /// change it; only Unload clears it.
        /// </summary>
        private string _xml;

        /// <summary>
        /// The single-argument constructor runs first: it parses the XML and sets _version from the
        /// version attribute. The given version then overrides that value and the object is marked
        /// as not the latest. For example, XML with version 3 and an argument of 2 gives Version 2
        /// and LatestVersion false.
        /// </summary>
        public DirectSmartObject(string smartObjectXml, long version)
            : this(smartObjectXml)
        {
            _version = version;
            _latestVersion = false;
        }

        public DirectSmartObject(string smartObjectXml)
        {
            _latestVersion = true;
            _xml = smartObjectXml;

            // Null or empty XML leaves every parsed member at its default, so Name, Guid,
            // Properties and ListMethods stay null or empty.
            if (string.IsNullOrEmpty(_xml))
                return;

            using (var xmlReader = new StringReader(_xml))
            {
                var navigator = new XPathDocument(xmlReader).CreateNavigator();
                ReadXml(navigator);
            }
        }

        public string DefaultListMethod => _defaultListMethod;

        /// <summary>
        /// Looks up ListMethods by MethodToExecute, so MethodToExecute must be set before this is
        /// read.
        /// </summary>
        public DirectListMethod ExecuteMethod => ListMethods[MethodToExecute];

        public DirectSmartPropertyCollection ExecuteMethodInputProperties
        {
            get
            {
                // Builds a new collection on every read: the object's properties first, then the
                // parameters of the method being executed.
                var inputProperties = new DirectSmartPropertyCollection();
                inputProperties.AddRange(Properties.ToArray());
                inputProperties.AddRange(ExecuteMethod.Parameters.ToArray());
                return inputProperties;
            }
        }

        public Guid Guid => _guid;

        public bool LatestVersion => _latestVersion;

        public DirectListMethodCollection ListMethods => _listMethods;

        public string MethodToExecute { get; set; }

        public string Name => _name;

        public DirectSmartPropertyCollection Properties => _properties;

        public string ResultName { get; set; }

        public long Version => _version;

        public string Xml => _xml;

        public object Clone()
        {
            // MemberwiseClone copies every field, including MethodToExecute, ResultName and the
            // XML string. Each collection is then replaced by the result of its own Clone, so the
            // copy does not share those collection objects with the original.
            var cloned = (DirectSmartObject)MemberwiseClone();
            if (_properties != null)
                cloned._properties= (DirectSmartPropertyCollection)Properties.Clone();
            if (_listMethods != null)
                cloned._listMethods = (DirectListMethodCollection)ListMethods.Clone();
            return cloned;
        }

        public string GetMethodXml(string methodName)
        {
            // Null and empty names both throw, while a missing XML returns null instead.
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentNullException("methodName");

            if (string.IsNullOrEmpty(_xml))
                return null;

            var outputXmlDocument = new XmlDocument();
            try
            {
                outputXmlDocument.LoadXml(_xml);

                var methodsNode = outputXmlDocument.SelectSingleNode(@"smartobjectroot/methods");
                var results = false;

                // The children are copied into a list first, because removing nodes from the live
                // ChildNodes list while looping over it would skip entries.
                var methodNode = new List<XmlNode>();
                methodNode.AddRange(methodsNode.ChildNodes.Cast<XmlNode>());
                foreach (var node in methodNode)
                {
                    // The comparison is case-sensitive and uses the current culture, and every
                    // method with a different name is removed. The methods element must exist, and
                    // each child must carry a name attribute. Example: with methods List, Load and
                    // Save and methodName Load, only Load is left; with methodName load nothing
                    // matches and null is returned.
                    if (string.Compare(node.Attributes["name"].Value, methodName, false, CultureInfo.CurrentCulture) != 0)
                    {
                        methodsNode.RemoveChild(node);
                    }
                    else
                    {
                        results = true;
                    }
                }

                
                // Returns the whole document with only the matching method or methods, so the root
                // and all other sections are kept.
                if (results)
                {
                    return outputXmlDocument.OuterXml;
                }
                return null;
            }
            finally
            {
                outputXmlDocument = null;
            }
        }

        /// <summary>
        /// Works on a fresh XDocument built from _xml and returns it changed. A SmartObject method
        /// may list several service instances, and each one is merged in turn.
        /// </summary>
        private XDocument GetClientXml(Store store)
        {
            var xdoc = XmlHelper.CreateXDocument(_xml);

            var serviceInstanceElements = xdoc.XPathSelectElements("smartobjectroot/methods/method/serviceinstances/serviceinstance");
            foreach (var siElem in serviceInstanceElements)
            {
                //All the stuff we need to fetch the right SvO XML
                var ServiceInstanceGuid = new Guid(siElem.GetAttribute("guid").Value);
                // Only the first object under the service instance, and the first method under
                // that object, are read. They supply the name, version and method used to fetch
                // the service object.
                var soElem = siElem.XPathSelectElement("objects/object");
                var ServiceObjectName = soElem.GetAttribute("name").Value;
                var ServiceObjectVersion = soElem.GetAttribute("version").Value;
                var methodElem = soElem.XPathSelectElement("methods/method");
                var ServiceObjectMethodName = methodElem.GetAttribute("name").Value;
                var executeServiceObject = GetExecuteServiceObject(store, ServiceInstanceGuid, ServiceObjectName, ServiceObjectVersion);
                XDocument doc = null;
                try
                {
                    // The service object XML is trimmed to that one method, so the lookups below
                    // see only its method and parameters.
                    doc = XmlHelper.CreateXDocument(executeServiceObject.GetMethodXml(ServiceObjectMethodName));
                    var smoParametersElem = methodElem.XPathSelectElement("parameters");
                    var SvosParameterElems = smoParametersElem.XPathSelectElements("parameter");

                    //Inflate/Update what the SO (in Client view) has already with the meta data from Execute SvO
                    foreach (var sp in SvosParameterElems)
                    {
                        var paramName = sp.GetAttribute("name").Value;
                        // Finds the service object parameter with the same name. The attribute
                        // merge and the removal of type and class run for every parameter listed
                        // under the SmartObject method.
                        var svoParam = doc.XPathSelectElement($"/serviceinstance/serviceobject/objects/object/methods/method/parameters/parameter[@name='{paramName}']");
                        XmlHelper.UpdateAllAttributes(sp, svoParam);
                        //Remove the 'direct' type & class descriptors
                        var typeattr = sp.GetAttribute("type");
                        if (typeattr != null) typeattr.Remove();
                        var classattr = sp.GetAttribute("class");
                        if (classattr != null) classattr.Remove();
                    }

                    //Replace the method (from the Svo) that uses the same name as the DirectSo method
                    var executeMethodElem = doc.XPathSelectElement("serviceinstance/serviceobject/objects/object/methods/method");
                    if (executeMethodElem == null)
                        throw new Exception(string.Format(BrokerResource.ErrorMethodNotInServiceObject, ServiceObjectName, ServiceObjectMethodName));
                    var executeParamsElem = doc.XPathSelectElement("serviceinstance/serviceobject/objects/object/methods/method/parameters");
                    if (executeParamsElem == null)
                        throw new Exception(string.Format(BrokerResource.ErrorParametersForMethodNotInServiceObject, ServiceObjectName, ServiceObjectMethodName));
                    // Order matters here. The merged SmartObject parameters are placed into the
                    // service object's method first, and only then is that method swapped into the
                    // SmartObject XML. Both elements still have parents, so LINQ to XML inserts
                    // copies; swapping first would bring in the unmerged service object
                    // parameters.
                    executeParamsElem.ReplaceWith(smoParametersElem); //These are the updated parameters (above)
                    // The SmartObject's method element is replaced as a whole. Its parameters now
                    // come from the merged set, and every other child and attribute comes from the
                    // service object's method.
                    methodElem.ReplaceWith(executeMethodElem);

                    //Update/inflate the properties (of the DirectSmartObject) with the metadata from the ExecuteSvo
                    //The ServiceInstance schema has mixed sequence-choices thus the XML doesn't comply directly
                    //with the broker's serializer
                    var smoPropElems = soElem.XPathSelectElements("properties/property");
                    // soElem is still part of xdoc, so metadata added here ends up in the returned
                    // document.
                    foreach (var spe in smoPropElems)
                    {
                        var propName = spe.GetAttribute("name");
                        if (propName != null)
                        {
                            var svoPropElem = doc.XPathSelectElement($"serviceinstance/serviceobject/objects/object/properties/property[@name=\"{propName.Value}\"]");
                            if (svoPropElem != null)
                            {
                                var metadataElem = svoPropElem.XPathSelectElement("metadata");
                                // Only the metadata child is added, and only for properties the
                                // service object also has. Properties without a name, or without a
                                // match, are left as they were.
                                if (metadataElem != null) spe.Add(metadataElem);
                            }
                        }
                    }
                }
                finally
                {
                    doc = null;
                }
            }
            return xdoc;
        }

        /// <summary>
        /// Each call fetches both the service instance and the service object from the store again.
        /// </summary>
        private static ExecuteServiceObject GetExecuteServiceObject(Store store, Guid ServiceInstanceGuid, string ServiceObjectName, string ServiceObjectVersion)
        {
            if (string.IsNullOrEmpty(ServiceObjectName))
                throw new ArgumentNullException("ServiceObjectName");

            var siXml = store.GetServiceInstanceForExecute(ServiceInstanceGuid);
            var esi = new ExecuteServiceInstance(ServiceInstanceGuid);
            esi.SetXml(siXml);

            var SvoXml = store.GetServiceObjectForExecute(ServiceInstanceGuid, ServiceObjectName, ServiceObjectVersion, null);
            // An empty version becomes null and any other version is upper-cased with the
            // invariant culture before it is stored on the ExecuteServiceObject. The store query
            // above receives it unchanged.
            var eso = new ExecuteServiceObject(ServiceInstanceGuid, ServiceObjectName, !string.IsNullOrEmpty(ServiceObjectVersion) ? ServiceObjectVersion.ToUpperInvariant() : null);
            // CreateXml nests the service object XML inside the service instance XML, which gives
            // the serviceinstance/serviceobject/objects/object paths that GetClientXml reads.
            eso.CreateXml(esi.Xml, SvoXml);

            return eso;
        }

        private void ReadXml(XPathNavigator smartObjectNavigator)
        {
            // Moves from the document root to the root element, whose attributes hold the name,
            // guid and version. Missing or malformed guid or version values make new Guid or
            // long.Parse throw, and a missing defaults/methods/list element also throws.
            smartObjectNavigator.MoveToFirstChild();
            _name = smartObjectNavigator.GetAttribute("name", string.Empty);
            _guid = new Guid(smartObjectNavigator.GetAttribute("guid", string.Empty));
            _version = long.Parse(smartObjectNavigator.GetAttribute("version", string.Empty));
            _defaultListMethod = smartObjectNavigator.SelectSingleNode("defaults/methods/list").GetAttribute("name", string.Empty);
            _properties = new DirectSmartPropertyCollection();
            // Both collections read their entries from the same root-element navigator.
            _properties.ReadXml(smartObjectNavigator);
            _listMethods = new DirectListMethodCollection();
            _listMethods.ReadXml(smartObjectNavigator);
        }

        internal static DirectSmartObject Create(string directSmartObjectXml, string systemName)
        {
            // Returns null for null or empty XML, whereas the constructor would return an empty
            // object.
            if (string.IsNullOrEmpty(directSmartObjectXml))
                return null;

            var direct = new DirectSmartObject(directSmartObjectXml);
            using (var xmlReader = new StringReader(directSmartObjectXml))
            {
                var doc = new XPathDocument(xmlReader);
                var navigator = doc.CreateNavigator();
                direct.ReadXml(navigator);
            }
            return direct;
        }

        public string GetClientXml(Store store, bool includeAssociations)
        {
            if (string.IsNullOrEmpty(_xml))
                return null;
            // The XML check comes first, so an object without XML returns null even when store is
            // null.
            if (store == null)
                throw new ArgumentNullException("store");

            var xml = GetClientXml(store);
            try
            {
                if (includeAssociations)
                {
                    // Associations are appended only on request, after the service object merge
                    // and before the document is turned into a string.
                    store.AppendAssociations(xml);
                }
                return xml.OuterXml();
            }
            finally
            {
                xml = null;
            }
        }

        /// <summary>
        /// Only the raw XML is dropped; the parsed name, guid, properties and methods stay. From
        /// then on GetMethodXml and GetClientXml return null.
        /// </summary>
        internal void Unload()
        {
            _xml = null;
        }
    }
}
