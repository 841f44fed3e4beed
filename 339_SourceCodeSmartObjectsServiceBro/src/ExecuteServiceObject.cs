/*
 * Combines a service instance XML and a service object XML into one document, nesting the object
 * under serviceinstance/serviceobject/objects, and can return that document trimmed to one named
 * method. DirectSmartObject builds one through the Store and reads a service object's method and
 * property metadata from GetMethodXml. CreateXml must run first, because GetMethodXml returns null
 * while no XML is set.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ExecuteServiceObject : ExecuteServiceInstance
    {
        private string _objectName;
        private string _version;

        public ExecuteServiceObject(Guid serviceInstanceGuid, string objectName, string version)
            : base(serviceInstanceGuid)
        {
            _objectName = objectName;
            _version = version;
        }

        public string ObjectName => _objectName;

        public string Version => _version;

        public void CreateXml(string serviceInstanceXml, string serviceObjectXml)
        {
            // Both documents start empty, so a null or empty input string leaves an empty document
            // instead of failing to parse.
            var serviceInstanceDoc = new XDocument();
            var serviceObjectDoc = new XDocument();

            try
            {
                if (!string.IsNullOrEmpty(serviceInstanceXml))
                {
                    serviceInstanceDoc = XmlHelper.CreateXDocument(serviceInstanceXml);
                }
                if (!string.IsNullOrEmpty(serviceObjectXml))
                {
                    serviceObjectDoc = XmlHelper.CreateXDocument(serviceObjectXml);
                }

                // Only the first serviceinstance/serviceobject element is used. Without one, the
                // instance XML is stored as parsed and the object XML is dropped.
                var serviceObjectElement = serviceInstanceDoc
                    .Elements("serviceinstance").Elements("serviceobject").FirstOrDefault();
                if (serviceObjectElement != null)
                {
                    // A fresh objects container holds the service object document's first element,
                    // so the result reads serviceinstance/serviceobject/objects/object, the path
                    // that GetMethodXml and DirectSmartObject rely on.
                    serviceObjectElement.Add(new XElement("objects"));

                    var objectsElement = serviceInstanceDoc
                        .Elements("serviceinstance")
                        .Elements("serviceobject")
                        .Elements("objects")
                        .FirstOrDefault();

                    if (serviceObjectDoc != null)
                        objectsElement.Add(serviceObjectDoc.FirstElement());
                }

                // The combined document replaces any earlier _xml, so calling CreateXml again
                // starts over from the new inputs.
                _xml = serviceInstanceDoc.OuterXml();
            }
            finally
            {
                serviceInstanceDoc = null;
                serviceObjectDoc = null;
            }
        }

        public string GetMethodXml(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentNullException("methodName");

            if (string.IsNullOrEmpty(_xml))
                return null;

            // Works on a fresh parse, so the stored XML keeps all its methods and each call can
            // pick a different one.
            var xmlDocument = XmlHelper.CreateXDocument(_xml);
            var methodsNode = xmlDocument.XPathSelectElement($"serviceinstance/serviceobject/objects/object/methods");
            if (methodsNode != null)
            {
                var methodNodeCount = methodsNode.Nodes().Count();
                // Walks from the last child to the first, so removing a node never shifts a node
                // still to be visited. With 3 children the test sees 3, 2 and 1 and visits indexes
                // 2, 1 and 0.
                while (methodNodeCount-- > 0)
                {
                    var methodNode = methodsNode.Nodes().ElementAt(methodNodeCount);
                    if (methodNode.GetAttribute("name") != null)
                    {
                        // Names are compared case-insensitively with the invariant culture, so
                        // LIST matches list. Nodes without a name attribute are kept.
                        if (!methodNode.GetAttribute("name").Value.Equals(methodName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            methodNode.Remove();
                        }
                    }

                }
            }

            // Returns the document even when no method matched; the methods element then holds
            // only nodes without a name. Without a methods path the document comes back unchanged.
            return xmlDocument.OuterXml();
        }
    }
}
