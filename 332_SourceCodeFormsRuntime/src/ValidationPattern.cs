#region Using Directives

using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.MessageBus;
using SourceCode.Forms.Data;
using SourceCode.Serialization;
using SourceCode.Helpers;

#endregion

namespace SourceCode.Forms.Runtime {
    /// <summary>
    /// Represents a named pattern used to validate values, with its message and example.
    /// </summary>
    sealed class ValidationPattern {
        #region Fields

        Guid _guid = Guid.Empty;
        string _name = null;
        string _pattern = null;
        string _message = null;
        string _example = null;
        /// <summary>
        /// Stored and written as a plain integer; nothing here gives its bits any meaning.
        /// </summary>
        int _flags = 0;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationPattern"/> class for deserialization.
        /// </summary>
        internal ValidationPattern() { }

        #region Properties

        /// <summary>
        /// Gets the Guid of this instance.
        /// </summary>
        /// <value>The Guid of this instance.</value>
        internal Guid Guid
            => _guid;

        internal string Name
            => _name;

        internal string Pattern
            => _pattern;

        internal string Message
            => _message;

        internal string Example
            => _example;

        internal int Flags
            => _flags;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes the contents of this instance to the specified <see cref="ArchiveX"/>.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> to save the contents of this
        /// instance to.</param>
        internal void Save(ArchiveX ax) {
            // Unlike the other Save methods, this one has no null check on ax. Field order must
            // match whatever reads the archive.
            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddString(_pattern);
            ax.AddString(_message);
            ax.AddString(_example);
            ax.AddInt32(_flags);
        }

        /// <summary>
        /// Reads in and converts the corresponding object graph from the specified
        /// <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to deserialize from.</param>
        internal void ReadXml(XmlReader reader) {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader), SR.GetString("ErrorArgumentNull", nameof(reader)));

            // Only ID is taken from attributes; every other value is read from a child element.
            if (reader.HasAttributes) {
                reader.MoveToFirstAttribute();
                do {
                    switch (reader.Name) {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) {
                return;
            }

            // Each case consumes its element. Values are null until an element appears, and
            // element order does not matter.
            while (reader.NodeType != XmlNodeType.EndElement) {
                switch (reader.Name) {
                    case "Name":
                        _name = reader.ReadElementString();
                        break;
                    case "Message":
                        _message = reader.ReadElementString();
                        break;
                    case "Pattern":
                        _pattern = reader.ReadElementString();
                        break;
                    case "Example":
                        _example = reader.ReadElementString();
                        break;
                    case "Flags":
                        // Throws if the content is not a valid integer.
                        _flags = reader.ReadElementContentAsInt();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Converts the current state of this instance to the equivalent Xml
        /// representation and writes in the specified <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to serialize this instance to.</param>
        internal void WriteXml(XmlWriter writer) {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer), SR.GetString("ErrorArgumentNull", nameof(writer)));

            // The ID attribute has to come before the child elements below.
            writer.WriteAttributeString("ID", Guid.ToString());

            // Null strings are left out entirely so they read back as null. An empty string still
            // writes an element and reads back as empty.
            if (Name != null) 
                writer.WriteElementString("Name", Name);

            if (Message != null)
                writer.WriteElementString("Message", Message);

            if (Pattern != null)
                writer.WriteElementString("Pattern", Pattern);

            if (Example != null)
                writer.WriteElementString("Example", Example);

            // Always written. int.ToString uses the current culture, while ReadXml parses with Xml
            // rules.
            writer.WriteElementString("Flags", Flags.ToString());
        }

        /// <summary>
        /// Populate a collection of <see cref="ValidationPattern"/> instances from
        /// the specified <see cref="IDataReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <returns>
        /// A new collection of <see cref="ValidationPattern"/> instances populated
        /// with data from the specified <paramref name="reader"/>.
        /// </returns>
        internal static ValidationPatternCollection Read(IDataReader reader) {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            int ordID = reader.GetOrdinal("ID");
            int ordName = reader.GetOrdinal("Name");
            int ordPattern = reader.GetOrdinal("Pattern");
            int ordMessage = reader.GetOrdinal("Message");
            int ordExample = reader.GetOrdinal("Example");
            int ordFlags = reader.GetOrdinal("Flags");
            var result = new ValidationPatternCollection();

            // Null columns keep their defaults: Guid.Empty, null strings and zero flags.
            while (reader.Read()) {
                var item = new ValidationPattern();

                if (!reader.IsDBNull(ordID)) 
                    item._guid = reader.GetGuid(ordID);
                if (!reader.IsDBNull(ordName)) 
                    item._name = reader.GetString(ordName);
                if (!reader.IsDBNull(ordPattern)) 
                    item._pattern = reader.GetString(ordPattern);
                if (!reader.IsDBNull(ordMessage)) 
                    item._message = reader.GetString(ordMessage);
                if (!reader.IsDBNull(ordExample)) 
                    item._example = reader.GetString(ordExample);
                if (!reader.IsDBNull(ordFlags)) 
                    item._flags = reader.GetInt32(ordFlags);

                // A plain collection, so duplicate IDs are allowed here.
                result.Add(item);
            }

            return result;
        }

        #endregion Methods
    }
}
