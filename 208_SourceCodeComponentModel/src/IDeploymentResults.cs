using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The results of a deployment, one for each deployed item.
	/// </summary>
	public interface IDeploymentResults : ISerializable, ICollection<DeploymentResult>, IEnumerable<DeploymentResult>, System.Collections.IEnumerable
	{
		DeploymentResult this[int index] { get; }
	}
}
