/*
 * Names a session and a stream id. Run on the server, it fetches the uploaded stream from the
 * session's stream container and loads it, then returns a LoadSessionResultState.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Loads the package uploaded as a resource into the server session; the reply says how the session
	/// changed and, when its model changed, carries it.
	/// </summary>
	[Serializable]
	public class BeginLoadSessionState : SyncState
	{
		public BeginLoadSessionState(string sessionName, int streamId)
		{
			SessionName = sessionName;
			StreamId = streamId;
		}

		private BeginLoadSessionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			SessionName = (string)info.GetValue("SessionName", typeof(string));
			StreamId = (int)info.GetValue("StreamId", typeof(int));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// The stream id goes to Load as well as to GetResource, so the session gets both the
			// stream and the id it was uploaded under.
			var sideEffects = session.Load(session.GetRequiredService<IStreamContainer>().GetResource(StreamId), StreamId);
			// Only when the ModelChanged flag is set is a full SessionData built; otherwise the
			// reply's SessionData is null.
			var data = (sideEffects & SessionLoadSideEffects.ModelChanged) == SessionLoadSideEffects.ModelChanged
				? new SessionData(session, OpenSessionOptions.All | OpenSessionOptions.IncludeDefinitions)
				: null;

			return new LoadSessionResultState(sideEffects, data);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("SessionName", SessionName, typeof(string));
			info.AddValue("StreamId", StreamId, typeof(int));
		}

		public string SessionName { get; private set; }

		public int StreamId { get; private set; }
	}
}
