using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SourceCode.Services.WebApi.Models
{
	/// <summary>
	///  Represents a security provider that is used to manage users and their security labels.
	/// </summary>
	[XmlRoot(ElementName = "SecurityProvider", Namespace = Namespaces.Security), DataContract(Name = "SecurityProvider", Namespace = Namespaces.Security)]
	public class SecurityProvider
	{
		/// <summary>
		/// Gets or sets the Security Label of the security provider.
		/// </summary>
		[XmlElement(ElementName = "SecurityLabel", Namespace = Namespaces.Security), DataMember(Name = "SecurityLabel")]
		public string SecurityLabel { get; set; }

		/// <summary>
		/// Gets or sets the database Identity ID of the provider.
		/// </summary>
		[XmlElement(ElementName = "Id", Namespace = Namespaces.Security), DataMember(Name = "Id")]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the issuer that has provided the Name of the security provider.
		/// </summary>
		[XmlElement(ElementName = "NameIdentityIssuer", Namespace = Namespaces.Security), DataMember(Name = "NameIdentityIssuer")]
		public string NameIdentityIssuer { get; set; }

		/// <summary>
		/// Gets or sets the Name of the security provider.
		/// </summary>
		[XmlElement(ElementName = "Name", Namespace = Namespaces.Security), DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description of the security provider.
		/// </summary>
		[XmlElement(ElementName = "Description", Namespace = Namespaces.Security), DataMember(Name = "Description")]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the unique resource identifier for this security provider.
		/// </summary>
		[XmlElement(ElementName = "Uri", Namespace = Namespaces.Security), DataMember(Name = "Uri")]
		public string Uri { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether if the security provider is the default security provider.
		/// </summary>
		[XmlElement(ElementName = "IsDefault", Namespace = Namespaces.Security), DataMember(Name = "IsDefault")]
		public bool IsDefault { get; set; }
	}
}
