/*
 * A process's identity and location: name, full name, folder, and ids typed as ValueType.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IProcess
	{
		string Folder { get; set; }
		string FullName { get; set; }
		string Name { get; set; }
		ValueType ProcID { get; set; }
		ValueType ProcSetID { get; set; }
	}
}
