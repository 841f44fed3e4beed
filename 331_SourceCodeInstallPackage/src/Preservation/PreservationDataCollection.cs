using System.Collections.Generic;

namespace SourceCode.Install.Package.Preservation
{
	/// <summary>
	/// The values a target keeps across an upgrade.
	/// </summary>
	public class PreservationDataCollection : List<IPreservationData>
	{
	}
}
