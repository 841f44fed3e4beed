using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.WebApi.Models
{
  /// <summary>
  /// Represents a user's status.
  /// </summary>
  [XmlRoot(ElementName = "UserStatus", Namespace = Namespaces.Identity), DataContract(Name = "UserStatus", Namespace = Namespaces.Identity)]
  public class UserStatus
  {
    /// <summary>
    /// Gets or sets a value indicating whether the user is out of the office or not.
    /// </summary>
    [XmlElement(ElementName = "IsOutOfOffice", Namespace = Namespaces.Identity), DataMember(Name = "IsOutOfOffice")]
    public bool IsOutOfOffice { get; set; }

    /// <summary>
    /// Gets or sets the collection of users that work list items will be automatically delegated to.
    /// </summary>
    [XmlElement(ElementName = "OutOfOfficeDestinations", Namespace = Namespaces.Identity), DataMember(Name = "OutOfOfficeDestinations")]
    public OutOfOfficeDestinationCollection OutOfOfficeDestinations { get; set; }
  }

  /// <summary>
  /// Represents a collection of destinations.
  /// </summary>
  [XmlRoot(ElementName = "OutOfOfficeDestinationCollection", Namespace = Namespaces.Identity), CollectionDataContract(Name = "OutOfOfficeDestinationCollection", Namespace = Namespaces.Identity)]
  public class OutOfOfficeDestinationCollection : Collection<OutOfOfficeDestination>
  {
  }

  /// <summary>
  /// Represents a delegate destination.
  /// </summary>
  [XmlRoot(ElementName = "OutOfOfficeDestination", Namespace = Namespaces.Identity), DataContract(Name = "OutOfOfficeDestination", Namespace = Namespaces.Identity)]
  public class OutOfOfficeDestination
  {
    /// <summary>
    /// Gets or sets the fully qualified identity reference.
    /// </summary>
    [XmlElement(ElementName = "Fqn", Namespace = Namespaces.Identity), DataMember(Name = "Fqn")]
    public string Fqn { get; set; }

    /// <summary>
    /// Gets or sets the destination type.
    /// </summary>
    [XmlElement(ElementName = "Type", Namespace = Namespaces.Identity), DataMember(Name = "Type")]
    public DestinationType Type { get; set; }
  }
}
