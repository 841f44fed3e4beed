using System.Collections.Generic;
using SourceCode.Framework;
using System.Xml;
using System.IO;

namespace SourceCode.SmartObjects.Authoring
{
    ///<summary>
    /// Represents a list of Service objects.  This is the main object for the authoring API.
    /// The ServiceExplorer is the primary object that represents a view of all LOB services
    /// available on a particular SmartBox machine.
    ///</summary>
    public class ServiceExplorer : PersistableContainerObjectXmlTextSerializable
	{
		#region Internal Instance Fields

		private ServiceCollection _services;

		#endregion

		#region Internal Constructors

        internal ServiceExplorer() 
		{
		}

		#endregion

		#region Dispose Implementation

		protected override void Dispose(bool disposing)
		{
            if (IsDisposed)
            {
                return;
            }

			if (disposing)
			{
			    if (_services != null)
				{
					_services.Dispose();
				}
			}

			_services = null;

            base.Dispose(disposing);
		}

		#endregion

        #region Public Properties

        /// <summary>
        /// This is the main collection containing all of the Services loaded by the
        /// LOB subsystem of the SmartBox.
        /// </summary>
        /// <value>The services.</value>
        public ServiceCollection Services
        {
            get
            {
                if (_services == null)
                {
                    _services = new ServiceCollection(this); 
                }
                return _services;
            }
        }

        /// <summary>
        /// Builds a new flattened list on each read, service by service in collection order;
        /// changes to the list do not affect the services.
        /// </summary>
        internal List<ServiceInstance> ServiceInstances
        {
            get
            {
                List<ServiceInstance> allInstances = new List<ServiceInstance>();
                foreach (Service svc in Services)
                {
                    foreach (ServiceInstance instance in svc.ServiceInstances)
                    {
                        allInstances.Add(instance);
                    }
                }
                return allInstances;
            }
        }
        #endregion

		#region Serialization Interface

		public static ServiceExplorer Create(Stream persistedStream)
		{
			ServiceExplorer serviceExplorer = new ServiceExplorer();
			SerializationInfoProvider sip = new SerializationInfoProvider();
			sip.Load(serviceExplorer, persistedStream);
			return serviceExplorer;
		}

		public static ServiceExplorer Create(string XmlString)
		{
			ServiceExplorer serviceExplorer = new ServiceExplorer();
            serviceExplorer.FromXml(XmlString);
			return serviceExplorer;
		}

		#endregion

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Services"))
			{
                content.GetListProperty("Services", Services);
			}

			SetModified(false);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An empty or never-created collection is not persisted; OnLoad then leaves Services
			// empty.
			if (_services != null && _services.Count > 0)
			{
                content.SetListProperty("Services", _services);
			}
			
			SetModified(false);
		}

		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			switch (name)
			{
                case "Service":
                    return new Service();
			}
			return base.CreateNonPublicInstance(name);
		}
		#region XML Serialization methods

		public override void ReadXml(XmlTextReader reader)
		{
			// Accepts either a serviceexplorer root or a bare services root.
			if (reader.IsStartElement("serviceexplorer"))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("serviceexplorer"); ;  // The element "serviceexplorer"
					Services.ReadXml(reader);                       // The tag element "services"
					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}

			// Here we should be able to catch the "services" element if
			// they wrapped the XML file with a services element, and we should read
			// the value like we would a regular collection.
			else if (reader.IsStartElement("services"))
			{
				if (!reader.IsEmptyElement)
				{
					Services.ReadXml(reader); // The tag element "services"
				}
				else
					reader.Skip();
			}
			else
				reader.Skip();
		}

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("serviceexplorer");
			// Always writes the serviceexplorer root, which is the first form ReadXml accepts.
			Services.WriteXml(writer);
			writer.WriteEndElement();
		}
		#endregion
	}
}
