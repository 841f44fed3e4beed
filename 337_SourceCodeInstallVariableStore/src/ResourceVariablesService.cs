/*
 * Process-wide singleton mapping string keys to VariableCollection objects; the private
 * constructor makes Instance the only instance.
 */
using System.Collections.Generic;

namespace SourceCode.Install.VariableStore
{
	public sealed class ResourceVariablesService : Dictionary<string, VariableCollection>
	{
		public static ResourceVariablesService Instance { get; } = new();

		private ResourceVariablesService() { }
	}
}
