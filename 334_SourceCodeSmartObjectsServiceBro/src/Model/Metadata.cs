/*
 * Holds the display name, description and named service keys attached to a model object. It is
 * filled either from an XML fragment through ReadXml or from a data row through Parse, and both
 * paths send the key XML to ReadServiceKeys. Every change to the keys ends in ReplaceServiceKeys,
 * which rebuilds the public list and the internal name-to-value lookup together so the two views
 * stay in step. AddServiceKey and RemoveServiceKey never edit the current list in place; they
 * build a new list and hand it over.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class Metadata : IEquatable<Metadata>, IBaseXmlSerializable, ICheckSum
    {
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
        public IEnumerable<ServiceKey> ServiceKeyCollection { get; private set; }
        /// <summary>
        /// Name-to-value view kept in step with ServiceKeyCollection. It stays null until
        /// ReplaceServiceKeys has run once, for example on an instance whose XML had no service
        /// element.
        /// </summary>
        internal IReadOnlyDictionary<string, string> ReadOnlyServiceKeyCollection => _readOnlyServiceKeyCollection;
        private System.Collections.ObjectModel.ReadOnlyDictionary<string, string> _readOnlyServiceKeyCollection;


        public bool Equals(Metadata other)
        {
            return other != null &&
                   DisplayName == other.DisplayName &&
                   Description == other.Description &&
                   ServiceKeyCollection.SequenceEqualWithNullCheck(other.ServiceKeyCollection);
        }

        public override bool Equals(object other)
        {
            return Equals(other as Metadata);
        }

        public int GetCheckSum()
        {
            // Unlike GetHashCode, the checksum also folds in the service keys, so it reflects key
            // changes as well as text changes.
            return 17.Hash(DisplayName)
                   .Hash(Description)
                   .CheckSumEnumerable(ServiceKeyCollection);
        }

        /// <summary>
        /// Value hash over display name and description, consistent with the comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // Service keys are left out on purpose, so instances that differ only in keys share a
            // hash code.
            return 17.Hash(DisplayName)
                   .Hash(Description);
        }

        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            // The wrapping element's name is kept so the loop below stops at its own end tag and
            // not at the end tag of an inner element.
            var endElementName = reader.Name;
            // Emptiness must be captured before ReadStartElement moves the reader on. A
            // self-closing element has no end tag, so going on to ReadEndElement would throw.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Each branch must move the reader forward. The helpers consume their element, and
            // Skip steps past unknown elements as well as whitespace or text nodes, whose Name is
            // empty, so the loop cannot stall.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "display":
                        ReadDisplay(reader);
                        break;
                    case "service":
                        ReadServiceKeys(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes the end tag that stopped the loop and leaves the reader after this element
            // for the caller.
            reader.ReadEndElement();
        }

        internal void AddServiceKey(ServiceKey serviceKey)
        {
            // Keys are matched by name, so a key without a name can be neither added nor targeted.
            if (string.IsNullOrEmpty(serviceKey.Name))
                throw new ArgumentException("serviceKey");

            // A new list is built and swapped in, so the lookup dictionary is always rebuilt
            // alongside it.
            var replacement = new List<ServiceKey>();
            if (ServiceKeyCollection != null)
            {
                var foundExisting = false;
                foreach (var item in ServiceKeyCollection)
                {
                    // Matching ignores case, so adding "Url" over an existing "URL" puts the new
                    // key in the old position. Every matching item is replaced, and if none
                    // matches the key is appended at the end.
                    if (item.Name.Equals(serviceKey.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foundExisting = true;
                        replacement.Add(serviceKey);
                    }
                    else
                    {
                        replacement.Add(item);
                    }
                }

                if (!foundExisting)
                    replacement.Add(serviceKey);
            }
            else
                replacement.Add(serviceKey);

            ReplaceServiceKeys(replacement);
        }

        /// <summary>
        /// Reads the DisplayName, Description and ServiceKeysXML columns of the current row. The
        /// last column is parsed by the same ReadServiceKeys that handles the XML service element.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            DisplayName = dataReader.GetString("DisplayName");
            Description = dataReader.GetString("Description");

            XmlHelper.FromXml(ReadServiceKeys, dataReader.GetString("ServiceKeysXML"));
        }

        internal void RemoveServiceKey(ServiceKey serviceKey)
        {
            if (string.IsNullOrEmpty(serviceKey.Name))
                throw new ArgumentException("serviceKey");

            var replacement = new List<ServiceKey>();
            if (ServiceKeyCollection != null)
            {
                foreach (var item in ServiceKeyCollection)
                {
                    // Every item whose name matches, ignoring case, is dropped. A name that isn't
                    // present still leads to a rebuild with the same items, and a null collection
                    // becomes an empty one.
                    if (!item.Name.Equals(serviceKey.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        replacement.Add(item);
                    }
                }
            }

            ReplaceServiceKeys(replacement);
        }

        internal void ReplaceServiceKeys(IEnumerable<ServiceKey> collection)
        {
            // The dictionary uses the default case-sensitive comparer, and later items overwrite
            // earlier ones. For keys a, A and a with values 1, 2 and 3, the list holds all three
            // while the lookup holds a=3 and A=2.
            var dic = new Dictionary<string, string>();
            var list = new List<ServiceKey>();
            // A null collection leaves both views empty rather than null.
            if (collection != null)
            {
                foreach (var item in collection)
                {
                    dic[item.Name] = item.Value;
                    list.Add(item);
                }
            }
            ServiceKeyCollection = list;
            _readOnlyServiceKeyCollection = new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(dic);
        }

        private void ReadDisplay(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "displayname":
                        DisplayName = reader.ReadElementString();
                        break;
                    case "description":
                        Description = reader.ReadElementString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        private void ReadServiceKeys(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            // Whatever the helper returns replaces all existing keys; nothing is merged.
            var replacement = reader.ReadCollection<ServiceKey>("key");
            ReplaceServiceKeys(replacement);
        }

        /// <summary>
        /// New instance with a copy of values from this instance
        /// </summary>
        internal Metadata Clone()
        {
            // Keys go through ReplaceServiceKeys so the copy gets its own list and lookup instead
            // of sharing this instance's.
            var result = new Metadata { DisplayName = DisplayName, Description = Description };
            result.ReplaceServiceKeys(this.ServiceKeyCollection);
            return result;
        }
    }
}
