/*
 * Describes one sort key: the field, an optional sub-field and the direction, all written as
 * attributes by both serializers.
 */
#region Imports

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	[XmlRoot(ElementName = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	[DataContract(Name = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaSort
	{
		#region Properties (3) 

		[XmlAttribute(AttributeName = "Field")]
		[DataMember(Name = "Field")]
		public CriteriaField Field { get; set; }

		/// <summary>
		/// The property is SortOrder in code but Order on the wire, so serialized input must use
		/// the Order attribute.
		/// </summary>
		[XmlAttribute(AttributeName = "Order")]
		[DataMember(Name = "Order")]
		public CriteriaSortOrder SortOrder { get; set; }

		[XmlAttribute(AttributeName = "SubField")]
		[DataMember(Name = "SubField")]
		public string SubField { get; set; }

		#endregion
	}
}
