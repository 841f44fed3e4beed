/*
 * Defines serializable models for a category tree and for file attachments, each with a matching
 * collection type. A Category nests child categories through a CategoryCollection and lists its
 * forms through a FormCollection, so one category carries its whole subtree when serialized. Each
 * property has both an XmlElement and a DataMember attribute with the same name, so XmlSerializer
 * and data contract serializers produce the same shape under the category or attachment
 * namespaces.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using AutoMapper;
using Action = SourceCode.Services.WebApi.Models.Action;
using Newtonsoft.Json;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "Category", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
    [DataContract(Name = "Category", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Category
    {
        #region Properties

        [XmlElement(ElementName = "Id", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [XmlElement(ElementName = "Name", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "Name")]
        public String Name { get; set; }

        [XmlElement(ElementName = "SystemName", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "SystemName")]
        public String SystemName { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "Description")]
        public String Description { get; set; }

        /// <summary>
        /// Recursive: each child is itself a Category with its own Children and Forms, so the
        /// serialized output follows the tree to its full depth.
        /// </summary>
        [XmlElement(ElementName = "Children", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "Children")]
        public CategoryCollection Children { get; set; }
        
        [XmlElement(ElementName = "Forms", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
        [DataMember(Name = "Forms")]
        public FormCollection Forms { get; set; }
        #endregion
    }

    [XmlRoot(ElementName = "Attachment", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
    [DataContract(Name = "Attachment", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Attachment
    {
        #region Properties

        [XmlElement(ElementName = "Id", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        /// <summary>
        /// Held as an int, so a size beyond int.MaxValue bytes, about 2 GB, cannot be represented.
        /// </summary>
        [XmlElement(ElementName = "FileSize", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "FileSize")]
        public int FileSize { get; set; }

        [XmlElement(ElementName = "FileName", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "FileName")]
        public String FileName { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an attachment built without a date serializes
        /// DateTime.MinValue rather than leaving the element out.
        /// </summary>
        [XmlElement(ElementName = "CreatedDate", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "CreatedDate")]
        public DateTime CreatedDate { get; set; }

        [XmlElement(ElementName = "CreatedBy", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "CreatedBy")]
        public String CreatedBy { get; set; }

        [XmlElement(ElementName = "FileUrl", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
        [DataMember(Name = "FileUrl")]
        public String FileUrl { get; set; }

        /// <summary>
        /// Unlike the other attachment members, this element uses the comment namespace, so XML
        /// readers must look for FQN there.
        /// </summary>
        [XmlElement(ElementName = "FQN", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "FQN")]
        public string FQN { get; set; }
        #endregion
    }

    /// <summary>
    /// Adds nothing to Collection: items keep insertion order and nothing is set on them when they
    /// are added.
    /// </summary>
    [XmlRoot(ElementName = "AttachmentCollection", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
    [CollectionDataContract(Name = "AttachmentCollection", ItemName = "Attachment", Namespace = "http://schemas.k2.com/2013/web/rest/attachment.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class AttachmentCollection : Collection<Attachment>
    {
    }



    /// <summary>
    /// Element type of Category.Children; the item name Category makes each child serialize as a
    /// Category element.
    /// </summary>
    [XmlRoot(ElementName = "CategoryCollection", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
    [CollectionDataContract(Name = "CategoryCollection", ItemName = "Category", Namespace = "http://schemas.k2.com/2013/web/rest/category.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class CategoryCollection : Collection<Category>
    {
    }
}
