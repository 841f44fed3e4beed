/*
 * Holds a display name and description along with named service elements. DisplayName and
 * Description forward to an inner Display object. ReadXml fills them from a "metadata" element,
 * WriteXml writes that element, and Create builds an instance from store metadata. Service
 * elements are added through AddServiceElement, which keeps one entry per name.
 */
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;

	public class MetaDataDefinition : ContainerXmlTextSerializable 
	{
		/// <summary>
		/// Created in the constructor with this metadata as owner.
		/// </summary>
		private ServiceElementDefinitionCollection _serviceElements;
		private Display _display = new Display();

		public MetaDataDefinition()
		{
			this._serviceElements = new ServiceElementDefinitionCollection(this);
		}  

		/// <summary>
		/// Updates or adds: GetIndexByName returns -1 for a missing name, which appends a new
		/// element, and otherwise only the value is replaced. Adding "a"="1" and then "a"="2"
		/// leaves one element "a" with value "2".
		/// </summary>
		public void AddServiceElement(string name, string value)
		{
			int index = this.ServiceElements.GetIndexByName(name);
			if (index == -1)
			{
			    ServiceElementDefinition se = new ServiceElementDefinition
			        {
			            Name = name,
			            Value = value
			        };
			    this.ServiceElements.Add(se);
			}
			else
			{
				this.ServiceElements[index].Value = value;
			}
		}

        /// <summary>
        /// Gets or sets the display details for the metadata.
        /// </summary>
		public Display Display
		{
			get
			{
				return this._display;
			}

			set
			{
				this._display = value;
			}
		}

		/// <summary>
		/// Gets or sets the display name for the metadata.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Forwards to Display, so setting Display to null makes this and Description throw
				// NullReferenceException.
				return this.Display.DisplayName;
			}
			set
			{
				this.Display.DisplayName = value;
			}
		}

		/// <summary>
		/// Gets or sets the description for the metadata.
		/// </summary>
		public string Description
		{
			get
			{
				return this.Display.Description;
			}
			set
			{
				this.Display.Description = value;
			}
		}

		/// <summary>
		/// Gets or sets the metadata's custom properties.
		/// </summary>
		public ServiceElementDefinitionCollection ServiceElements
		{
			get { return this._serviceElements; }
            set
            {
                this._serviceElements = value;
            }
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("metadata"))
			{
				// A self-closing metadata is skipped and leaves every value unchanged.
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("metadata");
					if (reader.IsStartElement("display"))
					{
						// Reads display with the same steps as Display.ReadXml, writing through
						// the forwarding properties.
						reader.ReadStartElement("display");
						reader.MoveToContent();
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement("displayname");
							this.DisplayName = reader.ReadContentAsString();
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
						if (reader.IsStartElement("description"))
						{
							if (!reader.IsEmptyElement)
							{
								reader.ReadStartElement("description");
								this.Description = reader.ReadContentAsString();
								reader.ReadEndElement();
							}
							else
							{
								reader.Skip();
							}
						}
						reader.ReadEndElement();
					}
					// Service elements come after display, and any associations element after them
					// is consumed without being stored.
					this.ServiceElements.ReadXml(reader);
					if (reader.IsStartElement("associations"))
					{
						reader.Skip();
					}
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}

			// A second metadata element directly after the first is skipped, so at most one is
			// applied per call.
			if (reader.IsStartElement("metadata"))
			{
				reader.Skip();
			}
		}

		/// <summary>
		/// Display name and description are always written, even when empty, while the service
		/// elements are written only when there is at least one.
		/// </summary>
		public void WriteXml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("metadata");
			writer.WriteStartElement("display");
			
            writer.WriteStartElement("displayname");
            writer.WriteValue(this.DisplayName);
            writer.WriteEndElement();
			
            writer.WriteStartElement("description");
            writer.WriteValue(this.Description);
            writer.WriteEndElement();
			
            writer.WriteEndElement();

		    if (this.ServiceElements.Count > 0)
            {
                this.ServiceElements.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
	
        #region Internal Methods
	
        internal static MetaDataDefinition Create(ServiceBroker.Model.Metadata metadata)
        {
            // Throws when metadata is null.
            SourceCode.SmartObjects.ServiceBrokerStore.Extensions.ValidationExtensions.ThrowIfNull(metadata, "metadata");

            var runtimeMetadata = new MetaDataDefinition
            {
                Description = metadata.Description,
                DisplayName = metadata.DisplayName
            };

            // Keys go through AddServiceElement, so repeated key names collapse into one element
            // holding the last value.
            foreach (var sk in metadata.ServiceKeyCollection)
            {
                runtimeMetadata.AddServiceElement(sk.Name, sk.Value);
            }
            return runtimeMetadata;
        }
	    #endregion
    }
}
