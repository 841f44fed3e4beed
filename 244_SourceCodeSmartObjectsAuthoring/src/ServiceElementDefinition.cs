/*
 * Models one named setting of a MetaDataDefinition. It is read from and written to a key element
 * whose content is either text or a child element kept as markup. The collection keeps one item
 * per name by replacing any existing item on Add, and reads or writes all keys inside a service
 * element.
 */
#pragma warning disable 1591 // Disables missing XML comment warnings, remove to enable.

#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;

#endregion

namespace SourceCode.SmartObjects.Authoring
{
    public class ServiceElementDefinition : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        /// <summary>
        /// Empty string by default, replaced by text or markup read from XML.
        /// </summary>
        string _value;

        #region Construction

        internal ServiceElementDefinition()
        {
            IsPublicCreatable = false;
            _value = string.Empty;
        }

        /// <summary>
        /// Returns at once if already disposed; otherwise drops the value before the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            _value = null;

            base.Dispose(disposing);
        }

        #endregion

        #region MetadataServicaElement Members


        public string Value
        {
            get { return _value; }
            set
            {
                OnNotifyPropertyChanged("Value", ref _value, value);
            }
        }

        public MetaDataDefinition Metadata
        {
            get { return Container as MetaDataDefinition; }
        }

        /// <summary>
        /// Same as assigning Value, including its change notification.
        /// </summary>
        public void SetValue(string value)
        {
            Value = value;
        }

        #endregion

        #region IPersistableObject Members


        /// <summary>
        /// The sibling list: the owning metadata's ServiceElements, or null without such an owner.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.ServiceElements;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Clears the modified flag after the Value setter runs.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Value"))
            {
                Value = content.GetPropertyAsString("Value");
            }

            SetModified(false);
        }

        /// <summary>
        /// An empty Value is not stored, so loading leaves the default empty string in place.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(_value))
            {
                content.SetProperty("Value", _value);
            }

            SetModified(false);
        }

        /// <summary>
        /// Name comes from the attribute before the start tag is consumed. Text content becomes
        /// Value as it is, while a child element is kept as its outer markup string. An empty key
        /// is skipped and Value stays as it was.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            Name = reader.GetAttribute("name");

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("key");

                if (reader.NodeType == System.Xml.XmlNodeType.Text)
                {
                    Value = reader.ReadString();
                }
                else if (reader.IsStartElement())
                {
                    Value = reader.ReadOuterXml();
                }

                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }
        }

        public override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("key");
            writer.WriteAttributeString("name", Name);
            // Value is written as escaped text content, whether it came from text or from markup.
            writer.WriteValue(Value);
            writer.WriteEndElement();
        }
        #endregion
    }

    public class ServiceElementDefinitionCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<MetaDataDefinition, ServiceElementDefinition>
    {
        #region IPersistableObjectCollection Members

        internal ServiceElementDefinitionCollection(MetaDataDefinition metadDataDefinition)
            : base(metadDataDefinition)
        {
        }

        private ServiceElementDefinitionCollection()
            : base(null)
        {
        }

        public int GetIndexByName(string name)
        {
            return GetItemIndexByName(name);
        }

        /// <summary>
        /// Keeps names unique by first removing any item with the same name. The new item then goes
        /// to the end, so adding a over [a, b] leaves [b, a].
        /// </summary>
        internal int Add(ServiceElementDefinition item)
        {
            int index = GetItemIndexByName(item.Name);
            if (index != -1)
            {
                this.RemoveAt(index);
            }
            return base.Add(item);
        }

        internal void Remove(ServiceElementDefinition serviceElement)
        {
            base.Remove(serviceElement);
        }

        /// <summary>
        /// These go straight to InnerList, bypassing the base Add/Remove and the name replacement
        /// in Add.
        /// </summary>
        internal void AddSilent(ServiceElementDefinition element)
        {
            InnerList.Add(element);
        }
        internal void RemoveSilent(ServiceElementDefinition element)
        {
            InnerList.Remove(element);
        }

        /// <summary>
        /// Items must sit inside a service element whose children are key elements.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            ReadCollection("service", "key", reader);
        }

        private void ReadCollection(string colName, string itemName, System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement(colName))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();

                    // A first child that is an empty element with no attributes is skipped instead
                    // of looped over.
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // If item.ReadXml leaves the reader at the same line and position, it
                            // made no progress and the loop would never end, so it throws.
                            int piStartLineNumber = reader.LinePosition;
                            int lStartLineNumber = reader.LineNumber;
                            ServiceElementDefinition item = new ServiceElementDefinition();
                            Add(item);
                            item.ReadXml(reader);
                            if (piStartLineNumber == reader.LinePosition && lStartLineNumber == reader.LineNumber)
                            {
                                throw new Exception(String.Format("Error intenal loop: {0}", GetItemType().ToString()));
                            }
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Writes every item inside one service element, in list order.
        /// </summary>
        public override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("service");

            foreach (ServiceElementDefinition item in InnerList)
            {
                item.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
