/*
 * Top-level object that holds a service instance Guid, the UseSmartObjectServicesDesignerMapping
 * flag and a collection of smart objects created on first read, and converts itself to and from an
 * XML string with XmlSerializer. ToXmlString serializes this object without namespace
 * declarations, reparses the text through XmlHelper.CreateXmlDocument and returns the root
 * element's outer XML. LoadFromXmlString takes the reverse path to build a new instance. Explicit
 * Dispose disposes every held smart object and empties the collection; both dispose paths then
 * drop the reference.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class ServiceItem : IDisposable
    {
        #region Private Field Members
        private Guid _serviceinstanceguid;
        private SmartObjectCollection _smartobjects;
        private bool _useSmartObjectServicesDesignerMapping;
        private bool _isDisposed;
        #endregion

        #region Construction
        /// <summary>
        /// Only the Guid is assigned; the collection stays null until SmartObjects is first read,
        /// and the flag starts false.
        /// </summary>
        public ServiceItem()
        {
            ServiceInstanceGuid = Guid.Empty;
        }
        #endregion

        #region Properties
        public Guid ServiceInstanceGuid
        {
            get { return _serviceinstanceguid; }
            set { _serviceinstanceguid = value; }
        }

        /// <summary>
        /// The getter creates an empty collection on first read, so reads never return null;
        /// assigning null is allowed, and the next read replaces it with a new empty collection.
        /// </summary>
        public SmartObjectCollection SmartObjects
        {
            get
            {
                if (_smartobjects == null) { this.SmartObjects = new SmartObjectCollection(); }
                return _smartobjects;
            }
            set { _smartobjects = value; }
        }

        public bool UseSmartObjectServicesDesignerMapping
        {
            get { return _useSmartObjectServicesDesignerMapping; }
            set { _useSmartObjectServicesDesignerMapping = value; }
        }
        #endregion

        #region Serialize & Deserialize to/from XmlString
        /// <summary>
        /// The serializer is built from the runtime type, so a subclass instance is written with
        /// its own root element and members.
        /// </summary>
        public String ToXmlString()
        {
            String rslt = String.Empty;
            XmlSerializer ser = null;
            MemoryStream outStream = null;
            XmlSerializerNamespaces xmlns = null;
            StreamReader sr = null;
            XmlDocument xdoc = null;

            try
            {
                ser = new XmlSerializer(this.GetType());
                outStream = new MemoryStream();
                xmlns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd declarations to the root element.
                xmlns.Add(string.Empty, string.Empty);
                ser.Serialize(outStream, this, xmlns);
                // Serialize leaves the stream positioned at its end, so it is rewound before
                // reading it back.
                outStream.Position = 0;
                // Reads the text back as UTF-8, the encoding XmlSerializer writes when serializing
                // to a stream.
                sr = new StreamReader(outStream, System.Text.Encoding.UTF8);

                // Parses the text into an XmlDocument so that only the root element is taken next.
                xdoc = SourceCode.Workflow.Common.XmlHelper.CreateXmlDocument(sr.ReadToEnd().ToString(), false, null);

                // OuterXml of DocumentElement starts at the root element, so the XML declaration
                // the serializer wrote is not part of the returned string.
                rslt = xdoc.DocumentElement.OuterXml;

                outStream.Close();
                sr.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ser = null;
                outStream = null;
                xmlns = null;                
                sr = null;
                xdoc = null;
            }

            return rslt;
        }

        /// <summary>
        /// Parses xmlstring into an XmlDocument, saves that to a memory stream and deserializes a
        /// ServiceItem from it; any parse or deserialization failure is rethrown to the caller.
        /// </summary>
        public static ServiceItem LoadFromXmlString( string xmlstring )
        {
            ServiceItem rslt = new ServiceItem();

            XmlSerializer ser = null;
            MemoryStream outStream = null;
            XmlDocument xdoc = null;

            try
            {
                xdoc = SourceCode.Workflow.Common.XmlHelper.CreateXmlDocument(xmlstring, false, null);

                outStream = new MemoryStream();
                xdoc.Save(outStream);

                // rslt is still the fresh ServiceItem here, so the serializer always targets
                // ServiceItem itself and the result is never a subclass.
                ser = new XmlSerializer(rslt.GetType());
                // Save leaves the position at the end of the written data, so the stream is
                // rewound for Deserialize to read from the start.
                outStream.Position = 0;

                // Replaces the placeholder instance made at the top of the method with the
                // deserialized object.
                rslt = (ServiceItem)ser.Deserialize(outStream);

                outStream.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ser = null;
                outStream = null;
                xdoc = null;
            }
            return rslt;
        }
        #endregion

        #region Desctructor & Dispose
        ~ServiceItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// With disposing true, each held smart object is disposed and the collection is cleared
        /// before the reference is dropped. From the finalizer, only the reference is dropped,
        /// since the child items have finalizers of their own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Tests the field rather than the SmartObjects property, because the getter would
                // otherwise create an empty collection just to dispose it.
                if (_smartobjects != null)
                {
                    foreach (SmartObjectItem item in _smartobjects)
                    {
                        if (item != null) { item.Dispose(); }
                    }
                    _smartobjects.Clear();
                }
            }
            _smartobjects = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
