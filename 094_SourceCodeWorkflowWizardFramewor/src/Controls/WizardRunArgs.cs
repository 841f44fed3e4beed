using System;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// Holds information of EventHandler to pass to Plugins from Host.
	/// </summary>
	internal class WizardRunArgs : EventArgs
	{
		public WizardRunArgs() { }
		/// <summary>
		/// Carries whether a part was dropped when the host raises the run event to a plugin.
		/// </summary>
		public WizardRunArgs(bool isPartDropped)
		{
			this.IsPartDropped = isPartDropped;
		}

		public bool IsPartDropped { get; set; }
	}
}
