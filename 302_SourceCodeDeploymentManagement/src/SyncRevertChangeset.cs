namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Reverts the server session's model to the version the client reverted to.
	/// </summary>
	[Serializable]
	public class SyncRevertChangeset : SyncState
	{
		public SyncRevertChangeset(uint version)
		{
			Version = version;
		}

		private SyncRevertChangeset(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Version = (uint)info.GetValue("Version", typeof(uint));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			session.Model.GetRequiredService<IChangesetManagerService>().Revert(Version);
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Version", Version, typeof(uint));
		}

		public uint Version { get; private set; }
	}
}
