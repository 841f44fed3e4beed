/*
 * Data access contract for saving workflow processes and for looking up the latest deployed ones
 * by name, id or wildcard.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.WebDesigner
{
	public interface IWebDesignerDataService
	{
		long SaveProcess(string processName, string processId, string userName, string status, string listType, string processXml);

		string GetLatestDeployedProcessXMlByProcessName(string processName, out string listType);

		long GetLatestDeployedProcessByProcessName(string processName);

		string GetLatestDeployedProcessById(int id);

		IEnumerable<string> GetLatestDeployedProcessesByWildcardName(string wildcard);

		/// <summary>
		/// The annotation treats a non-empty return as linked and uses the value as the scope.
		/// </summary>
		string ProcessIsSmartObjectLinkedIgnoreScope(Guid smartObjectGuid);
	}
}
