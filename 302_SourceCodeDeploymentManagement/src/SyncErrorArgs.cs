/*
 * Event data carrying a SyncState item, set once in the constructor and read-only afterwards.
 */
namespace SourceCode.Deployment.Management
{
	using System;

	using SourceCode.ComponentModel.Design;

	public class SyncErrorArgs : EventArgs
	{
		#region Constructor

		public SyncErrorArgs(SyncState item)
		{
			this.Item = item;
		}

		#endregion
		#region Properties

		public SyncState Item
		{
			get;
			private set;
		}

		#endregion
	}
}
