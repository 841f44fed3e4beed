namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Applies a changeset committed on the client to the server session's model.
	/// </summary>
	[Serializable]
	public class SyncApplyChangeset : SyncState
	{
		public SyncApplyChangeset(IModelChangeset changeset)
		{
			if (changeset == null)
				throw new ArgumentNullException("changeset");

			Changeset = changeset;
		}

		private SyncApplyChangeset(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Changeset = (IModelChangeset)info.GetValue("Changeset", typeof(IModelChangeset));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			InstructionResult[] status;
			session.Model.GetRequiredService<IChangesetManagerService>().Import(new[] { Changeset }, out status);
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Changeset", Changeset, typeof(IModelChangeset));
		}

		public IModelChangeset Changeset { get; private set; }
	}
}
