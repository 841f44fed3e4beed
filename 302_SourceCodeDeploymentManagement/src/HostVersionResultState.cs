namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// The server's reply to a request for the host's version.
	/// </summary>
	[Serializable]
	public class HostVersionResultState : SyncState
	{
		public HostVersionResultState(Version version)
		{
			Version = version;
		}

		private HostVersionResultState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Version = (Version)info.GetValue("Version", typeof(Version));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			// A reply: the session that sent the instruction reads it, there is nothing to run.
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Version", Version, typeof(Version));
		}

		public Version Version { get; private set; }
	}
}
