#region Namespaces.

using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// A collection of <see cref="CriteriaSort"/> objects.
	/// </summary>
	[XmlRoot(ElementName = "CriteriaSortCollection", Namespace = "http://schemas.k2.com/worklist/d1")]
	[CollectionDataContract(Name = "CriteriaSortCollection", ItemName = "CriteriaSort", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaSortCollection : Collection<CriteriaSort>
	{
	}
}
