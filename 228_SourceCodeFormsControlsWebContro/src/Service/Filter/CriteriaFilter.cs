/*
 * Carries one filter criterion as a plain data object, serialized by both XmlSerializer and the
 * data contract serializer under the same names. Field, comparison, logical operator, sub-field,
 * value type and the date values travel as XML attributes, while Value is the element text. The
 * date properties are plain strings, so this class does no parsing or validation of them.
 */
#region Imports

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	[XmlRoot(ElementName = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	[DataContract(Name = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaFilter
	{
		#region Properties (10) 

		[XmlAttribute(AttributeName = "Comparison")]
		[DataMember(Name = "Comparison")]
		public CriteriaComparison Comparison { get; set; }

		[XmlAttribute(AttributeName = "Field")]
		[DataMember(Name = "Field")]
		public CriteriaField Field { get; set; }

		[XmlAttribute(AttributeName = "Logical")]
		[DataMember(Name = "Logical")]
		public CriteriaLogical Logical { get; set; }

		[XmlAttribute(AttributeName = "SubField")]
		[DataMember(Name = "SubField")]
		public string SubField { get; set; }

		[XmlText]
		[DataMember(Name = "Value")]
		public string Value { get; set; }

		[XmlAttribute(AttributeName = "ValueType")]
		[DataMember(Name = "ValueType")]
		public ValueType ValueType { get; set; }

		/// <summary>
		/// DateType, StartDate, EndDate and DueDate are optional; a null string leaves its
		/// attribute out of the XML.
		/// </summary>
		[XmlAttribute(AttributeName = "DateType")]
		[DataMember(Name = "DateType")]
		public string DateType { get; set; }

		[XmlAttribute(AttributeName = "StartDate")]
		[DataMember(Name = "StartDate")]
		public string StartDate { get; set; }

		[XmlAttribute(AttributeName = "EndDate")]
		[DataMember(Name = "EndDate")]
		public string EndDate { get; set; }

		[XmlAttribute(AttributeName = "DueDate")]
		[DataMember(Name = "DueDate")]
		public string DueDate { get; set; }

		#endregion
	}
}
