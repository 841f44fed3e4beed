/*
 * Models workflow data fields as name-value strings and copies them to and from the client API's
 * field dictionary. FromApi merges visible API fields into this collection, matching names
 * case-insensitively and adding any that are missing; ToApi writes each value back into the
 * dictionary, converted to that field's declared type.
 */
using System.Xml.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using AutoMapper;
using SourceCode.Client;
using SourceCode.Client.Workflow;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "DataField", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [DataContract(Name = "DataField", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class DataField
    {
        #region Properties
        [XmlElement(ElementName = "Name", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Written as the element's text content instead of a child element, while the data
        /// contract still names it Value.
        /// </summary>
        [XmlText]
        [DataMember(Name = "Value")]
        public string Value { get; set; }
        #endregion
    }

    [XmlRoot(ElementName = "DataFieldCollection", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [CollectionDataContract(Name = "DataFieldCollection", ItemName = "DataField", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class DataFieldCollection : Collection<DataField>
    {
        /// <summary>
        /// Update the values of the DataFields from a dictionary from the API
        /// </summary>
        /// <param name="dataFields"></param>
        internal void FromApi(IDictionary<string, IDataField> dataFields)
        {
            foreach (IDataField current in dataFields.Values)
            {
                // Null and hidden fields are skipped, so a hidden field is never added here and an
                // entry already present for it keeps its old value.
                if (current == null || current.IsHidden)
                {
                    continue;
                }

                // Matching ignores case, so an existing entry named amount is updated by an API
                // field named Amount instead of gaining a duplicate.
                DataField field = this.FirstOrDefault(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, current.Name));
                if (field == null)
                {
                    field = new DataField { Name = current.Name };
                    Add(field);
                }
                field.Value = K2Convert.ToString(current.Value);
            }
        }

        /// <summary>
        /// Update the values of a dictionary from the DataFields on this collection
        /// </summary>
        /// <param name="dataFields"></param>
        internal void ToApi(IDictionary<string, IDataField> dataFields)
        {
            foreach (DataField field in this)
            {
                if (field == null)
                {
                    continue;
                }

                // This lookup uses the dictionary's own key comparer, not the case-insensitive
                // match FromApi applies.
                if (dataFields.TryGetValue(field.Name, out IDataField ditem))
                {
                    ditem.Value = K2Convert.FromString(field.Value, ditem.Type);
                }
                else
                {
                    // An unknown name throws here, after earlier fields in the loop have already
                    // been written into the dictionary.
                    throw new InvalidOperationException(string.Format(Properties.Resources.DataFieldNotFound, field.Name));
                }
            }
        }
    }
}
