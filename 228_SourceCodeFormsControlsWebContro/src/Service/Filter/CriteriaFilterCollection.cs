/*
 * Ordered list of filter criteria. Its data contract emits each item as a CriteriaFilter element,
 * matching the element name the item type declares.
 */
#region Imports

using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	[XmlRoot(ElementName = "CriteriaFilterCollection", Namespace = "http://schemas.k2.com/worklist/d1")]
	[CollectionDataContract(Name = "CriteriaFilterCollection", ItemName = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaFilterCollection : Collection<CriteriaFilter>
	{ }
}
