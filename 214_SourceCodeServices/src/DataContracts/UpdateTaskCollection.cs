using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A collection of tasks update operations.
	/// </summary>
	[XmlRoot(ElementName = "UpdateTaskCollection", Namespace = "http://schemas.k2.com/task/d1")]
	[CollectionDataContract(Name = "UpdateTaskCollection", ItemName = "UpdateTask", Namespace = "http://schemas.k2.com/task/d1")]
	public class UpdateTaskCollection : Collection<UpdateTask> { }
}
