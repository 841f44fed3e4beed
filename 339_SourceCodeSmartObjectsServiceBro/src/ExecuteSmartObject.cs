using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBroker
{
	internal class ExecuteSmartObject
	{
		#region Private Members

		private long _version;
		private bool? _isCustomSmartObject;
		private string _displayname = string.Empty;
		private Guid _guid = Guid.NewGuid();
		private string _name = string.Empty;
		private BrokerMethod _method = new BrokerMethod();
		private BrokerPropertyCollection _properties = new BrokerPropertyCollection();
		private string _xml = string.Empty;
		private IList<SmartObjectType> _smoTypes = new List<SmartObjectType>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the SmartObject class.
		/// </summary>
		internal ExecuteSmartObject()
		{
		}

		/// <summary>
		/// A protected constructor to create a deep duplicate of the supplied instance object.
		/// </summary>
		/// <param name="progenitor">The instance from which to construct this new instance of a SmartObject.</param>
		protected ExecuteSmartObject(ExecuteSmartObject progenitor)
		{
			if (progenitor == null)
			{
				throw new ArgumentNullException("progenitor");
			}
			// Name, guid and version are copied as values, but the type list is shared with the
			// progenitor, while method and properties are cloned.
			_guid = progenitor._guid;
			_name = progenitor._name;
			_displayname = progenitor._displayname;
			_version = progenitor._version;
			_xml = progenitor._xml;
			// The cached custom flag is not copied, so the clone works it out again from the
			// shared type list.
			_smoTypes = progenitor._smoTypes;
			_method = progenitor._method.DeepClone();
			_properties = progenitor._properties.DeepClone();
		}

		public ExecuteSmartObject(string smartObjectDefinition)
		{
			FromXml(smartObjectDefinition);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the SmartObject's display name, used for a friendlier representation of the SmartObject.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return _displayname;
			}
			set
			{
				_displayname = value;
			}
		}

		/// <summary>
		/// Gets or sets the Guid of the smartobject.
		/// </summary>
		public Guid Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		/// <summary>
		/// Gets or sets the SmartObject method.
		/// </summary>
		public BrokerMethod Method
		{
			get
			{
				return _method;
			}
			set
			{
				_method = value;
			}
		}

		/// <summary>
		/// Gets or sets the Name property of the SmartObject.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the Properties collection that this SmartObject references.
		/// </summary>
		public BrokerPropertyCollection Properties
		{
			get
			{
				return _properties;
			}
			set
			{
				_properties = value;
			}
		}

		/// <summary>
		/// Gets or sets the Version property of the SmartObject.
		/// </summary>
		public long Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		/// <summary>
		/// Gets the full XML definition of the smartobject.
		/// </summary>
		internal string Xml
		{
			get
			{
				return _xml;
			}
		}

		/// <summary>
		/// Gets the SmartObject types collection.
		/// </summary>
		public IEnumerable<SmartObjectType> SmoTypes
		{
			get
			{
				return _smoTypes;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the smartobject definition represented by this instance is a 'custom smartobject'.
		/// </summary>
		public bool IsCustomSmartObject
		{
			get
			{
				// Computed once on first read and then cached; types added later do not change the
				// answer.
				if (!_isCustomSmartObject.HasValue)
				{
					foreach (SmartObjectType type in _smoTypes)
					{
						if (_isCustomSmartObject.HasValue)
						{
							break;
						}
						// Any System, OutOfBoxReport or Internal type makes the object non-custom;
						// an empty type list counts as custom.
						if (type == SmartObjectType.System || type == SmartObjectType.OutOfBoxReport || type == SmartObjectType.Internal)
						{
							_isCustomSmartObject = false;
						}
					}
					if (!_isCustomSmartObject.HasValue)
					{
						_isCustomSmartObject = true;
					}
				}
				return _isCustomSmartObject.Value;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Duplicates this instance.
		/// </summary>
		/// <returns></returns>
		internal ExecuteSmartObject DeepClone()
		{
			return new ExecuteSmartObject(this);
		}

		/// <summary>
		/// Extracts all SmartObject properties from a supplied string.
		/// </summary>
		/// <param name="xml"></param>
		internal void FromXml(string xml)
		{
			using (var sr = new StringReader(xml))
			{
				// A null resolver stops the reader from fetching external entities or DTDs while
				// parsing the definition.
				using (XmlReader reader = new XmlTextReader(sr) { XmlResolver = null })
				{
					//Read to the current smartobject node
					if (reader.ReadToFollowing("smartobjectroot"))
					{
						ReadXml(reader);
					}
				}
			}
			// The raw text is stored even when ReadXml threw nothing useful, so Xml and the parsed
			// fields can differ.
			_xml = xml;
		}

		/// <summary>
		/// Extracts a SmartObject from the supplied XML
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			string attributeName;
			if (reader.HasAttributes)
			{
				// Move to the first attribute
				reader.MoveToFirstAttribute();
				do
				{
					attributeName = reader.Name;
					switch (attributeName)
					{
						case "guid":
							Guid = new Guid(reader.Value);
							break;
						case "name":
							Name = reader.Value;
							break;
						case "version":
							// Invariant culture keeps the version parse the same on every server
							// locale; a non-numeric value throws FormatException.
							Version = long.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
					}
				} while (reader.MoveToNextAttribute());

				// Move back to the element after reading all the attributes
				reader.MoveToElement();
			}

			//check if this is an empty object?
			if (reader.IsEmptyElement)
			{
				// Move past the start of the smartclass node	and return
				reader.ReadStartElement();
				return;
			}

			// Move past the start of the smartobject node
			reader.ReadStartElement();

			string nodeName;
			// Each branch must advance the reader, else this loop never ends; unknown elements are
			// skipped for that reason.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				nodeName = reader.Name;
				switch (nodeName)
				{
					case "metadata":
						if (reader.IsEmptyElement)
						{
							reader.ReadStartElement();
						}
						else
						{
							// Move past the start of the metadata node
							reader.ReadStartElement();
							while (reader.NodeType != XmlNodeType.EndElement)
							{
								nodeName = reader.Name;
								if (nodeName == "display")
								{
									if (reader.IsEmptyElement)
									{
										reader.ReadStartElement();
									}
									else
									{
										// Move past the start of the display node
										reader.ReadStartElement();
										while (reader.NodeType != XmlNodeType.EndElement)
										{
											nodeName = reader.Name;
											if (nodeName == "displayname")
											{
												// ReadElementString consumes the whole element, so
												// the loop moves on without a separate skip.
												DisplayName = reader.ReadElementString();
											}
											else
											{
												reader.Skip();
											}
										}
										// Move past the end of the display node
										reader.ReadEndElement();
									}
								}
								else
								{
									reader.Skip();
								}
							}
							// Move past the end of the metadata node
							reader.ReadEndElement();
						}
						break;
					// Properties are read through the collection, which clears itself first, so a
					// second properties element replaces the first.
					case "properties":
						if (_properties == null)
						{
							_properties = new BrokerPropertyCollection();
						}

						_properties.ReadXml(reader);
						break;
					case "methods":
						if (reader.IsEmptyElement)
						{
							reader.ReadStartElement();
						}
						else
						{
							// Move past the start of the methods node
							reader.ReadStartElement();
							while (reader.NodeType != XmlNodeType.EndElement)
							{
								nodeName = reader.Name;
								if (nodeName == "method")
								{
									if (_method == null)
									{
										_method = new BrokerMethod();
									}
									// Every method element is read into the same instance, so with
									// several the later ones overwrite the earlier.
									_method.ReadXml(reader);
								}
								else
								{
									reader.Skip();
								}
							}
							// Move past the end of the methods node
							reader.ReadEndElement();
						}
						break;
					case "types":
						if (reader.IsEmptyElement)
						{
							reader.ReadStartElement();
						}
						else
						{
							// Move past the start of the types node
							reader.ReadStartElement();
							while (reader.NodeType != XmlNodeType.EndElement)
							{
								nodeName = reader.Name;
								if (nodeName == "type")
								{
									if (reader.HasAttributes)
									{
										// Move to the first attribute
										reader.MoveToFirstAttribute();
										do
										{
											nodeName = reader.Name;
											if (nodeName == "name")
											{
												// The type name is matched to the enum ignoring
												// case; an unknown name throws ArgumentException.
												this._smoTypes.Add((SmartObjectType)Enum.Parse(typeof(SmartObjectType), reader.Value, true));
											}
										} while (reader.MoveToNextAttribute());
									}
									reader.MoveToElement();
									reader.Skip();
								}
								else
								{
									reader.Skip();
								}
							}
							// Move past the end of the types node
							reader.ReadEndElement();
						}
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Move past the end of the smartclass node
			reader.ReadEndElement();
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Returns the Name of the SmartObject.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}
		#endregion
	}
}
