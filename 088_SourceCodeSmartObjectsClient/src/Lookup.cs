/*
 * Lookup ties a method of its owning SmartObject to two ordered lists of that object's properties:
 * key properties and display properties. It is filled from a binary archive by LoadInstance or
 * from an XML definition by LoadDefinition. It is written back by SaveInstance and WriteXml. Both
 * load paths resolve names through the SmartObject in Container, so Container must hold a
 * SmartObject before either is called. DeepClone() copies the method and properties with their own
 * DeepClone, while DeepClone(SmartObject) rebinds them by name to the given object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;

using SourceCode.Serialization;
using System.Xml;
using SourceCode.SmartObjects.Client.BaseClasses;


namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The Lookup class.
    /// </summary>
    public class Lookup : BaseContainer
    {
        /// <summary>
        /// A null method means no lookup: SaveInstance then writes only a null marker, and WriteXml
        /// writes an empty lookup element.
        /// </summary>
        SmartMethodBase _method;
        PropertyReferenceCollection _lookupKeyProperties;
        PropertyReferenceCollection _lookupDisplayProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="Lookup" /> class.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        internal Lookup(SmartObject smartObject)
        {
            // The container is set first so that the SmartObject property resolves during later
            // loading.
            Container = smartObject;
            // Both lists start empty; only the DeepClone methods replace them.
            _lookupDisplayProperties = new PropertyReferenceCollection();
            _lookupKeyProperties = new PropertyReferenceCollection();
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public SmartMethodBase Method
        {
            get
            {
                return _method;
            }
            internal set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Gets the lookup key properties.
        /// </summary>
        /// <value>The lookup key properties.</value>
        public PropertyReferenceCollection LookupKeyProperties
        {
            get
            {
                return _lookupKeyProperties;
            }
        }

        /// <summary>
        /// Gets the lookup display properties.
        /// </summary>
        /// <value>The lookup display properties.</value>
        public PropertyReferenceCollection LookupDisplayProperties
        {
            get
            {
                return _lookupDisplayProperties;
            }
        }

        /// <summary>
        /// Gets the smart object.
        /// </summary>
        /// <value>The smart object.</value>
        public SmartObject SmartObject
        {
            get
            {
                return Container as SmartObject;
            }
        }

        /// <summary>
        /// Gets the list of contained items. 
        /// </summary>
        /// <value>The contained list.</value>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void SaveInstance(ArchiveX ax)
        {
            // A missing method and a method with an empty name both take the null-marker branch.
            string method = (Method == null) ? string.Empty : Method.Name;

            if (string.IsNullOrEmpty(method))
            {
                // This single null string is the whole record, so any key or display properties
                // are not saved; LoadInstance sees the empty name and reads nothing further.
                ax.AddString(null);
            }
            else
            {
                int keyCount = (LookupKeyProperties == null) ? 0 : LookupKeyProperties.Count;
                int displayCount = (LookupDisplayProperties == null) ? 0 : LookupDisplayProperties.Count;

                // The order must match LoadInstance. For example, method "GetList" with key [ID]
                // and display [Name, Title] writes "GetList", 1, "ID", 2, "Name", "Title".
                ax.AddString(method);
                ax.AddInt32(keyCount);

                for (int i = 0; i < keyCount; i++)
                {
                    ax.AddString(LookupKeyProperties[i].Name);
                }

                ax.AddInt32(displayCount);

                for (int i = 0; i < displayCount; i++)
                {
                    ax.AddString(LookupDisplayProperties[i].Name);
                }
            }
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void LoadInstance(ArchiveX ax)
        {
            string lookupName = ax.GetString();

            if (!string.IsNullOrEmpty(lookupName))
            {
                // The name match is exact and case-sensitive; if no method matches, _method keeps
                // its previous value.
                foreach (SmartMethodBase smartMethod in SmartObject.AllMethods)
                {
                    if (smartMethod.Name == lookupName)
                    {
                        _method = smartMethod;
                        break;
                    }
                }

                // The counts and names are read even when no method matched, so the archive
                // position stays aligned for whatever is read next.
                int keyCount = ax.GetInt32();

                for (int i = 0; i < keyCount; i++)
                {
                    string key = ax.GetString();
                    // Names resolve through the owning object's Properties indexer, and the
                    // results are appended, so loading into a lookup that already has entries adds
                    // to them.
                    _lookupKeyProperties.Add(SmartObject.Properties[key]);
                }

                int displayCount = ax.GetInt32();

                for (int i = 0; i < displayCount; i++)
                {
                    string display = ax.GetString();
                    _lookupDisplayProperties.Add(SmartObject.Properties[display]);
                }
            }
        }

        /// <summary>
        /// Loads the definition.
        /// </summary>
        /// <param name="lookupXml">The lookup XML.</param>
        internal void LoadDefinition(XPathNavigator lookupXml)
        {
            // The expected shape is a method element with a name attribute, plus
            // key/properties/property and display/properties/property elements, each carrying a
            // name attribute.
            XPathNavigator method = lookupXml.SelectSingleNode("method") as XPathNavigator;
            XPathNodeIterator keyIterator = lookupXml.Select("key/properties/property") as XPathNodeIterator;
            XPathNodeIterator displayIterator = lookupXml.Select("display/properties/property") as XPathNodeIterator;

            // A missing method element returns early and leaves the lookup unchanged.
            if (method == null || keyIterator == null || displayIterator == null)
                return;

            string lookupName = method.GetAttribute("name", string.Empty);

            // Unlike LoadInstance, the property lists below are read even when the method name is
            // empty or matches nothing.
            if (!string.IsNullOrEmpty(lookupName))
            {
                foreach (SmartMethodBase smartMethod in SmartObject.AllMethods)
                {
                    if (smartMethod.Name == lookupName)
                    {
                        _method = smartMethod;
                        break;
                    }
                }
            }

            foreach (XPathNavigator key in keyIterator)
            {
                string propertyName = key.GetAttribute("name", string.Empty);
                // An element without a name attribute gives an empty string, which is still passed
                // to the Properties indexer.
                _lookupKeyProperties.Add(SmartObject.Properties[propertyName]);
            }

            foreach (XPathNavigator display in displayIterator)
            {
                string propertyName = display.GetAttribute("name", string.Empty);
                _lookupDisplayProperties.Add(SmartObject.Properties[propertyName]);
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("lookup");

            // With no method the lookup element stays empty, and LoadDefinition then returns
            // without reading anything.
            if (_method != null)
            {
                writer.WriteStartElement("method");
                writer.WriteAttributeString("name", _method.Name);
                // The type is written in lower case, matching how the association code in this
                // program writes its enum values.
                writer.WriteAttributeString("type", _method.Type.ToString().ToLowerInvariant());
                writer.WriteEndElement();

                writer.WriteStartElement("key");
                writer.WriteStartElement("properties");

                // Key properties are written before display properties, each wrapped in
                // key/properties or display/properties as LoadDefinition expects.
                foreach (SmartProperty keyProperty in _lookupKeyProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", keyProperty.Name);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("display");
                writer.WriteStartElement("properties");

                foreach (SmartProperty displayProperty in _lookupDisplayProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", displayProperty.Name);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {

        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // MemberwiseClone shares the collection references, so both lists are replaced with
            // new collections before filling; otherwise additions to the clone would also change
            // the original.
            Lookup newLookup = MemberwiseClone() as Lookup;
            newLookup._lookupDisplayProperties = new PropertyReferenceCollection();
            foreach (SmartProperty displayProperty in LookupDisplayProperties)
            {
                // Entries come from each property's own DeepClone rather than from an object's
                // Properties, unlike DeepClone(SmartObject) below.
                newLookup.LookupDisplayProperties.Add(displayProperty.DeepClone() as SmartProperty);
            }
            newLookup._lookupKeyProperties = new PropertyReferenceCollection();
            foreach (SmartProperty keyProperty in LookupKeyProperties)
            {
                newLookup.LookupKeyProperties.Add(keyProperty.DeepClone() as SmartProperty);
            }
            if (Method != null)
            {
                // The method is cloned the same way, so the clone's method is not taken from any
                // SmartObject's method list.
                newLookup._method = Method.DeepClone() as SmartMethodBase;
            }
            return newLookup;
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        internal Lookup DeepClone(SmartObject smartObject)
        {
            Lookup newLookup = MemberwiseClone() as Lookup;
            // The clone is rebound to the target object, and each entry is looked up there by
            // name, so the target must expose properties and a method with the same names as the
            // original.
            newLookup.Container = smartObject;
            newLookup._lookupDisplayProperties = new PropertyReferenceCollection();
            foreach (SmartProperty displayProperty in LookupDisplayProperties)
            {
                newLookup.LookupDisplayProperties.Add(smartObject.Properties[displayProperty.Name]);
            }
            newLookup._lookupKeyProperties = new PropertyReferenceCollection();
            foreach (SmartProperty keyProperty in LookupKeyProperties)
            {
                newLookup.LookupKeyProperties.Add(smartObject.Properties[keyProperty.Name]);
            }
            if (Method != null)
            {
                // The method is looked up by name on the target object rather than cloned, so the
                // lookup points at that object's own method.
                newLookup._method = smartObject.GetMethod(Method.Name);
            }
            return newLookup;
        }
    }
}
