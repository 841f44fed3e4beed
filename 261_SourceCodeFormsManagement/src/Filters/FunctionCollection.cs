/*
 * Exposes a read-only list of Function objects that can be looked up by position, Guid or name,
 * backed by a collection keyed on both. Only internal code adds items, either one at a time or
 * through Load. Load replaces the contents with a count-prefixed run of functions read from an
 * archive, and Save writes the same layout back, so the two must stay in step. ToXml wraps the
 * per-function output of WriteXml in a Functions element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FunctionCollection : IEnumerable<Function>
    {
        /// <summary>
        /// Keys each function both by its Guid and by its Name.
        /// </summary>
        class InnerCollection : DualKeyedCollection<Guid, String, Function>
        {
            protected override Guid GetPrimaryKeyForItem(Function item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Guid;
            }

            protected override String GetSecondaryKeyForItem(Function item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }

        internal FunctionCollection(FunctionExplorer explorer)
        {
            Explorer = explorer;
            Items = new InnerCollection();
        }
        internal FunctionExplorer Explorer { get; private set; }
        InnerCollection Items { get; set; }

        public Int32 Count
        {
            get { return Items.Count; }
        }
        public Function this[Int32 index]
        {
            get { return Items[index]; }
        }
        public Function this[Guid guid]
        {
            get { return Items[guid]; }
        }
        public Function this[String name]
        {
            get { return Items[name]; }
        }

        internal void Add(Function item)
        {
            ThrowHelper.CheckNull("item", item);
            Items.Add(item);
        }
        internal Boolean Contains(Guid guid)
        {
            return Items.Contains(guid);
        }
        public Boolean Contains(String name)
        {
            return Items.Contains(name);
        }
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Cleared first, so loading replaces rather than appends.
            Items.Clear();
            // The archive holds the function count, then that many functions, each read by
            // Function.Create.
            Int32 functionCount = ax.GetInt32();
            for (Int32 i = 0; i < functionCount; i++)
            {
                Items.Add(Function.Create(ax));
            }
        }
        internal void Save(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Same layout that Load reads: the count first, then each function in enumeration
            // order.
            ax.AddInt32(Count);
            foreach (var function in this)
            {
                function.Save(ax);
            }
        }
        public String ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("Functions");
                WriteXml(writer);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);
            // With no functions the writer gets nothing, so ToXml returns just an empty Functions
            // element.
            if (Count > 0)
            {
                foreach (var function in this)
                {
                    // Null items are skipped in the XML output.
                    if (function != null)
                    {
                        writer.WriteStartElement("Function");
                        function.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
            }
        }
        #region IEnumerable<Function> Members

        public IEnumerator<Function> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion // IEnumerable<Function> Members

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion // IEnumerable Members
    }
}
