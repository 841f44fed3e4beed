/*
 * Holds a SmartObject's metadata: a display name, a description, a collection of named service
 * elements and an optional association. GetMetaData reads XML that carries values, while
 * GetMetadataExtend reads the extended form and keeps only element names. Both add to the existing
 * collection rather than replacing it. The state is written out as XmlElement trees, as a string
 * by ToXml, through an XmlWriter by WriteXml, and to an ArchiveX by SaveInstance, which
 * LoadInstance reads in the same order. Clone round-trips through ToXml and LoadDefinition, while
 * DeepClone copies fields and clones each element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.IO;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public class MetaData : BaseContainer
	{
		#region Members

		private string _displayName = String.Empty;
		private string _description = String.Empty;
        /// <summary>
        /// Null means no association. Only WriteXml emits it, and only when it is set.
        /// </summary>
        private string _association = null;
		private ServiceElementCollection _serviceElements;
		
		#endregion

		#region Internal Properties
        internal string Association
        {
            get { return _association; }
            set { _association = value; }
        }
		#endregion

		#region Constructors
		/// <summary>
		/// MetaData Constructor
		/// </summary>
		internal MetaData()
		{
			_serviceElements = new ServiceElementCollection(this);
		}
		#endregion

		#region Properties
		public string DisplayName
		{
			get{return _displayName;}
            internal set { _displayName = value; }
		}
		public string Description
		{
			get{return _description;}
            internal set { _description = value; }
		}
		public ServiceElementCollection ServiceElements
		{
			get{return _serviceElements;}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Because MetaData is a derived class from BaseContainer, it is required to override ContainedList for all MetaData objects.
		/// </summary>
		protected internal override System.Collections.IEnumerable ContainedList
		{
			get { return null; }
		}
		/// <summary>
		/// Returns the DisplayName of the SmartObject's MetaData
		/// </summary>
		public override string ToString()
		{
			return _displayName;
		}
		#endregion

		#region Methods
		/// <summary>
		/// AddServiceElement(string name, string value) adds a custom 'key' from the metadata service
		/// </summary>
		/// <param name="name">Name of the 'key'</param>
		/// <param name="value">Value of the 'key'</param>
		public void AddServiceElement(string name, string value)
		{
			ServiceElement serviceElement = new ServiceElement();
			serviceElement.Name = name;
			serviceElement.Value = value;
			_serviceElements.Add(serviceElement);
		}
		/// <summary>
		/// RemoveServiceElement(ServiceElement serviceElement) removes a service element
		/// </summary>
		public void RemoveServiceElement(ServiceElement serviceElement)
		{
			// Removes only when an element with that name exists and this exact instance is in the
			// collection; otherwise nothing changes.
			if (_serviceElements.GetIndexByName(serviceElement.Name) != -1)
			{
				if (_serviceElements.Contains(serviceElement))
				{
					_serviceElements.Remove(serviceElement);
				}
			}
		}
		/// <summary>
		/// GetMetaData(XmlNode metaData) reads an XMLNode and extracts the metalayer and places it into the object.
		/// </summary>
		/// <param name="metaData">XmlNode of the metalayer</param>
		public void GetMetaData(XmlNode metaData)
		{
			if (metaData != null)
			{
				// Both display/displayname and display/description must exist under the node, or
				// the InnerText access throws.
				_displayName = metaData.SelectSingleNode("./display/displayname").InnerText;
				_description = metaData.SelectSingleNode("./display/description").InnerText;
				if (metaData.ChildNodes.Count > 0)
				{
					// In this overload each child of service becomes an element named by its local
					// name with its text as value, so <service><owner>x</owner></service> gives
					// owner = x.
					XmlNode svcNode = metaData.SelectSingleNode("./service");
					if (svcNode != null)
					{
						if (svcNode.ChildNodes.Count > 0)
						{
							foreach (XmlNode svcElementNode in svcNode.ChildNodes)
							{
								try
								{
									ServiceElement svcElement = new ServiceElement();
									svcElement.Name = svcElementNode.LocalName;
									svcElement.Value = svcElementNode.InnerText;
									_serviceElements.Add(svcElement);
								}
								catch(ArgumentException argEx)
								{
									// An ArgumentException raised while adding is rethrown with
									// the resource message, formatted with the node's local name
									// and the original message. Any other exception is rethrown as
									// a plain Exception carrying only its message.
									throw new ArgumentException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorElementWithNameExists, svcElementNode.LocalName, argEx.Message));
								}
								catch(Exception ex)
								{
									throw new Exception(ex.Message);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// GetMetaData(XPathNavigator metaData) reads an XPathNavigator and extracts the metalayer and places it into the object.
		/// </summary>
		/// <param name="metaData">XPathNavigator of the metalayer</param>
		public void GetMetaData(XPathNavigator metaData)
		{
			if (metaData != null)
			{
				_displayName = metaData.SelectSingleNode("display/displayname").Value;
				_description = metaData.SelectSingleNode("display/description").Value;
                // Unlike the XmlNode overload, this one reads only key children. It takes the name
                // from their name attribute and the value as InnerXml, which is the layout
                // GetAsXmlElement writes.
                XPathNavigator service = metaData.SelectSingleNode("service");
                if (service != null && service.HasChildren)
                {
                    foreach (XPathNavigator child in service.Select("key"))
                    {
                        try
                        {
                            ServiceElement svcElement = new ServiceElement();
                            svcElement.Name = child.GetAttribute("name", String.Empty);
                            svcElement.Value = child.InnerXml;
                            _serviceElements.Add(svcElement);
                        }
                        catch (ArgumentException argEx)
                        {
                            throw new ArgumentException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorElementWithNameExists, child.SelectSingleNode("propertyattribute").GetAttribute("name", String.Empty), argEx.Message));
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                }
			}
		}
		/// <summary>
		/// GetMetadataExtend(XmlNode metaData) reads the extended metalayer from an XmlNode and places it into the object.
		/// </summary>
		/// <param name="metaData">XmlNode of the extended metalayer</param>
		public void GetMetadataExtend(XmlNode metaData)
		{
			if (metaData != null)
			{
				_displayName = metaData.SelectSingleNode("./display/displayname").InnerText;
				_description = metaData.SelectSingleNode("./display/description").InnerText;
				if (metaData.ChildNodes.Count > 0)
				{
                    XmlNode svcNode = metaData.SelectSingleNode("./service");
					if (svcNode != null)
					{
						if (svcNode.ChildNodes.Count > 0)
						{
							foreach (XmlNode svcElementNode in svcNode.ChildNodes)
							{
								try
								{
									ServiceElement svcElement = new ServiceElement();
									// Each child of service must carry a name attribute, and the
									// stored value is always empty.
									svcElement.Name = svcElementNode.Attributes["name"].Value;
									svcElement.Value = String.Empty;
									_serviceElements.Add(svcElement);
								}
								catch(ArgumentException argEx)
								{
									throw new ArgumentException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorItemAlreadyExists, svcElementNode.SelectSingleNode("./propertyattribute").Attributes["name"].Value, argEx.Message));
								}
								catch(Exception ex)
								{
									throw new Exception(ex.Message);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// GetMetadataExtend(XPathNavigator metaData) reads the extended metalayer from an XPathNavigator and places it into the object.
		/// </summary>
		/// <param name="metaData">XPathNavigator of the extended metalayer</param>
		public void GetMetadataExtend(XPathNavigator metaData)
		{
			if (metaData != null)
			{
				_displayName = metaData.SelectSingleNode("display/displayname").Value;
				_description = metaData.SelectSingleNode("display/description").Value;
                XPathNavigator service = metaData.SelectSingleNode("service");
                if (service != null && service.HasChildren)
                {
                    // Every child element of service is read for its name attribute, whatever the
                    // element is called.
                    foreach (XPathNavigator child in service.Select("*"))
                    {
                        try
                        {
                            ServiceElement svcElement = new ServiceElement();
                            svcElement.Name = child.GetAttribute("name", String.Empty);
                            svcElement.Value = String.Empty;
                            _serviceElements.Add(svcElement);
                        }
                        catch (ArgumentException argEx)
                        {
                            throw new ArgumentException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorElementWithNameExists, child.SelectSingleNode("propertyattribute").GetAttribute("name", String.Empty), argEx.Message));
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                }
			}
		}
		/// <summary>
		/// Returns a deep clone of the current metadata object
		/// </summary>
		public MetaData Clone()
		{
			// ToXml does not write Association, so the clone's Association stays null.
			MetaData metaData = new MetaData();
			metaData.LoadDefinition(this.ToXml());
			return metaData;
		}
		/// <summary>
		/// Builds the key form that GetMetaData(XPathNavigator) reads. The service element is left
		/// out entirely when the collection is empty.
		/// </summary>
		public XmlElement GetAsXmlElement(XmlDocument doc)
		{
			XmlElement retVal = doc.CreateElement("metadata");

			XmlElement display = doc.CreateElement("display");
			XmlElement displayName = doc.CreateElement("displayname");
			displayName.InnerText = _displayName;
			display.AppendChild(displayName);

			XmlElement description = doc.CreateElement("description");
			if (_description != String.Empty)
			{
				// The description is written as text, as in the extended form.
				description.InnerText = _description;
			}
			display.AppendChild(description);

			retVal.AppendChild(display);

			if (_serviceElements.Count > 0)
			{
				XmlElement service = doc.CreateElement("service");
				foreach (ServiceElement sElement in _serviceElements)
				{
					XmlElement element = doc.CreateElement("key");
					element.SetAttribute("name", sElement.Name);
					// The value is inserted as markup, matching the way GetMetaData reads key
					// values back with InnerXml.
					element.InnerXml = sElement.Value;
					service.AppendChild(element);
				}
				retVal.AppendChild(service);
			}
			return retVal;
		}
		/// <summary>
		/// Each element becomes a propertyattribute with a name attribute and its value as text.
		/// GetMetadataExtend reads back only the names.
		/// </summary>
		public XmlElement GetAsXmlElementExtend(XmlDocument doc)
		{
			XmlElement retVal = doc.CreateElement("metadata");

			XmlElement display = doc.CreateElement("display");
			XmlElement displayName = doc.CreateElement("displayname");
			displayName.InnerText = _displayName;
			display.AppendChild(displayName);

			XmlElement description = doc.CreateElement("description");
			if (_description != String.Empty)
			{
				description.InnerText = _description;
			}
			display.AppendChild(description);

			retVal.AppendChild(display);

			if (_serviceElements.Count > 0)
			{
				XmlElement service = doc.CreateElement("service");
				foreach (ServiceElement sElement in _serviceElements)
				{
					XmlElement element = doc.CreateElement("propertyattribute");
					element.SetAttribute("name", sElement.Name);
					element.InnerText = sElement.Value;
					service.AppendChild(element);
				}
				retVal.AppendChild(service);
			}
			return retVal;
		}
		/// <summary>
		/// Unlike GetAsXmlElement, this always writes the service element, even when empty, and the
		/// result has no XML declaration.
		/// </summary>
		public string ToXml()
		{
			XmlWriterSettings s = new XmlWriterSettings();
			s.OmitXmlDeclaration = true;
			StringBuilder builder = new StringBuilder();
			XmlWriter xmlWriter = XmlWriter.Create(builder, s);
			//Write metadata information (When CaseSensitive, then element names must be ascii lower case).
			xmlWriter.WriteStartElement("metadata");

			xmlWriter.WriteStartElement("display");
			xmlWriter.WriteStartElement("displayname");
			xmlWriter.WriteString(_displayName);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("description");
			xmlWriter.WriteString(_description);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("service");

			foreach (ServiceElement element in _serviceElements)
			{
				xmlWriter.WriteStartElement("key");
				xmlWriter.WriteAttributeString("name", element.Name);
				// WriteString escapes the value, and LoadDefinition reads it back unescaped.
				xmlWriter.WriteString(element.Value);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
			xmlWriter.Flush();

			return builder.ToString();
		}
		/// <summary>
		/// Returns empty only when the collection is null; a name that is not present throws.
		/// </summary>
		internal string GetServiceElementAsString(string name)
		{
			if(_serviceElements != null)
			{
				if (_serviceElements.GetIndexByName(name) != -1)
				{
					return _serviceElements[name].ToString();
				}
				else
				{
					throw new Exception(SourceCode.SmartObjects.Client.Properties.Resources.ErrorItemAlreadyExists);
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Expects a metadata root containing display/displayname and display/description. Each
		/// service/key entry is appended to the existing elements, with the key's text as its
		/// value.
		/// </summary>
		internal void LoadDefinition(string xmlDefinition)
		{
			XPathDocument xpdoc = new XPathDocument(new StringReader(xmlDefinition));
			XPathNavigator xpn = xpdoc.CreateNavigator().SelectSingleNode("metadata");
			_displayName = xpn.SelectSingleNode("display/displayname").Value;
			_description = xpn.SelectSingleNode("display/description").Value;
			foreach (XPathNavigator nav in xpn.Select("service/key"))
			{
				ServiceElement serviceElement = new ServiceElement();
				serviceElement.Name = nav.GetAttribute("name", string.Empty);
				serviceElement.Value = nav.Value;
				ServiceElements.Add(serviceElement);
			}
		}
		/// <summary>
		/// Writes the display name, the description, the Int64 count, then each element's name and
		/// value. LoadInstance reads in this same order, so changing one requires changing the
		/// other.
		/// </summary>
		internal void SaveInstance(SourceCode.Serialization.ArchiveX ax)
		{
			ax.AddString(_displayName);
			ax.AddString(_description);
			ax.AddInt64(_serviceElements.Count);
			if (_serviceElements.Count > 0)
			{
				for (int i = 0; i < _serviceElements.Count; i++)
				{
					_serviceElements[i].SaveInstance(ax);
				}
			}
		}
		/// <summary>
		/// Loaded elements are appended, so loading into a populated object keeps its old elements.
		/// </summary>
		internal void LoadInstance(SourceCode.Serialization.ArchiveX ax)
		{
			_displayName = ax.GetString();
			_description = ax.GetString();
			long count = ax.GetInt64();

			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					ServiceElement sElem = new ServiceElement();
					sElem.LoadInstance(ax);
					this.ServiceElements.Add(sElem);
				}
			}
		}
        /// <summary>
        /// Writes the same shape as ToXml, plus an associations/association element when
        /// Association is set. ServiceElement.WriteXml writes each element as a key entry.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("metadata");
            writer.WriteStartElement("display");
            writer.WriteStartElement("displayname");
            writer.WriteString(_displayName);
            writer.WriteEndElement(); //displayname
            writer.WriteStartElement("description");
            writer.WriteString(_description);
            writer.WriteEndElement(); //description
            writer.WriteEndElement(); //display

            writer.WriteStartElement("service");
            for (int i = 0; i < _serviceElements.Count; i++)
            {
                _serviceElements[i].WriteXml(writer);
            }
            writer.WriteEndElement(); //service
            if (this._association != null)
            {
                writer.WriteStartElement("associations");
                writer.WriteStartElement("association");
                writer.WriteString(this._association);
                writer.WriteEndElement(); //association
                writer.WriteEndElement(); //associations
            }
            writer.WriteEndElement(); //metadata
        }
		#endregion

		#region Internal Methods
		/// <summary>
		/// The copy shares this object's service element collection.
		/// </summary>
		internal MetaData ShallowClone()
		{
			return base.MemberwiseClone() as MetaData;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Resets the strings and disposes the collection, but keeps the reference to that
		/// collection.
		/// </summary>
		public override void Dispose()
		{
			this._displayName = string.Empty;
			this._description = string.Empty;
			this._association = null;
			if (this._serviceElements != null)
			{
				this._serviceElements.Dispose();
			}
		}
		#endregion

		#region IDeepClone Members

		/// <summary>
		/// The shallow copy gets its own collection filled with clones of each element, so changing
		/// the clone's elements leaves the original's as they were.
		/// </summary>
		public override object DeepClone()
		{
			MetaData retVal = this.ShallowClone();
			retVal._serviceElements = new ServiceElementCollection(retVal);
			foreach (ServiceElement element in this.ServiceElements)
				retVal.ServiceElements.Add((ServiceElement)element.DeepClone());

			return retVal;
		}

		#endregion
	}
}
