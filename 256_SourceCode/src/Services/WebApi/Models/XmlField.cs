/*
 * XML field model whose Value holds the field's XML as text; the collection's ToApi writes each
 * entry into the workflow XML field of the same name, giving it a factory that parses that text
 * anew on each read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Client.Workflow;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "XmlField", Namespace = Namespaces.WorklistItem)]
    [DataContract(Name = "XmlField", Namespace = Namespaces.WorklistItem)]
    public class XmlField
    {
        [XmlElement(ElementName = "Name", Namespace = Namespaces.WorklistItem)]
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlText writes the value as the element's text, so any markup in it is escaped rather
        /// than nested.
        /// </summary>
        [XmlText]
        [DataMember(Name = "Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// XML fields travel as their text, as <see cref="DataFieldCollection"/> carries data fields.
    /// </summary>
    [XmlRoot(ElementName = "XmlFieldCollection", Namespace = Namespaces.WorklistItem)]
    [CollectionDataContract(Name = "XmlFieldCollection", ItemName = "XmlField", Namespace = Namespaces.WorklistItem)]
    public class XmlFieldCollection : Collection<XmlField>
    {
        internal void ToApi(IDictionary<string, IXmlField> xmlFields)
        {
            // Null entries are skipped; an unknown name throws, though fields handled earlier in
            // the loop are already set.
            foreach (XmlField field in this.Where(x => x != null))
            {
                if (!xmlFields.TryGetValue(field.Name, out IXmlField item))
                    throw new InvalidOperationException(string.Format(Properties.Resources.XmlFieldNotFound, field.Name));
                // Copied into a local so the factory keeps this text even if the model changes
                // later.
                string text = field.Value;
                item.Value = () => text == null ? null : XmlReader.Create(new StringReader(text));
            }
        }
    }
}
