using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// A interface identifing a item that can be syncronized based on the
	/// system name
	/// </summary>
	public interface ISystemNameSyncable : ISupportName, ISupportDisplayName
	{
		/// <summary>
		/// Gets or sets a value indicating whether [enable system name sync].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [enable system name sync]; otherwise, <c>false</c>.
		/// </value>
		bool EnableSystemNameSync
		{ get; set; }
	}
}
