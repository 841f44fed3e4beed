namespace SourceCode.ComponentModel
{
	using System;

	/// <summary>
	/// Options for getting an item again while an existing item is upgraded to a newer host
	/// version.
	/// </summary>
	public class UpgradeItemOptions : GetItemOptions
	{
		/// <summary>
		/// Gets the item being upgraded.
		/// </summary>
		public new ModelItemBase Item { get; private set; }

		/// <summary>
		/// Gets the host version the item is upgraded to.
		/// </summary>
		public Version HostVersion { get; private set; }

		public static UpgradeItemOptions CreateUpgrade(ComplexType item, Version hostVersion)
		{
			return new UpgradeItemOptions { Item = item, HostVersion = hostVersion, IncludeFlags = Default };
		}
	}
}
