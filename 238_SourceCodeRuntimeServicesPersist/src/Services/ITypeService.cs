using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services
{
	/// <summary>
	/// A runtime service, as a deployment session composes it: it serves the items of the types it
	/// handles and deploys them.
	/// </summary>
	public interface ITypeService : IQueryContext, ISupportDeployment
	{
		/// <summary>
		/// Joins the service to the session it serves, whose query context it asks for other items.
		/// </summary>
		void Initialize(IQueryContext queryContext, string sessionName);

		/// <summary>
		/// The types of the items the service serves.
		/// </summary>
		IEnumerable<ComplexType> GetBaseTypes();
	}
}
