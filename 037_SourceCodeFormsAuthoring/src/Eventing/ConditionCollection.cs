/*
 * Holds a handler's conditions in order and moves them to and from XML, writing one Condition
 * element per item. The wrapper element is written by the caller and consumed by ReadXml. Items
 * can be looked up by their Guid string.
 */
using System;
using System.Xml;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Authoring.Eventing
{
    public sealed class ConditionCollection : BaseCollection<Handler, Condition>
    {
        internal ConditionCollection(Handler parent) : base(parent) { }

        /// <summary>
        /// The condition is added before any flags are copied, because Handler is resolved through
        /// the condition's container. When a Handler exists, the new condition takes its inherited,
        /// reference and enabled flags; when its Event also exists, it takes the event's instance
        /// and subform Guids.
        /// </summary>
        public Condition Add(LogicalExpression expression)
        {
            var condition = new Condition();
            base.Add(condition);
            condition.Expressions.Add(expression);
            if (condition.Handler != null)
            {
                condition.IsInherited = condition.Handler.IsInherited;
                condition.IsReference = condition.Handler.IsReference;
                condition.IsEnabled = condition.Handler.IsEnabled;
                if (condition.Handler.Event != null)
                {
                    condition.InstanceGuid = condition.Handler.Event.InstanceGuid;
                    condition.SubFormGuid = condition.Handler.Event.SubFormGuid;
                }
            }
            return condition;
        }

        public override void Remove(Condition item)
        {
            base.Remove(item);
        }

        public override int Add(Condition item)
        {
            return base.Add(item);
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Existing items are dropped first, so reading replaces the list instead of appending
            // to it.
            this.Clear();
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) return;

            // Each Condition.ReadXml consumes its own end tag, so the first end element met here
            // belongs to the wrapper.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Condition.ITEM_NODE_NAME))
                {
                    var condition = new Condition();
                    condition.ReadXml(reader);
                    base.Add(condition);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            foreach (Condition condition in this)
            {
                writer.WriteStartElement(Condition.ITEM_NODE_NAME);
                condition.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < base.Count; i++)
            {
                // Compares against the Guid's default hyphenated string, ignoring case, so an
                // upper-case hyphenated Guid matches but a braced form does not. Returns the first
                // match, or -1 when nothing matches.
                if (base[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
