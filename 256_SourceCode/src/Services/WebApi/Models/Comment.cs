/*
 * Defines a serializable comment with its message, author, creation time and FQN, and a plain
 * collection of comments; each member keeps the same name for XmlSerializer and data contracts
 * under the comment namespace.
 */
using System.Xml.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using AutoMapper;
using Action = SourceCode.Services.WebApi.Models.Action;
using Newtonsoft.Json;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "Comment", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
    [DataContract(Name = "Comment", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Comment
    {
        #region Properties

        [XmlElement(ElementName = "Id", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [XmlElement(ElementName = "Message", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "Message")]
        public String Message { get; set; }

        /// <summary>
        /// Non-nullable, so a comment created without a date carries DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "CreatedDate", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "CreatedDate")]
        public DateTime CreatedDate { get; set; }

        [XmlElement(ElementName = "CreatedBy", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "CreatedBy")]
        public String CreatedBy { get; set; }

        [XmlElement(ElementName = "FQN", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
        [DataMember(Name = "FQN")]
        public string FQN { get; set; }
        #endregion
    }

    /// <summary>
    /// Adds no behavior to Collection; the item name Comment makes each entry serialize as a
    /// Comment element inside CommentCollection.
    /// </summary>
    [XmlRoot(ElementName = "CommentCollection", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
    [CollectionDataContract(Name = "CommentCollection", ItemName = "Comment", Namespace = "http://schemas.k2.com/2013/web/rest/comment.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class CommentCollection : Collection<Comment>
    {
    }
}
