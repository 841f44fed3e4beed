/*
 * Keeps a form's parameters in insertion order, reachable by position and by each parameter's
 * Name. It is filled from a binary archive by Load, where a count precedes the parameters written
 * by Save, or from an XML definition by FromXml, which FormInfo.Read uses for the Parameters
 * column. Adding a parameter whose name is already present throws, since KeyedCollection rejects
 * duplicate keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Represents a collection of <see cref="FormParameter"/> objects.
    /// </summary>
    [DebuggerDisplayAttribute("Count = {Count}")]
    [DebuggerTypeProxyAttribute(typeof(EnumerableDebuggerProxy))]
    public sealed class FormParameterCollection : IEnumerable<FormParameter>
    {
        #region Construction

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        internal FormParameterCollection()
        {
            this.Items = new InnerCollection();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of parameters in the <see cref="FormParameterCollection"/>.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Gets the <see cref="FormParameter"/> at the given index.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation not required")]
        public FormParameter this[int index]
        {
            // Casting to the base Collection selects its positional indexer instead of the keyed
            // lookup.
            get { return ((Collection<FormParameter>)this.Items)[index]; }
        }

        /// <summary>
        /// Gets the form parameter with the given name.
        /// </summary>
        /// <param name="name">Case-insensitive name of the <see cref="FormParameter"/> to get.</param>
        /// <returns>The <see cref="FormParameter"/> with the given name.</returns>
        public FormParameter this[string name]
        {
            // KeyedCollection throws KeyNotFoundException when no parameter has this name, so
            // Contains can be used to test first.
            get { return this.Items[name]; }
        }

        #endregion

        #region Private Properties

        private InnerCollection Items { get; set; }

        #endregion

        #region Internal Methods

        internal void Add(FormParameter item)
        {
            ThrowHelper.CheckNull("item", item);
            this.Items.Add(item);
        }

        /// <summary>
        /// Checks whether the collection contains a parameter with the given name.
        /// </summary>
        /// <param name="name">Case-insensitive name of the <see cref="FormParameter"/> to check for.</param>
        /// <returns>True if the given name exists in the collection, otherwise false.</returns>
        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation provided")]
        internal static FormParameterCollection Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);
            FormParameterCollection collection = new FormParameterCollection();
            collection.Load(ax);
            return collection;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation provided")]
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Clearing first makes Load replace, not append to, whatever the collection already
            // held.
            this.Items.Clear();
            // Runs exactly the archived count of times: a count of 3 reads three parameters, and
            // zero or a negative count reads none. Each FormParameter.Load consumes its own fields
            // in turn, so the count must match what follows in the archive.
            for (int i = ax.GetInt32(); i-- > 0; )
            {
                FormParameter item = new FormParameter();
                item.Load(ax);
                this.Items.Add(item);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation not required")]
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // This count is what Load reads back to know how many parameters follow.
            ax.AddInt32(this.Count);
            foreach (FormParameter parameter in this.Items)
            {
                parameter.Save(ax);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static FormParameterCollection FromXml(string definition)
        {
            // Null or empty input yields null rather than an empty collection; FormInfo.Parameters
            // then creates an empty collection the first time it is read.
            if (String.IsNullOrEmpty(definition))
            {
                return null;
            }

            FormParameterCollection collection = new FormParameterCollection();
            using (StringReader sr = new StringReader(definition))
            using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
            {
                // Moves to the first Parameter element anywhere in the document; when there is
                // none, the collection comes back empty.
                if (reader.ReadToFollowing("Parameter"))
                {
                    // ReadXml consumes a whole Parameter element and any other node is skipped, so
                    // the loop walks the siblings and stops at the parent's end tag or the end of
                    // input. The name match here is case-sensitive.
                    while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                    {
                        if (reader.Name.Equals("Parameter"))
                        {
                            FormParameter parameter = new FormParameter();
                            parameter.ReadXml(reader);
                            // A repeated parameter name in the XML makes this Add throw and
                            // abandons the whole parse.
                            collection.Add(parameter);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
            }
            return collection;
        }

        #endregion

        #region IEnumerable<FormParameter> Members

        /// <summary>
        /// Enables iteration through the <see cref="FormParameterCollection"/>.
        /// </summary>
        /// <returns>An IEnumerator where elements are of type <see cref="FormParameter"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public IEnumerator<FormParameter> GetEnumerator()
        {
            // Parameters are yielded in the order they were added.
            return this.Items.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion

        #region InnerCollection

        private class InnerCollection : KeyedCollection<string, FormParameter>
        {
            protected override string GetKeyForItem(FormParameter item)
            {
                // The parameter's Name is its lookup key, so it has to be set before the parameter
                // is added to the collection.
                return item.Name;
            }
        }

        #endregion
    }
}
