/*
 * Holds the side-effect flags of a load and, when the model changed, a snapshot of the session.
 * BeginLoadSessionState builds it on the server, and the client reads both properties.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// The server's reply to a load.
	/// </summary>
	[Serializable]
	public class LoadSessionResultState : SyncState
	{
		public LoadSessionResultState(SessionLoadSideEffects sideEffects, SessionData sessionData)
		{
			SideEffects = sideEffects;
			// SessionData may be null, since BeginLoadSessionState passes null when the side
			// effects lack ModelChanged.
			SessionData = sessionData;
		}

		private LoadSessionResultState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			SideEffects = (SessionLoadSideEffects)info.GetValue("SideEffects", typeof(SessionLoadSideEffects));
			SessionData = (SessionData)info.GetValue("SessionData", typeof(SessionData));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			// A reply: the session that sent the instruction reads it, there is nothing to run.
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("SideEffects", SideEffects, typeof(SessionLoadSideEffects));
			// A null SessionData is still written under its key, so the constructor's GetValue for
			// "SessionData" finds it and returns null.
			info.AddValue("SessionData", SessionData, typeof(SessionData));
		}

		public SessionLoadSideEffects SideEffects { get; private set; }

		public SessionData SessionData { get; private set; }
	}
}
