/*
 * Stores properties keyed by name and offers typed getters and setters over their string values,
 * plus archive and XML conversion. Two lookup rules coexist. The indexer, the Add overloads and
 * the typed Get and Set methods built on the indexer use the collection's case-sensitive key
 * comparison. GetDisplayValue, GetNameValue, SetDisplayValue, SetNameValue, the four-argument Set
 * and Get scan the items ignoring case. So a property named Width is found by
 * GetDisplayValue("width") but not by this["width"], and Set("width", "x") adds a second property.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class PropertyCollection : KeyedCollection<String, Property>
    {
        #region Constructors

        public PropertyCollection()
        { }

        #endregion

        #region Indexers

        /// <summary>
        /// Returns null for a missing name rather than throwing as the base indexer would.
        /// Assigning to a missing name adds a property, and assigning null to an existing one keeps
        /// the property with a null value instead of removing it.
        /// </summary>
        public new String this[String name]
        {
            get
            {
                return Contains(name) ? base[name].Value : null;
            }
            set
            {
                if (Contains(name))
                {
                    base[name].Value = value;
                }
                else
                {
                    Add(new Property(name, value));
                }
            }
        }

        #endregion
        #region  Add Methods

        /// <summary>
        /// Unlike the indexer, these Add overloads throw ArgumentException when the name is already
        /// present. Boolean values are stored as True or False, and Guids in their default
        /// hyphenated form.
        /// </summary>
        public void Add(String name, Boolean value)
        {
            Property pr = new Property(name, value.ToString());
            Add(pr);
        }

        public void Add(String name, Guid value)
        {
            Property pr = new Property(name, value.ToString());
            Add(pr);
        }

        public void Add(String name, Int32 value)
        {
            Property pr = new Property(name, value.ToString(CultureInfo.InvariantCulture));
            Add(pr);
        }

        public void Add(String name, String value)
        {
            Property pr = new Property(name, value);
            Add(pr);
        }
        #endregion
        #region Get Value Type Methods

        /// <summary>
        /// The stored text is lower-cased before XmlConvert.ToBoolean, so True becomes true and
        /// parses. Text that is still not a boolean, such as yes, throws FormatException rather
        /// than returning defaultValue, which is used only when the value is missing or empty.
        /// </summary>
        public Boolean GetBoolean(String name, Boolean defaultValue)
        {
            return !String.IsNullOrEmpty(this[name]) ? XmlConvert.ToBoolean(this[name].ToLowerInvariant()) : defaultValue;
        }

        /// <summary>
        /// Missing, empty or unparsable values, such as 12px, fall back to defaultValue.
        /// </summary>
        public Int32 GetInt32(String name, Int32 defaultValue)
        {
            Int32 result;
            return Int32.TryParse(this[name], out result) ? result : defaultValue;
        }

        public Guid GetGuid(String name, Guid defaultValue)
        {
            Guid result;
            return GuidHelper.TryParse(this[name], out result) ? result : defaultValue;
        }

        /// <summary>
        /// An empty stored value is returned as it is; defaultValue applies only when the property
        /// is missing or holds null.
        /// </summary>
        public String GetString(String name, String defaultValue)
        {
            return this[name] ?? defaultValue;
        }

        public String GetDisplayValue(String name)
        {
            // The name is found without regard to case.
            Int32 index = GetItemIndexByName(name);
            return index != -1 ? base[index].DisplayValue : null;
        }

        public String GetNameValue(String name)
        {
            Int32 index = GetItemIndexByName(name);
            return index != -1 ? base[index].NameValue : null;
        }

        #endregion
        #region Set Property Methods

        public void Set(String name, Boolean value)
        {
            this[name] = value.ToString();
        }

        public void Set(String name, Guid value)
        {
            this[name] = value.ToString();
        }

        public void Set(String name, Int32 value)
        {
            this[name] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void Set(String name, String value)
        {
            this[name] = value;
        }

        /// <summary>
        /// A null display value is ignored, but an empty one is stored. When no property matches,
        /// one is added with an empty value and an empty name value.
        /// </summary>
        public void SetDisplayValue(String name, String displayValue)
        {
            if (displayValue != null)
            {
                Int32 index = GetItemIndexByName(name);
                if (index != -1)
                {
                    base[index].DisplayValue = displayValue;
                }
                else
                {
                    Add(new Property(name, String.Empty, String.Empty, displayValue));
                }
            }
        }

        /// <summary>
        /// Unlike SetDisplayValue, this ignores an empty name value as well as null.
        /// </summary>
        public void SetNameValue(String name, String nameValue)
        {
            if (!String.IsNullOrEmpty(nameValue))
            {
                Int32 index = GetItemIndexByName(name);
                if (index != -1)
                {
                    base[index].NameValue = nameValue;
                }
                else
                {
                    Add(new Property(name, String.Empty, nameValue, String.Empty));
                }
            }
        }

        /// <summary>
        /// A null value removes the matching property, if there is one. Otherwise the existing
        /// property's value, name value and display value are all overwritten, so passing null for
        /// either of the last two clears it.
        /// </summary>
        public void Set(String name, String value, String nameValue, String displayValue)
        {
            Int32 index = GetItemIndexByName(name);
            if (value != null)
            {
                if (index != -1)
                {
                    Property prop = base[index];
                    prop.Value = value;
                    prop.NameValue = nameValue;
                    prop.DisplayValue = displayValue;
                }
                else
                {
                    Add(new Property(name, value, nameValue, displayValue));
                }
            }
            else
            {
                if (index != -1)
                {
                    RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the index of the first item whose name matches ignoring case,
        /// or -1 when none does.
        /// </summary>
        private Int32 GetItemIndexByName(String name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (base[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion
        #region Methods (Internal)

        /// <summary>
        /// Writes the count and then each property's archive data in collection order.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ax.AddInt32(Count);
            foreach (Property item in Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// With writeCollectionNode the items are wrapped in a Properties element; without it the
        /// Property elements are written as siblings with no common parent.
        /// </summary>
        public String ToXml(Boolean writeCollectionNode = true)
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                if (writeCollectionNode)
                {
                    writer.WriteStartElement(Property.COLLECTION_NODE_NAME);
                }

                WriteXml(writer);

                if (writeCollectionNode)
                {
                    writer.WriteEndElement();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null for a null or empty string, and an empty collection when there is no
        /// Property element. Reading starts at the first Property element anywhere in the text, so
        /// the input may or may not be wrapped in Properties. It stops at the first end tag at that
        /// level or at the end of input, and a repeated name throws ArgumentException from Add.
        /// </summary>
        internal static PropertyCollection FromXml(String definition)
        {
            if (String.IsNullOrEmpty(definition))
            {
                return null;
            }

            PropertyCollection result = new PropertyCollection();

            using (StringReader sr = new StringReader(definition))
            using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
            {
                if (reader.ReadToFollowing(Property.ITEM_NODE_NAME))
                {
                    while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                    {
                        if (reader.Name.Equals(Property.ITEM_NODE_NAME))
                        {
                            Property item = new Property();
                            item.ReadXml(reader);
                            result.Add(item);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Expects the reader on the collection element, clears existing items, and reads its
        /// Property children while skipping any others.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Clear();

            Boolean isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Property.ITEM_NODE_NAME))
                {
                    Property item = new Property();
                    item.ReadXml(reader);
                    Add(item);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Serialize items to xml.
        /// </summary>
        /// <param name="writer"></param>
        /// <remarks>Items will be serialized as separate &lt;Property&gt; elements i.e. not in the context of a &lt;Properties&gt; element.</remarks>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            foreach (Property item in this)
            {
                writer.WriteStartElement(Property.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Properties are keyed by Name using the collection's default, case-sensitive comparison.
        /// </summary>
        protected override String GetKeyForItem(Property item)
        {
            return item.Name;
        }

        /// <summary>
        /// Returns the first property whose name matches ignoring case, or null, whereas the base
        /// indexer throws for a missing key.
        /// </summary>
        internal Property Get(String name)
        {
            foreach (Property item in this)
            {
                if (String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        #endregion
    }
}
