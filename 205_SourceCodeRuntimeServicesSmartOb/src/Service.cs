#region

using System;
using System.IO;
using System.Xml;

using SourceCode.SmartObjects.Client;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// The Service object containing information about contained ServiceInstances and MetaData.
    /// </summary>
    public class Service : ContainerXmlTextSerializable, IMetadata, IService
    {

        #region Fields (2)

        private ServiceInstanceCollection _serviceInstances;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// This is the Default Constructor
        /// </summary>
        public Service()
        {
            _serviceInstances = new ServiceInstanceCollection(this);
        }

        #endregion Constructors

        #region Properties (5)
        /// <summary>
        /// This is the Providers Class to load to get the instance of it.
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// This is the MetaData for this Service. This is where you would find information like Description and DisplayName
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        /// <summary>
        /// This is the path to the Provider assembly.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// This is the ServiceExplorer that this service is located in. The ServiceExplorer will always be at the top of it
        /// che ServiceExplorers hierarchy.
        /// </summary>
        public ServiceExplorer ServiceExplorer
        {
            get { return Container as ServiceExplorer; }
        }

        /// <summary>
        /// These are the Services actual ServiceInstances. 
        /// </summary>
        public ServiceInstanceCollection ServiceInstances
        {
            get { return _serviceInstances; }
            protected set { _serviceInstances = value; }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (4) 

        /// <summary>
        /// This will create a Service based on a serialized Service instance
        /// </summary>
        /// <param name="XmlString"></param>
        /// <returns>A Service object</returns>
        public static Service Create(string XmlString)
        {
            // An empty string is rejected as well as null, both reported as ArgumentNullException.
            if (String.IsNullOrEmpty(XmlString))
            {
                throw new ArgumentNullException("XmlString");
            }
            var service = new Service();
            service.FromXml(XmlString);
            return service;
        }

        /// <summary>
        /// This method will return this service as a Stream based on its XmlSerialized state.
        /// </summary>
        /// <returns>A Stream</returns>
        public Stream GetItemDefinition()
        {
            // The writer is flushed but not closed, so the stream stays open; the caller owns it
            // and reads from position 0.
            var stream = new MemoryStream();
            var writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
            WriteXml(writer);
            writer.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("servicetype"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    // The guid attribute is required; a missing or malformed value throws from the
                    // Guid constructor.
                    Guid = new Guid(reader.GetAttribute("guid"));
                    reader.ReadStartElement("servicetype");
                    Metadata.ReadXml(reader);
                    if (reader.IsStartElement("authentication"))
                    {
                        reader.Skip();
                    }
                    if (reader.IsStartElement("config"))
                    {
                        // The config attributes are read from the first child after stepping into
                        // "config", which is the "assembly" element WriteXml produces.
                        reader.ReadStartElement("config");
                        Class = reader.GetAttribute("class");
                        Path = reader.GetAttribute("path");
                        // Skipping the assembly element moves the reader on to the optional
                        // "serviceintegration" and "defaults" siblings, which are discarded.
                        reader.Skip(); // just read the assembly

                        if (reader.IsStartElement("serviceintegration"))
                        {
                            reader.Skip();
                        }

                        if (reader.IsStartElement("defaults"))
                        {
                            reader.Skip();
                        }

                        reader.ReadEndElement();
                    }
                    // Service instances follow config; WriteXml omits them when there are none, so
                    // the collection reader must accept their absence.
                    ServiceInstances.ReadXml(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("servicetype");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("guid", Guid.ToString());

            Metadata.WriteXml(writer);
            writer.WriteStartElement("config");
            // Path and class go on the nested "assembly" element, where ReadXml looks for them;
            // authentication and defaults are not written.
            writer.WriteStartElement("assembly");
            writer.WriteAttributeString("path", Path);
            writer.WriteAttributeString("class", Class);
            writer.WriteEndElement();
            writer.WriteEndElement();
            if (ServiceInstances.Count > 0)
            {
                ServiceInstances.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
