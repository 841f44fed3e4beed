using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents custom configuration settings to run at the K2 out-of-the-box hosting layer.
	/// </summary>
	/// <remarks>This API is for advanced K2 developers and power users only.</remarks>
	public sealed class CustomConfigurationSettings : PersistableObjectDictionary<K2Field>
	{
		/// <summary>
		/// Only the process model creates these, tied to the owning K2 object.
		/// </summary>
		internal CustomConfigurationSettings(K2Object parent) : base(parent) { }
	}
}
