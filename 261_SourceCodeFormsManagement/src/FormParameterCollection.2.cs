/*
 * Holds a form's parameters in insertion order and finds them by position or by Name. The
 * collection is filled either from an ArchiveX stream (Load or Create, paired with Save) or from
 * an XML definition through FromXml; FormInfo.Read uses FromXml for the Parameters column. Only
 * internal code can add items.
 */
namespace SourceCode.Forms.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of form parameters.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FormParameterCollection : IEnumerable<FormParameter>
    {
        #region Classes
        
        /// <summary>
        /// Keys items on Name with the default string comparer, so lookups are case-sensitive. A
        /// second parameter with an existing name makes Add throw an ArgumentException.
        /// </summary>
        private class InnerCollection : KeyedCollection<string, FormParameter>
        {
            protected override string GetKeyForItem(FormParameter item)
            {
                return item.Name;
            }
        }

        #endregion Classes

        #region Construction

        internal FormParameterCollection()
        {
            Items = new InnerCollection();
        }

        #endregion Construction

        #region Properties (Public)

        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public FormParameter this[int index]
        {
            get
            {
                // Throws an ArgumentOutOfRangeException when the index is outside 0 to Count - 1.
                return Items[index];
            }
        }

        public FormParameter this[string name]
        {
            get
            {
                // A missing name throws a KeyNotFoundException rather than returning null; call
                // Contains first when the name may be absent.
                return Items[name];
            }
        }

        #endregion Properties (Public)

        #region Properties (Private)

        private InnerCollection Items
        {
            get;
            set;
        }

        #endregion Properties (Private)

        #region Methods

        internal void Add(FormParameter item)
        {
            ThrowHelper.CheckNull("item", item);

            Items.Add(item);
        }

        public bool Contains(string name)
        {
            return Items.Contains(name);
        }
        
        internal static FormParameterCollection Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);

            // Builds an empty collection and fills it from the archive; the returned object is not
            // linked to any form.
            FormParameterCollection result = new FormParameterCollection();
            result.Load(ax);
            return result;
        }

        /// <summary>
        /// Clears the current items first, so a reload replaces them instead of appending. It then
        /// reads an Int32 count followed by that many parameter records. A duplicate name in the
        /// stream throws partway through and leaves the collection partly filled.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Items.Clear();

            int count = ax.GetInt32();

            for (int i = 0; i < count; i++)
            {
                FormParameter item = new FormParameter();
                item.Load(ax);

                Items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The count goes first because Load relies on it to know how many parameter records
            // follow.
            ax.AddInt32(this.Count);

            foreach (FormParameter item in this.Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, for null or empty input. FormInfo.Read assigns
        /// the result to its _parameters field, and FormInfo.Parameters creates an empty collection
        /// when that field is null, so callers of Parameters still get an object.
        /// </summary>
        internal static FormParameterCollection FromXml(string definition)
        {
            if (string.IsNullOrEmpty(definition))
            {
                return null;
            }

            #region Parameter Collection

            FormParameterCollection result = new FormParameterCollection();

            using (StringReader stringReader = new StringReader(definition))
            {
                using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
                {
                    // Position the xml reader on the collection item
                    if (xmlReader.ReadToFollowing("Parameter"))
                    {
                        // Read collection items
                        while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None)
                        {
                            // Reads each Parameter element and skips any other sibling node.
                            // Example: <Parameters><Parameter
                            // ID="..."/><Parameter>...</Parameter></Parameters> gives two items,
                            // and the loop stops at </Parameters>.
                            if (xmlReader.Name.Equals("Parameter"))
                            {
                                FormParameter item = new FormParameter();
                                item.ReadXml(xmlReader);
                                result.Add(item);
                            }
                            else
                            {
                                xmlReader.Skip();
                            }
                        }
                    }
                }
            }

            #endregion Parameter Collection

            return result;
        }

        public IEnumerator<FormParameter> GetEnumerator()
        {
            // Yields parameters in the order they were added.
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion Methods
    }
}
