/*
 * Holds a function's parameters in insertion order, reachable by index or by name. Create builds
 * one from an archive holding a count followed by that many parameters. There are two XML forms.
 * ToXml returns a standalone Parameters fragment, or an empty string when there are no parameters,
 * while WriteXml writes Parameter elements into a writer the caller has already positioned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FunctionParameterCollection : IEnumerable<FunctionParameter>
    {
        /// <summary>
        /// KeyedCollection keys each parameter by Name using the default, case-sensitive string
        /// comparison, so adding a second parameter with the same name throws ArgumentException.
        /// </summary>
        class InnerCollection : KeyedCollection<String, FunctionParameter>
        {
            protected override String GetKeyForItem(FunctionParameter item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }

        internal FunctionParameterCollection()
        {
            Items = new InnerCollection();
        }
        private InnerCollection Items { get; set; }

        public Int32 Count
        {
            get { return Items.Count; }
        }
        public FunctionParameter this[Int32 index]
        {
            get { return Items[index]; }
        }
        public FunctionParameter this[String name]
        {
            // Throws KeyNotFoundException when no parameter has that name.
            get { return Items[name]; }
        }

        public void Add(FunctionParameter item)
        {
            ThrowHelper.CheckNull("item", item);
            Items.Add(item);
        }
        public bool Contains(String name)
        {
            return Items.Contains(name);
        }
        public void Clear()
        {
            Items.Clear();
        }
        public void Remove(String name)
        {
            // A name that is not in the collection is ignored.
            Items.Remove(name);
        }
        internal static FunctionParameterCollection Create(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            FunctionParameterCollection parameters = new FunctionParameterCollection();
            parameters.Load(ax);
            return parameters;
        }
        void Load(SourceCode.Serialization.ArchiveX ax)
        {
            // Cleared first so a load replaces rather than appends. Items go through Add, so the
            // null check and name keying apply to loaded parameters too.
            Items.Clear();
            Int32 parameterCount = ax.GetInt32();
            for (Int32 i = 0; i < parameterCount; i++)
            {
                Add(FunctionParameter.Create(ax));
            }
        }
        internal String ToXml()
        {
            StringBuilder sb = new StringBuilder();
            // With no parameters the result is an empty string, not an empty Parameters element.
            if (Count > 0)
            {
                using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
                {
                    writer.WriteStartElement("Parameters");
                    foreach (var p in this)
                    {
                        if (p != null)
                        {
                            writer.WriteStartElement("Parameter");
                            // Same fields in the same order as FunctionParameter.WriteXml, here
                            // inside a Parameters root element.
                            writer.WriteAttributeString("Type", p.Type.ToString());
                            writer.WriteElementString("Name", p.Name);
                            if (!String.IsNullOrEmpty(p.DisplayName))
                                writer.WriteElementString("DisplayName", p.DisplayName);
                            if (!String.IsNullOrEmpty(p.Description))
                                writer.WriteElementString("Description", p.Description);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes only the Parameter elements; the caller opens and closes any enclosing element.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            foreach (var parameter in this)
            {
                if (parameter != null)
                {
                    writer.WriteStartElement("Parameter");
                    parameter.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        #region IEnumerable<FunctionParameter> Members

        public IEnumerator<FunctionParameter> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion // IEnumerable<FunctionParameter> Members

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion // IEnumerable Members
    }
}
