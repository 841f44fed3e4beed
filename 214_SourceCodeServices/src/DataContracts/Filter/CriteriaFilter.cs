#region Namespaces.

using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// Only Value is element text; every other member is an attribute. The wire names are fixed
	/// here, so renaming a property does not change the XML or the data contract.
	/// </summary>
	[DataContract(Name = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	[XmlRoot(ElementName = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaFilter
	{
		#region Public Properties.

		/// <summary>
		/// Gets or sets the comparison.
		/// </summary>
		/// <value>The comparison.</value>
		[DataMember(Name = "Comparison")]
		[XmlAttribute(AttributeName = "Comparison")]
		public CriteriaComparison Comparison { get; set; }

		/// <summary>
		/// Gets or sets the field.
		/// </summary>
		/// <value>The field.</value>
		[DataMember(Name = "Field")]
		[XmlAttribute(AttributeName = "Field")]
		public CriteriaField Field { get; set; }

		/// <summary>
		/// Gets or sets the logical.
		/// </summary>
		/// <value>The logical.</value>
		[DataMember(Name = "Logical")]
		[XmlAttribute(AttributeName = "Logical")]
		public CriteriaLogical Logical { get; set; }

		/// <summary>
		/// Gets or sets the sub field.
		/// </summary>
		/// <value>The sub field.</value>
		[DataMember(Name = "SubField")]
		[XmlAttribute(AttributeName = "SubField")]
		public string SubField { get; set; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		[DataMember(Name = "Value")]
		[XmlText]
		public string Value { get; set; }

		/// <summary>
		/// Gets or sets the type of the value.
		/// </summary>
		/// <value>The type of the value.</value>
		[DataMember(Name = "ValueType")]
		[XmlAttribute(AttributeName = "ValueType")]
		public ValueType ValueType { get; set; }

		#endregion
	}
}
