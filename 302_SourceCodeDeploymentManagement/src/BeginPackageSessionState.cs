/*
 * Carries packaging options to the server session and starts packaging items there.
 * EndPackageSessionState later collects the result and the packaged items, and Options is written
 * and read back under "Options".
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Starts packaging on the server session.
	/// </summary>
	[Serializable]
	public class BeginPackageSessionState : SyncState
	{
		public BeginPackageSessionState(PackageItemOptions options)
		{
			Options = options;
		}

		private BeginPackageSessionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Options = (PackageItemOptions)info.GetValue("Options", typeof(PackageItemOptions));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			session.BeginPackageItems(Options);
			// No reply state is returned, so the client gets the outcome only from
			// EndPackageSessionState.
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Options", Options, typeof(PackageItemOptions));
		}

		public PackageItemOptions Options { get; private set; }
	}
}
