/*
 * Settable holder for string-keyed component actions, completed target names, one failed target
 * name and a variable collection.
 */
using System.Collections.Generic;
using SourceCode.Install.Package.Components;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Runtime.Models
{
	internal class State
	{
		public Dictionary<string, ComponentAction> ComponentActions { get; set; }

		public string FailedTarget { get; set; }

		public List<string> CompletedTargets { get; set; }

		public VariableCollection Variables { get; set; }
	}
}
