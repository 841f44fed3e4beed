/*
 * Ordered list of sort keys. List order is kept on serialization, and the data contract names each
 * item CriteriaSort.
 */
#region Imports

using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	[XmlRoot(ElementName = "CriteriaSortCollection", Namespace = "http://schemas.k2.com/worklist/d1")]
	[CollectionDataContract(Name = "CriteriaSortCollection", ItemName = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaSortCollection : Collection<CriteriaSort>
	{ }
}
