/*
 * Has no state or behavior: a serializable type with only a public parameterless constructor.
 */
using System;
namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class DSHelper
	{
		public DSHelper()
		{
		}
	}
}
