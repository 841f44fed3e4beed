/*
 * Holds the field mappings owned by an IPCEventItem. Mappings can be found by Guid, and the whole
 * collection can be deep-copied under a new parent. It can also answer whether a data or XML field
 * is already used as a mapping's source, or as its destination for a given direction. GetAsK2Field
 * flattens every mapping into one list field of string sub-lists, so the mappings can be carried
 * as a single K2Field.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Common.IPC;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Design.IPC
{
    public class IPCFieldMappingCollection : PersistableObjectCollectionBase<IPCEventItem, IPCFieldMapping>
    {
        public IPCFieldMappingCollection(IPCEventItem parent) : base(parent) {
        }

        /// <summary>
        /// Linear scan by Guid. The getter returns null when no mapping matches. The setter
        /// replaces the first match in place and leaves the collection unchanged when there is
        /// none.
        /// </summary>
        public IPCFieldMapping this[Guid guid] {
            get {
                for (int i = 0; i < InnerList.Count; i++) {
                    IPCFieldMapping item = this[i];
                    if (item.Guid.Equals(guid)) {
                        return item;
                    }
                }
                return null;
            }
            set {
                for (int i = 0; i < InnerList.Count; i++) {
                    if (this[i].Guid.Equals(guid)) {
                        InnerList[i] = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reports -1 (not found) for every name; within this class, mappings are looked up by Guid
        /// instead.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            return -1;
        }

        public IPCFieldMappingCollection Clone(IPCEventItem parent)
        {
            IPCFieldMappingCollection clone = new IPCFieldMappingCollection(parent);
            // Each mapping is cloned individually, and the copies belong to a collection whose
            // parent is the argument, not this collection's parent.
            foreach (IPCFieldMapping item in this) {
                clone.Add(item.Clone<IPCFieldMapping>());
            }
            return clone;
        }

        /// <summary>
        /// Only DataFieldPart and XmlFieldPart are checked. A null field, any other part type, or a
        /// collection without a parent gives false.
        /// </summary>
        public bool HasSourceField(K2FieldPart field)
        {
            if (field == null)
                return false;
            if (field is DataFieldPart == false && field is XmlFieldPart == false)
                return false;
            if (Parent == null)
                return false;
            if (field is DataFieldPart) {
                return HasSourceDataField(field as DataFieldPart);
            }
            else {
                return HasSourceXmlField(field as XmlFieldPart);
            }
        }

        private bool HasSourceDataField(K2FieldPart field)
        {
            foreach (IPCFieldMapping item in InnerList) {
                // Names are compared with string Equals, so the match is case-sensitive, and
                // mappings whose source is an XML part are skipped.
                if (item.SourceFieldName is DataFieldPart && ((DataFieldPart)item.SourceFieldName).DataFieldName.Equals(((DataFieldPart)field).DataFieldName))
                    return true;
            }
            return false;
        }

        private bool HasSourceXmlField(K2FieldPart field)
        {
            foreach (IPCFieldMapping item in InnerList) {
                if (item.SourceFieldName is XmlFieldPart && ((XmlFieldPart)item.SourceFieldName).XmlFieldName.Equals(((XmlFieldPart)field).XmlFieldName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike HasSourceField, there is no parent check. A mapping counts only if its
        /// DataDirection equals the requested direction, so a matching destination with another
        /// direction returns false.
        /// </summary>
        public bool HasDestinationField(K2FieldPart field, DataDirections direction)
        {
            if (field == null)
                return false;
            if (field is DataFieldPart == false && field is XmlFieldPart == false)
                return false;
            if (field is DataFieldPart) {
                return HasDestinationDataField(field as DataFieldPart, direction);
            }
            else {
                return HasDestinationXmlfield(field as XmlFieldPart, direction);
            }
        }

        private bool HasDestinationDataField(K2FieldPart field, DataDirections direction)
        {
            foreach (IPCFieldMapping item in InnerList) {
                if (item.DataDirection == direction && item.DestinationFieldName is DataFieldPart && ((DataFieldPart)item.DestinationFieldName).DataFieldName.Equals(((DataFieldPart)field).DataFieldName))
                    return true;
            }
            return false;
        }

        private bool HasDestinationXmlfield(K2FieldPart field, DataDirections direction)
        {
            foreach (IPCFieldMapping item in InnerList) {
                // Same test as for data fields, comparing XmlFieldName with case-sensitive Equals.
                if (item.DataDirection == direction && item.DestinationFieldName is XmlFieldPart && ((XmlFieldPart)item.DestinationFieldName).XmlFieldName.Equals(((XmlFieldPart)field).XmlFieldName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a string list field with ListType.Replace, owned by the parent item. Each mapping
        /// becomes one sub-list of five parts in fixed order: direction name, source field name,
        /// source field type name, destination field name and destination value.
        /// </summary>
        internal K2Field GetAsK2Field()
        {
            K2Field field = new K2Field(Parent);
            field.IsList = true;
            field.ListType = ListType.Replace;
            field.ValueType = typeof(String);
            foreach (IPCFieldMapping item in InnerList) {
                // Sub-fields are created without a parent; only the outer list field is tied to
                // the owning item.
                K2Field subField = new K2Field();
                subField.IsList = true;
                subField.ValueType = typeof(String);
                // Enum.GetName returns null for a value that is not a defined member, so an
                // undefined direction or field type adds a null part.
                subField.Parts.Add(Enum.GetName(typeof(DataDirections), item.DataDirection));
                subField.Parts.Add(IPCFieldMapping.GetFieldName(item.SourceFieldName));
                subField.Parts.Add(Enum.GetName(typeof(BindFieldTypes), item.SourceFieldType));
                subField.Parts.Add(IPCFieldMapping.GetFieldName(item.DestinationFieldName));
                subField.Parts.Add((K2FieldPart)item.DestinationFieldValue);
                field.Parts.Add(subField);
            }
            return field;
        }
    }
}
