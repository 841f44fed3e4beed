using System;

namespace SourceCode.Web.Api.Common.Interfaces
{
	/// <summary>
	/// ISmartObjectFacade interface
	/// </summary>
	public interface ISmartObjectFacade
	{
		/// <summary>
		/// Name of the SmartObject
		/// </summary>
		string Name { get; set; }
		/// <summary>
		/// GUID of the SmartObject
		/// </summary>
		Guid Guid { get; set; }
	}
}
