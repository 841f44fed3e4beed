using System.Collections.Generic;

namespace SourceCode.Install.Package.Repositories
{
	/// <summary>
	/// Owners (component names) the product no longer ships: they keep no entry installed.
	/// </summary>
	public static class DepricatedEntryOwners
	{
		public static List<string> RemovedEntryOwners { get; } = new List<string>();
	}
}
