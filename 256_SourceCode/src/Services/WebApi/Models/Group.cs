/*
 * Defines a serializable identity group with its name, id, extended properties and member users,
 * written by XmlSerializer and data contracts under the identity namespace.
 */
using System.Xml.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using AutoMapper;
using ExtendedProperty = SourceCode.Services.WebApi.Models.ExtendedProperty;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "Group", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
    [DataContract(Name = "Group", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Group
    {
        #region Properties

        [XmlElement(ElementName = "GroupName", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "GroupName")]
        public String GroupName { get; set; }

        /// <summary>
        /// A string, not a numeric or Guid id.
        /// </summary>
        [XmlElement(ElementName = "GroupId", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "GroupId")]
        public String GroupId { get; set; }

        [XmlElement(ElementName = "Properties", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "Properties")]
        public Collection<ExtendedProperty> Properties { get; set; }

        /// <summary>
        /// Each member is a full User object, so a group's serialized output embeds its users'
        /// details; the list is null until assigned.
        /// </summary>
        [XmlElement(ElementName = "Users", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "Users")]
        public Collection<User> Users { get; set; }
        #endregion
    }
}
