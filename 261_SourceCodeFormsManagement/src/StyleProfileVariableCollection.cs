/*
 * Keeps style profile variables in a KeyedCollection indexed by variable name, using the default
 * case-sensitive string comparer. The collection is filled either from a count-prefixed list in a
 * binary archive (Load, paired with Save) or by scanning Parameter elements in an XML definition
 * (FromXml). Adding two variables with the same name throws ArgumentException from the underlying
 * collection.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of <see cref="StyleProfileVariable"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class StyleProfileVariableCollection : IEnumerable<StyleProfileVariable>
    {
        internal StyleProfileVariableCollection()
        {
            this.Items = new InnerCollection();
        }

        /// <summary>
        /// Gets the number of variables in the current collection.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Returns the variable at the specified zero-based index.
        /// </summary>
        /// <param name="index">The index of the variable to return.</param>
        /// <returns>The <see cref="StyleProfileVariable"/> at the specified index, or Null if it could not be found.</returns>
        public StyleProfileVariable this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Returns the variable with the specific name.
        /// </summary>
        /// <param name="name">The name of the variable to return.</param>
        /// <returns>The <see cref="StyleProfileVariable"/> with the specified name.</returns>
        public StyleProfileVariable this[string name]
        {
            // An unknown name makes the keyed collection throw KeyNotFoundException, so check
            // Contains first when the name may be absent.
            get { return this.Items[name]; }
        }

        private InnerCollection Items { get; set; }

        internal void Add(StyleProfileVariable item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        /// <summary>
        /// This builds an empty collection and fills it from the archive through Load.
        /// </summary>
        internal static StyleProfileVariableCollection Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);

            var result = new StyleProfileVariableCollection();
            result.Load(ax);
            return result;
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // Clearing first makes a reload replace the contents rather than append to them.
            this.Items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                StyleProfileVariable item = new StyleProfileVariable();
                item.Load(ax);
                this.Items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The count prefix tells Load how many variables to read back before the next archive
            // field.
            ax.AddInt32(this.Count);
            foreach (StyleProfileVariable item in this.Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// Null or empty text yields null, while well-formed text without any Parameter element
        /// yields an empty collection.
        /// </summary>
        internal static StyleProfileVariableCollection FromXml(string definition)
        {
            if (string.IsNullOrEmpty(definition))
            {
                return null;
            }

            var variables = new StyleProfileVariableCollection();

            using (StringReader sr = new StringReader(definition))
            using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
            {
                // This positions the reader on the first Parameter element at any depth. If there
                // is none, the loop is skipped.
                if (reader.ReadToFollowing("Parameter"))
                {
                    // This walks the siblings of the first Parameter until their parent's end tag
                    // or the end of input. For example, a Parameters element holding two Parameter
                    // children yields two variables and stops at the closing Parameters tag.
                    while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                    {
                        if (reader.Name.Equals("Parameter"))
                        {
                            var variable = new StyleProfileVariable();
                            // ReadXml leaves the reader just past this element's end tag, on the
                            // next sibling.
                            variable.ReadXml(reader);
                            variables.Add(variable);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
            }

            return variables;
        }

        #region IEnumerable<StyleProfileVariable> Members
        public IEnumerator<StyleProfileVariable> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        private class InnerCollection : KeyedCollection<string, StyleProfileVariable>
        {
            /// <summary>
            /// Name is the key. A variable whose Name is null is stored but cannot be found by
            /// name.
            /// </summary>
            protected override string GetKeyForItem(StyleProfileVariable item)
            {
                return item.Name;
            }
        }
    }
}
