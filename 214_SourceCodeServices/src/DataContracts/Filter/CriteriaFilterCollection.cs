#region Namespaces.

using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// A collection of <see cref="CriteriaFilter"/> objects.
	/// </summary>
	[XmlRoot(ElementName = "CriteriaFilterCollection", Namespace = "http://schemas.k2.com/worklist/d1")]
	[CollectionDataContract(Name = "CriteriaFilterCollection", ItemName = "CriteriaFilter", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class CriteriaFilterCollection : Collection<CriteriaFilter>
	{
	}
}
