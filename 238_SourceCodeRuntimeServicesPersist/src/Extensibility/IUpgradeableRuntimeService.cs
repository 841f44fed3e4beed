using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// A runtime service that brings the items of a package made for an older host up to the host's
	/// version.
	/// </summary>
	public interface IUpgradeableRuntimeService
	{
		/// <summary>
		/// True when the item was changed.
		/// </summary>
		bool Upgrade(UpgradeItemOptions options);
	}
}
