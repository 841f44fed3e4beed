using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SourceCode.Services.WebApi.Models
{
	/// <summary>
	///  Represents a feature of the system.
	/// </summary>
	[XmlRoot(ElementName = "Feature", Namespace = Namespaces.Features), DataContract(Name = "Feature", Namespace = Namespaces.Features)]
	public class Feature
	{
		/// <summary>
		/// Gets or sets the feature's name.
		/// </summary>
		[XmlElement(ElementName = "FeatureName", Namespace = Namespaces.Features), DataMember(Name = "FeatureName")]
		public string FeatureName { get; set; }
		/// <summary>
		/// Gets or sets the Display Name.
		/// </summary>
		[XmlElement(ElementName = "DisplayName", Namespace = Namespaces.Features), DataMember(Name = "DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the description of the feature.
		/// </summary>
		[XmlElement(ElementName = "Description", Namespace = Namespaces.Features), DataMember(Name = "Description")]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this feature is active.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		[XmlElement(ElementName = "IsActive", Namespace = Namespaces.Features), DataMember(Name = "IsActive")]
		public bool IsActive { get; set; }
	}

	/// <summary>
	///  Represents an setting that is available in the system.
	/// </summary>
	[XmlRoot(ElementName = "Setting", Namespace = Namespaces.Setting), DataContract(Name = "Setting", Namespace = Namespaces.Setting)]
	public class Setting
	{
		/// <summary>
		/// Gets or sets the Name of the setting.
		/// </summary>
		[XmlElement(ElementName = "Name", Namespace = Namespaces.Setting), DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the value of the setting.
		/// </summary>
		[XmlElement(ElementName = "Value", Namespace = Namespaces.Setting), DataMember(Name = "Value")]
		public string Value { get; set; }
	}

	/// <summary>
	///  Represents a collection of Features
	/// </summary>
	[XmlRoot(ElementName = "FeatureCollection", Namespace = Namespaces.Features), CollectionDataContract(Name = "FeatureCollection", Namespace = Namespaces.Features)]
	public class FeatureCollection : Collection<Feature>
	{
	}

	/// <summary>
	/// Represents a collection of Workflow server settings.
	/// </summary>
	[XmlRoot(ElementName = "SettingCollection", Namespace = Namespaces.Setting), CollectionDataContract(Name = "SettingCollection", Namespace = Namespaces.Setting)]
	public class SettingCollection : Collection<Setting>
	{
	}
}
