#region Using directives

using System;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

#endregion

namespace SourceCode.Forms.Authoring.Eventing
{
    /// <summary>
    /// A collection of handlers.
    /// </summary>
    public sealed class HandlerCollection : BaseCollection<HandlerParent, Handler>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HandlerCollection"/> class.
        /// </summary>
        internal HandlerCollection(HandlerParent parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Creates and adds a handler to the collection.
        /// </summary>
        /// <returns>the newly added handler.</returns>
        public Handler Add()
        {
            // The handler is added before the parent's flags are read, since Event is known only
            // once the handler has a container.
            Handler handler = new Handler();
            this.Add(handler);

            // If the new handler is being added to the root event also enable as appropriate
            if (handler.Event != null)
            {
                // A new handler takes its inherited, reference and enabled state from its event,
                // so a handler added under a disabled or inherited event matches it.
                handler.IsInherited = handler.Event.IsInherited;
                handler.IsReference = handler.Event.IsReference;
                handler.IsEnabled = handler.Event.IsEnabled;
            }

            return handler;
        }

        /// <summary>
        /// Loads this instance from specified Xml stream.
        /// </summary>
        /// <remarks>The method advances the reader to the end of element. This may consume virtual elements, but XmlReader cannot change states in that case.</remarks>
        /// <param name="reader">An <see cref="XmlReader"/> object that is used as the source for the Xml data.</param>
        /// <exception cref="ArgumentNullException">If the <paramref name="reader"/> parameter is a null reference.</exception>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Reading replaces the whole collection; existing handlers are dropped first.
            this.Clear();

            // Read child nodes
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;

            // Stops at the first end tag; each Handler.ReadXml consumes its own end tag, so this
            // is the collection's own.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Only Handler elements are read, compared by case-sensitive name; all other nodes
                // are skipped.
                if (reader.Name.Equals(Handler.ITEM_NODE_NAME))
                {
                    Handler handler = new Handler();
                    handler.ReadXml(reader);
                    this.Add(handler);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Saves this instance to the specified Xml stream.
        /// </summary>
        /// <param name="writer">An <see cref="XmlWriter"/> object that is used as the destination for the Xml data.</param>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            // Only the item elements are written; the caller writes the enclosing collection
            // element.
            foreach (Handler handler in this)
            {
                writer.WriteStartElement(Handler.ITEM_NODE_NAME);
                handler.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #region Helper methods

        /// <summary>
        /// Gets the index of the item with the specified name.
        /// </summary>
        /// <param name="name">Guid of the element to retrieve index for.</param>
        /// <returns>Index of the item, or -1 if the item was not found.</returns>
        protected override int GetItemIndexByName(string name)
        {
            // Items are found by Guid text, ignoring case; the first match wins, and -1 means
            // none.
            for (int x = 0; x < this.Count; x++)
                if (this[x].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return x;
            return -1;
        }

        #endregion

    }
}
