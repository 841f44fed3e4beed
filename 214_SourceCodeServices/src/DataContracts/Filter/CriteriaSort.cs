#region Namespaces.

using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// The wire name of SortOrder is "Order" in both the data contract and the XML. Keep that name
	/// when renaming the property, or existing clients break.
	/// </summary>
	[DataContract(Name = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	[XmlRoot(ElementName = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaSort
	{
		#region Public Properties.

		/// <summary>
		/// Gets or sets the field.
		/// </summary>
		/// <value>The field.</value>
		[DataMember(Name = "Field")]
		[XmlAttribute(AttributeName = "Field")]
		public CriteriaField Field { get; set; }

		/// <summary>
		/// Gets or sets the type of the sort.
		/// </summary>
		/// <value>The type of the sort.</value>
		[DataMember(Name = "Order")]
		[XmlAttribute(AttributeName = "Order")]
		public CriteriaSortOrder SortOrder { get; set; }

		/// <summary>
		/// Gets or sets the sub field.
		/// </summary>
		/// <value>The sub field.</value>
		[DataMember(Name = "SubField")]
		[XmlAttribute(AttributeName = "SubField")]
		public string SubField { get; set; }

		#endregion
	}
}
