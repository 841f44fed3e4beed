/*
 * Describes who a worklist item is assigned to, as a flag for the current user plus optional user
 * or group details, and a collection of such entries; every member is written both by
 * XmlSerializer and by data contract serializers.
 */
using System.Xml.Serialization;
using SourceCode.Client.Tasks;
using System;
using System.Collections.ObjectModel;
using SourceCode.Client.Workflow;
using Action = SourceCode.Services.WebApi.Models.Action;
using System.Runtime.Serialization;
using AutoMapper;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "AssignedTo", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [DataContract(Name = "AssignedTo", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class AssignedTo
    {
        #region Properties
        [XmlElement(ElementName = "IsMine", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
        [DataMember(Name = "IsMine")]
        public bool IsMine { get; set; }
        /// <summary>
        /// The XML element is named UserDetail but the data contract member is named User, so the
        /// two formats carry this value under different names; its element also sits in the
        /// identity namespace rather than the worklist item one.
        /// </summary>
        [XmlElement(ElementName = "UserDetail", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "User")]
        public User UserDetail { get; set; }
        [XmlElement(ElementName = "Group", Namespace = "http://schemas.k2.com/2013/web/rest/identity.xsd")]
        [DataMember(Name = "Group")]
        public Group GroupDetail { get; set; }
        #endregion
    }

    [XmlRoot(ElementName = "AssignedToCollection", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [CollectionDataContract(Name = "AssignedToCollection", ItemName = "AssignedTo", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class AssignedToCollection : Collection<AssignedTo>
    {
    }
}
