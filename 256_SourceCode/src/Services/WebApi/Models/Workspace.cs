using System.Net.Http.Formatting;
using System.Runtime.Serialization;
using System.Web.Http;
using System.Xml.Serialization;
using AutoMapper;

namespace SourceCode.Services.WebApi.Models
{
  /// <summary>
  /// Represents a CALRELIO Workspace.
  /// </summary>
  [XmlRoot(ElementName = "Workspace", Namespace = Namespaces.Workspace), DataContract(Name = "Workspace", Namespace = Namespaces.Workspace)]
  public class Workspace
  {
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    /// <value>The ID.</value>
    [XmlElement(ElementName = "ID", Namespace = Namespaces.Workspace), DataMember(Name = "ID")]
    public string ID { get; set; }
  }
}
