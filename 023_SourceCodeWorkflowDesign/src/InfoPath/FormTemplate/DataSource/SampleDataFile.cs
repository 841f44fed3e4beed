/*
 * Keeps an in-memory sample data XML document in step with the solution's data objects. The
 * constructor picks the sample file from a folder and loads it with its root namespaces;
 * AddEventHandlers(Solution) must then be called so the class hears when data objects are added,
 * removed or renamed, or when an adapter's input changes. Each such event creates, deletes or
 * rebuilds one DataConnection element under the document root. A web service connection holds a
 * copy of the SOAP content plus a SchemaInfo block listing namespaces and RequiredAny entries; an
 * XML file connection holds a copy of the file's root with a shorter SchemaInfo block. Nothing
 * reaches disk until Update is called, and Dispose unsubscribes from every object it listened to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
    internal class SampleDataFile : IDisposable
    {
        private FileInfo _file = null;
        private XmlDocument _xml = null;
        private XmlNamespaceManager _namespaces = null;
        private DataObjectCollection _objects = null;
        private bool _isDisposed = false;
        private SolutionFormatVersions _formatVersion = SolutionFormatVersions.Default;
        /// <summary>
        /// Candidate file names, tried in this order; when both files exist in the folder, the
        /// first name wins.
        /// </summary>
        private string[] _sampleDataFileNames = new string[]{"sample.xml", "sampledata.xml"};

        /// <summary>
        /// Event handlers are not attached here, so the document ignores data object changes until
        /// AddEventHandlers(Solution) is called.
        /// </summary>
        internal SampleDataFile(string folderPath, SolutionFormatVersions formatVersion)
        {
            _formatVersion = formatVersion;
            _file = GetFile(folderPath);
            _xml = Utilities.LoadXmlFile(_file.FullName);
            // Only the root element's namespaces are read; later web service additions extend both
            // the root and this same manager.
            _namespaces = Utilities.GetElementNamespaces(_xml.DocumentElement);
        }

        #region Properties
        internal XmlDocument Xml
        {
            get { return _xml; }
        }

        internal XmlNamespaceManager Namespaces
        {
            get { return _namespaces; }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs when an object is added to the watched collection; it builds the object's
        /// DataConnection and starts listening to that object.
        /// </summary>
        private void dataObjects_ItemAdding(object sender, CollectionEventArgs e)
        {
            // if the object being added is using the web service adapter we need to add all of the Namespaces to the
            // top-level element.
            if ((e.Item as DataObject).Adapter is WebServiceAdapter)
            {
                Utilities.AddGeneralWsAdapterNss(_xml.DocumentElement, _namespaces, _formatVersion);
                Utilities.AddSpecificWsAdapterNss((e.Item as DataObject).Adapter as WebServiceAdapter, _xml.DocumentElement, _namespaces);
            }
            // CreateDataConnectionElement has already appended the element to the root, so
            // appending it again only moves it to the end and never yields a second copy.
            _xml.DocumentElement.AppendChild(CreateDataConnectionElement(e.Item as DataObject));
            // Without this, renames and input changes on the new object would not reach this
            // document.
            AddEventHandlers(e.Item as DataObject);
        }

        private void dataObjects_ItemRemoving(object sender, CollectionEventArgs e)
        {
            // The element is looked up by the object's Name, so a DataConnection with that name
            // must exist; the lookup returns null otherwise and this call throws.
            GetDataConnectionElement(e.Item as DataObject).CreateNavigator().DeleteSelf();
        }

        /// <summary>
        /// During PropertyChanging the object still carries its old name, which is what lets
        /// GetDataConnectionElement find the element before its Name attribute is overwritten with
        /// the new value.
        /// </summary>
        private void dataObject_PropertyChanging(object sender, PropertyEventArgs e)
        {
            if (e.PropertyName.CompareTo("Name") == 0)
                GetDataConnectionElement(sender as DataObject).Attributes["Name"].Value = (string)e.NewValue;
        }

        private void webServiceOperation_PropertyChanging(object sender, PropertyEventArgs e)
        {
            if (e.PropertyName.CompareTo("SoapAction") == 0 || e.PropertyName.CompareTo("InputSourceContent") == 0)
            {
                // The operation's parent is the adapter, and the adapter's parent is the data
                // object, so Parent.Parent gives the object whose element is rebuilt. The new value
                // is not stored yet, so it is passed on with the event.
                XmlElement node = GetDataConnectionElement((sender as WebServiceOperation).Parent.Parent as DataObject);
                UpdateDataAdapterChild(node, (sender as WebServiceOperation).Parent, e);
            }
        }

        /// <summary>
        /// The adapter still holds its old content while this event runs, so the connection is
        /// rebuilt from e.NewValue rather than from the adapter.
        /// </summary>
        private void xmlFileAdapter_PropertyChanging(object sender, PropertyEventArgs e)
        {
            if (e.PropertyName.CompareTo("InputSourceContent") == 0)
            {
                XmlElement node = GetDataConnectionElement((sender as XmlFileAdapter).Parent as DataObject);
                // Children are copied to a list first, since deleting nodes while looping over the
                // live ChildNodes list would end the loop early.
                foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToList())
                    child.CreateNavigator().DeleteSelf();
                node.AppendChild(CreateXmlFileAdapterChild((XmlDocument)e.NewValue));
            }
        }
        #endregion

        /// <summary>
        /// Can be called again; the previous collection is detached first, so handlers are never
        /// attached twice.
        /// </summary>
        internal void AddEventHandlers(Solution solution)
        {
            AddEventHandlers(solution.GetDataObjects());
        }

        internal void Update()
        {
            // Writes to the same path GetFile chose at construction; edits made by the event
            // handlers are lost unless this is called.
            Utilities.SaveXmlFile(_xml, _file.FullName, true);
        }

        #region File management methods
        /// <summary>
        /// Example: a folder holding only sampledata.xml fails the sample.xml check and returns on
        /// the second pass. If neither file exists, filePath still holds the last path tried, so
        /// the result points to sampledata.xml.
        /// </summary>
        private FileInfo GetFile(string directoryPath)
        {
            string filePath = string.Empty;
            foreach (string s in _sampleDataFileNames)
            { 
                filePath = Path.Combine(directoryPath, s);
                if (File.Exists(filePath))
                    return new FileInfo(filePath);
            }
            return new FileInfo(filePath);
        }
        #endregion

        private XmlElement GetDataConnectionElement(DataObject obj)
        {
            // Builds a path such as "{prefix}:DataConnection[@Name='Orders']" using the InfoPath
            // 2003 prefix registered in _namespaces.
            string xpath = string.Format("{0}:DataConnection[@Name='{1}']", Utilities.InfoPath2003Namespace.Name, obj.Name);
            // Only direct children of the root are searched, and the first element with a matching
            // name is returned.
            return _xml.DocumentElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
        }

        private XmlElement CreateDataConnectionElement(DataObject obj)
        {
            // The element is attached to the root here, before its contents are filled in.
            XmlElement dataConnection = _xml.DocumentElement.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "DataConnection", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
            dataConnection.Attributes.Append(_xml.CreateAttribute("Name"));
            dataConnection.Attributes["Name"].Value = obj.Name;

            // Adapters of any other type leave the DataConnection with just its Name attribute.
            if (obj.Adapter is WebServiceAdapter)
                dataConnection.AppendChild(CreateWebServiceAdapterChild(obj.Adapter as WebServiceAdapter, null));

            else if (obj.Adapter is XmlFileAdapter)
                dataConnection.AppendChild(CreateXmlFileAdapterChild(obj.Adapter as XmlFileAdapter));

            return dataConnection;
        }

        /// <summary>
        /// change is null when a connection is first created; during a property change it carries
        /// the new content or SOAP action, which the operation has not stored yet.
        /// </summary>
        private XmlElement CreateWebServiceAdapterChild(WebServiceAdapter adapter, PropertyEventArgs change)
        {
            // A pending change of the operation's content or SOAP action is taken from the event.
            XmlDocument content = change != null && change.PropertyName.CompareTo("InputSourceContent") == 0 ? (XmlDocument)change.NewValue : null;
            string soapAction = change != null && change.PropertyName.CompareTo("SoapAction") == 0 ? (string)change.NewValue : adapter.Operation.SoapAction;
            // The input source is loaded only when neither a pending value nor loaded content is
            // available, so an existing load is never repeated.
            if (content == null && adapter.Operation.InputSource.Content == null)
                adapter.Operation.InputSource.Load();
            // add a copy of the soap-request/response root as a child to dataConnection
            XmlElement copy = _xml.ImportNode((content ?? adapter.Operation.InputSource.Content).DocumentElement, true) as XmlElement;
            Utilities.AddGeneralWsAdapterNss(copy, null, _formatVersion);
            Utilities.AddSpecificWsAdapterNss(adapter, copy, null);

            // SchemaInfo records the copied root's local name and namespace, and that pair is also
            // the first Namespace entry beneath it.
            XmlElement schemaInfo = copy.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "SchemaInfo", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
            schemaInfo.Attributes.Append(_xml.CreateAttribute("LocalName"));
            schemaInfo.Attributes["LocalName"].Value = copy.LocalName;
            schemaInfo.Attributes.Append(_xml.CreateAttribute("NamespaceURI"));
            schemaInfo.Attributes["NamespaceURI"].Value = copy.NamespaceURI;

            XmlElement schemaNamespaces = schemaInfo.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "Namespaces", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
            schemaNamespaces.AppendChild(CreateNamespaceElement(copy.LocalName, copy.NamespaceURI));

            XmlElement requiredAnys = null;

            // get the root elements of the request and response SOAP messages.
            XmlElement requestRoot = copy.FirstChild.FirstChild as XmlElement;
            // Relies on the copy's first two child nodes being the request and response wrappers,
            // each with its message root as first child; the second wrapper's root is the
            // response.
            XmlElement responseRoot = copy.ChildNodes[1].FirstChild as XmlElement;

            // get the request and response method parameters that have at least one child element.
            List<XmlNode> requestRequiredAnys = GetMethodInputRequiredAnys(requestRoot);
            // Both lists hold the first child element of each qualifying parameter, not the
            // parameter element itself.
            List<XmlNode> responseRequiredAnys = GetMethodResponseRequiredAnys(responseRoot);

            bool methodHasParams = false;

            // add the method parameters that have at least 1 child element.
            if (requestRequiredAnys.Count > 0)
            {
                // A single RequiredAny namespace entry and a single RequiredAnys container are
                // created the first time any entry is needed.
                schemaNamespaces.AppendChild(CreateNamespaceElement("RequiredAny", "RequiredAny"));
                requiredAnys = schemaInfo.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "RequiredAnys", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
                methodHasParams = true;
                foreach (XmlNode requiredAny in requestRequiredAnys)
                {
                    schemaNamespaces.AppendChild(CreateNamespaceElement(requiredAny.LocalName, requiredAny.NamespaceURI));
                    requiredAnys.AppendChild(CreateRequiredAnyElement(requiredAny, soapAction));
                }
            }

            // add the method return values that have at least 1 child element.
            if (responseRequiredAnys.Count > 0)
            { 
                // methodHasParams shows that the request loop already created the container and
                // RequiredAny namespace entry, so the response entries reuse them instead of
                // adding duplicates.
                if (!methodHasParams)
                {
                    schemaNamespaces.AppendChild(CreateNamespaceElement("RequiredAny", "RequiredAny"));
                    requiredAnys = schemaInfo.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "RequiredAnys", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
                }
                foreach (XmlNode requiredAny in responseRequiredAnys)
                {
                    schemaNamespaces.AppendChild(CreateNamespaceElement(requiredAny.LocalName, requiredAny.NamespaceURI));
                    requiredAnys.AppendChild(CreateRequiredAnyElement(requiredAny, soapAction));
                }
            }
            
            return copy;
        }

        /// <summary>
        /// Uses the adapter's current content; only the property-change handler passes pending
        /// content directly to the overload below.
        /// </summary>
        private XmlElement CreateXmlFileAdapterChild(XmlFileAdapter adapter)
        {
            return CreateXmlFileAdapterChild(adapter.InputSourceContent);
        }

        private XmlElement CreateXmlFileAdapterChild(XmlDocument content)
        {
            // add a copy of the Xml File's root as a child to dataConnection
            XmlElement copy = _xml.ImportNode(content.DocumentElement, true) as XmlElement;
            // Declares the InfoPath 2003 namespace on the copy, whose SchemaInfo children are
            // created in that namespace.
            Utilities.AddNamespaceToElement(copy, null, Utilities.InfoPath2003Namespace);
            
            XmlElement schemaInfo = copy.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "SchemaInfo", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
            schemaInfo.Attributes.Append(_xml.CreateAttribute("LocalName"));
            schemaInfo.Attributes["LocalName"].Value = copy.LocalName;
            schemaInfo.Attributes.Append(_xml.CreateAttribute("NamespaceURI"));
            schemaInfo.Attributes["NamespaceURI"].Value = copy.NamespaceURI;

            XmlElement schemaNamespaces = schemaInfo.AppendChild(_xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "Namespaces", Utilities.InfoPath2003Namespace.Namespace)) as XmlElement;
            schemaNamespaces.AppendChild(CreateNamespaceElement(copy.LocalName, copy.NamespaceURI));
            
            return copy;
        }

        /// <summary>
        /// Returns a detached Namespace element; each caller decides where to append it.
        /// </summary>
        private XmlElement CreateNamespaceElement(string localName, string nsUri)
        {
            XmlElement resultElement = _xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "Namespace", Utilities.InfoPath2003Namespace.Namespace);
            resultElement.Attributes.Append(_xml.CreateAttribute("LocalName"));
            resultElement.Attributes["LocalName"].Value = localName;
            resultElement.Attributes.Append(_xml.CreateAttribute("NamespaceURI"));
            resultElement.Attributes["NamespaceURI"].Value = nsUri;
            return resultElement;
        }

        private XmlElement CreateRequiredAnyElement(XmlNode param, string soapAction)
        {
            XmlElement result = _xml.CreateElement(Utilities.InfoPath2003Namespace.Name, "RequiredAny", Utilities.InfoPath2003Namespace.Namespace);
            result.Attributes.Append(_xml.CreateAttribute("SOM_Path"));
            // param is a parameter's first child, so ParentNode is the parameter and
            // ParentNode.ParentNode is the method or response root. Example: namespace "urn:x",
            // root "AddOrder" and parameter "order" give "{urn:x}AddOrder/{urn:x}order/##any[1]".
            result.Attributes["SOM_Path"].Value = String.Format("{0}{2}{1}{3}/{0}{2}{1}{4}/##any[1]",
                "{", "}", WebServiceOperation.GetNamespace(soapAction),
                param.ParentNode.ParentNode.LocalName, param.ParentNode.LocalName);
            result.Attributes.Append(_xml.CreateAttribute("LocalName"));
            result.Attributes["LocalName"].Value = param.LocalName;
            result.Attributes.Append(_xml.CreateAttribute("NamespaceURI"));
            result.Attributes["NamespaceURI"].Value = param.NamespaceURI;
            return result;
        }

        /// <summary>
        /// Example: a method with children &lt;a&gt;text&lt;/a&gt; and
        /// &lt;b&gt;&lt;c/&gt;&lt;/b&gt; returns just c, since a's first child is text. A parameter
        /// whose first child is whitespace is skipped even when it holds elements.
        /// </summary>
        private List<XmlNode> GetMethodInputRequiredAnys(XmlElement method)
        {
            List<XmlNode> results = new List<XmlNode>();
            if (!method.HasChildNodes)
                return results;
            foreach (XmlNode param in method.ChildNodes)
            {
                if (param is XmlElement && param.HasChildNodes && param.FirstChild is XmlElement)
                    results.Add(param.FirstChild);
            }
            return results;
        }

        /// <summary>
        /// Applies the same selection rule as GetMethodInputRequiredAnys, but to the response
        /// root's parameters.
        /// </summary>
        private List<XmlNode> GetMethodResponseRequiredAnys(XmlElement response)
        {
            List<XmlNode> results = new List<XmlNode>();
            if (!response.HasChildNodes)
                return results;
            foreach (XmlNode param in response.ChildNodes)
            {
                if (param is XmlElement && param.HasChildNodes && param.FirstChild is XmlElement)
                    results.Add(param.FirstChild);
            }
            return results;
        }

        /// <summary>
        /// Clears every child node of the DataConnection and appends a freshly built adapter child;
        /// the Name attribute survives, since attributes are not child nodes.
        /// </summary>
        private void UpdateDataAdapterChild(XmlElement dataConnection, DataAdapter adapter, PropertyEventArgs change)
        {
            // The children are copied first: removing a node while looping over the live ChildNodes
            // list would end the loop, leaving the adapter child behind a whitespace node.
            foreach (XmlNode child in dataConnection.ChildNodes.Cast<XmlNode>().ToList())
                child.CreateNavigator().DeleteSelf();

            if (adapter is WebServiceAdapter)
                dataConnection.AppendChild(CreateWebServiceAdapterChild(adapter as WebServiceAdapter, change));
            else if (adapter is XmlFileAdapter)
                dataConnection.AppendChild(CreateXmlFileAdapterChild(adapter as XmlFileAdapter));
        }

        /// <summary>
        /// Detaching first means calling this again, even with the same collection, leaves exactly
        /// one subscription per event.
        /// </summary>
        private void AddEventHandlers(DataObjectCollection objects)
        {
            if (_objects != null)
                DetachEventHandlers();

            _objects = objects;
            _objects.ItemAdding += new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
            _objects.ItemRemoving += new EventHandler<CollectionEventArgs>(dataObjects_ItemRemoving);
            foreach (DataObject obj in _objects)
                AddEventHandlers(obj);
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal when their
        /// target and method match.
        /// </summary>
        private void DetachEventHandlers()
        {
            if (_objects != null)
            {
                _objects.ItemAdding -= new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
                _objects.ItemRemoving -= new EventHandler<CollectionEventArgs>(dataObjects_ItemRemoving);
                foreach (DataObject obj in _objects)
                    if (obj != null)
                        DetachEventHandlers(obj);
            }
        }

        private void DetachEventHandlers(DataObject obj)
        {
            if (obj != null && obj.Adapter != null)
            {
                obj.PropertyChanging -= new EventHandler<PropertyEventArgs>(dataObject_PropertyChanging);
                if (obj.Adapter is WebServiceAdapter)
                {
                    if ((obj.Adapter as WebServiceAdapter).Operation != null)
                        (obj.Adapter as WebServiceAdapter).Operation.PropertyChanging -= new EventHandler<PropertyEventArgs>(webServiceOperation_PropertyChanging);
                }
                else if (obj.Adapter is XmlFileAdapter)
                    (obj.Adapter as XmlFileAdapter).PropertyChanging -= new EventHandler<PropertyEventArgs>(xmlFileAdapter_PropertyChanging);
            }
        }

        /// <summary>
        /// The adapter handler is chosen by the adapter's type at subscription time; a web service
        /// adapter is only watched when it has an Operation.
        /// </summary>
        private void AddEventHandlers(DataObject obj)
        {
            obj.PropertyChanging += new EventHandler<PropertyEventArgs>(dataObject_PropertyChanging);
            if (obj.Adapter is WebServiceAdapter)
            {
                if ((obj.Adapter as WebServiceAdapter).Operation != null)
                    (obj.Adapter as WebServiceAdapter).Operation.PropertyChanging += new EventHandler<PropertyEventArgs>(webServiceOperation_PropertyChanging);
            }
            else if (obj.Adapter is XmlFileAdapter)
                (obj.Adapter as XmlFileAdapter).PropertyChanging += new EventHandler<PropertyEventArgs>(xmlFileAdapter_PropertyChanging);
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes of the class
        /// </summary>
        ~SampleDataFile()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes of the class
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once, so cleanup runs only once.
            if (_isDisposed)
                return;

            Dispose(true);
            // Cleanup is already done, so the finalizer need not run for this instance.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Must run before _objects is cleared, since DetachEventHandlers walks _objects to
            // unsubscribe from each object.
            DetachEventHandlers();
            _file = null;
            _namespaces = null;
            _objects = null;
            _sampleDataFileNames = null;
            _xml = null;
        }

        /// <summary>
        /// Becomes true after Dispose or after the finalizer runs.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
