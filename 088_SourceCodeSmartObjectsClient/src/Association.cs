using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Xml.XPath;
using SourceCode.Serialization;
using System.Xml;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The association class.
    /// </summary>
    public class Association : BaseContainer
    {
        string _name = string.Empty;
        Guid _guid = Guid.Empty;
        string _soname = string.Empty;
        string _displayName = string.Empty;
        string _description = string.Empty;
        AssociationType _assType;
        AssociatedPropertyCollection _associatedProperties;

        /// <summary>
        /// Saved as a 64-bit value but not written to XML.
        /// </summary>
        long _version = 0;

        internal Association()
        {
            // The collection is owned by this association, so loaded properties get it as their
            // container.
            _associatedProperties = new AssociatedPropertyCollection(this);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
            internal set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets the so name.
        /// </summary>
        /// <value>The name of the so.</value>
        public string SoName
        {
            get
            {
                return _soname;
            }
            set
            {
                _soname = value;
            }
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            internal set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public AssociationType Type
        {
            get
            {
                return _assType;
            }
            internal set
            {
                _assType = value;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            internal set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return _description;
            }
            internal set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public long Version
        {
            get
            {
                return _version;
            }
            internal set
            {
                _version = value;
            }
        }

        /// <summary>
        /// Gets the associated properties.
        /// </summary>
        /// <value>The associated properties.</value>
        public AssociatedPropertyCollection AssociatedProperties
        {
            get
            {
                return _associatedProperties;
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
            get 
            {
                if (SmartObject != null)
                {
                    return SmartObject.Associations;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void SaveInstance(ArchiveX ax)
        {
            // Field order must match LoadInstance exactly; any change breaks archives written with
            // the old order.
            ax.AddString(_name);
            ax.AddString(_soname);
            // The GUID is stored as text and parsed back with new Guid in LoadInstance.
            ax.AddString(_guid.ToString());
            ax.AddInt64(_version);
            // The type is stored in lower case; LoadInstance parses it case-insensitively.
            ax.AddString(_assType.ToString().ToLowerInvariant());
            ax.AddString(_displayName);
            ax.AddString(_description);

            // The count is written as 64 bits even though the collection's count is an int.
            ax.AddInt64(_associatedProperties.Count);
            for (int i = 0; i < _associatedProperties.Count; i++)
            {
                _associatedProperties[i].SaveInstance(ax);
            }
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void LoadInstance(ArchiveX ax)
        {
            _name = ax.GetString();
            _soname = ax.GetString();
            _guid = new Guid(ax.GetString());
            _version = ax.GetInt64();
            // Parsing ignores case so the lower-case saved value maps back to the enum.
            _assType = (AssociationType)Enum.Parse(typeof(AssociationType), ax.GetString(), true);
            _displayName = ax.GetString();
            _description = ax.GetString();

            long countAssociatedProperties = ax.GetInt64();
            // Zero or a negative count adds no properties.
            if (countAssociatedProperties > 0)
            {
                for (long i = 0; i < countAssociatedProperties; i++)
                {
                    AssociatedProperty associatedProperty = new AssociatedProperty();
                    associatedProperty.LoadInstance(ax);
                    // Properties are appended, so loading into a used instance keeps the existing
                    // entries.
                    _associatedProperties.Add(associatedProperty);
                }
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("association");
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("soname", _soname);
            writer.WriteAttributeString("guid", _guid.ToString());
            // Version is not part of the XML output.
            writer.WriteAttributeString("associationtype", _assType.ToString().ToLowerInvariant());

            writer.WriteStartElement("displayname");
            writer.WriteString(_displayName);
            writer.WriteEndElement();

            writer.WriteStartElement("description");
            writer.WriteString(_description);
            writer.WriteEndElement();

            writer.WriteStartElement("properties");
            for (int i = 0; i < _associatedProperties.Count; i++)
            {
                _associatedProperties[i].WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            _name = string.Empty;
            _soname = string.Empty;
            _displayName = string.Empty;
            _description = string.Empty;

            if (_associatedProperties != null)
            {
                _associatedProperties.Dispose();
            }
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            Association newAssociation = MemberwiseClone() as Association;
            // The clone gets its own collection so its property list changes do not affect the
            // original.
            newAssociation._associatedProperties = new AssociatedPropertyCollection(newAssociation);
            foreach (AssociatedProperty associatedProperty in AssociatedProperties)
            {
                newAssociation.AssociatedProperties.Add(associatedProperty.DeepClone() as AssociatedProperty);
            }
            return newAssociation;
        }
    }
}
