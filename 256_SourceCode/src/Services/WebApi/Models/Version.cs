using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using SourceCode.Services.WebApi.Controllers.Version;
using System.Runtime.Serialization;

namespace SourceCode.Services.WebApi.Models
{
	/// <summary>
	/// Represents a collection of <see cref="ApiVersion"/> instances that describe the available versions of the REST API.
	/// </summary>
	[XmlRoot(ElementName = "VersionCollection", Namespace = Namespaces.Version), CollectionDataContract(Name = "VersionCollection", ItemName = "ApiVersion", Namespace = Namespaces.Version)]
	public class VersionCollection : Collection<ApiVersion>
	{
	}

	/// <summary>
	/// Represents a version of the REST API.
	/// </summary>
	[XmlRoot(ElementName = "ApiVersion", Namespace = Namespaces.Version), DataContract(Name = "ApiVersion", Namespace = Namespaces.Version)]
	public class ApiVersion
	{
		/// <summary>
		/// Gets or sets the version number of the API.
		/// </summary>
		[XmlElement(ElementName = "VersionNumber", Namespace = Namespaces.Version), DataMember(Name = "VersionNumber")]
		public string VersionNumber { get; set; }

		/// <summary>
		/// Gets or sets the id for the API version.
		/// </summary>
		[XmlElement(ElementName = "VersionId", Namespace = Namespaces.Version), DataMember(Name = "VersionId", EmitDefaultValue = false)]
		public string VersionId { get; set; }

		/// <summary>
		/// The parameterless constructor is kept for the serializers, which create the instance
		/// before filling its members.
		/// </summary>
		public ApiVersion()
		{
		}

		/// <summary>
		/// Only the version number is filled from the controller version; VersionId stays null and,
		/// with EmitDefaultValue off, is left out of data contract output.
		/// </summary>
		public ApiVersion(ControllerVersion version)
		{
			VersionNumber = version.ToString();
		}
	}
}
