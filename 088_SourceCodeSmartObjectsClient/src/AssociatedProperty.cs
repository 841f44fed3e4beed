using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The associated property class.
    /// </summary>
    public class AssociatedProperty : BaseContainer
    {
        /// <summary>
        /// Name and target name start empty so saving and writing XML never meet a null from a
        /// fresh instance.
        /// </summary>
        string _name = string.Empty;
        string _mapTo = string.Empty;

        internal AssociatedProperty()
        {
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
        /// Gets the MAP to.
        /// </summary>
        /// <value>The map to.</value>
        public string MapTo
        {
            get
            {
                return _mapTo;
            }
            internal set
            {
                _mapTo = value;
            }
        }

        /// <summary>
        /// Gets the association.
        /// </summary>
        /// <value>The association.</value>
        public Association Association
        {
            get
            {
                return Container as Association;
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
                // Without an owning association there is no sibling list.
                if (Association != null)
                {
                    return Association.AssociatedProperties;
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
            return _name;
        }
 
        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void SaveInstance(ArchiveX ax)
        {
            // Read order in LoadInstance must match: name, then map-to.
            ax.AddString(_name);
            ax.AddString(_mapTo);
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void LoadInstance(ArchiveX ax)
        {
            _name = ax.GetString();
            _mapTo = ax.GetString();
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("mapto", _mapTo);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            _name = string.Empty;
            _mapTo = string.Empty;
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // A shallow copy is enough, since only strings are held; the copy keeps the original
            // container until a new collection adopts it.
            return MemberwiseClone() as AssociatedProperty;
        }
    }
}
