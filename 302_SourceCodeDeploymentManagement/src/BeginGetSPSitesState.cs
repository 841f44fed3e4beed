/*
 * Carries a server URL and a root web URL to the server session, which looks up the SharePoint
 * sites to map and answers with a GetSPSitesResultsRecievedState. Both strings are written and
 * read back under keys named like their properties.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Asks the server session for the SharePoint sites of a server that no object maps yet.
	/// </summary>
	[Serializable]
	public class BeginGetSPSitesState : SyncState
	{
		public BeginGetSPSitesState(string serverURL, string rootWebURL)
		{
			ServerURL = serverURL;
			RootWebURL = rootWebURL;
		}

		private BeginGetSPSitesState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ServerURL = (string)info.GetValue("ServerURL", typeof(string));
			RootWebURL = (string)info.GetValue("RootWebURL", typeof(string));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// ToList produces the List<TypeRef> that the reply's constructor takes, and fills it
			// now on the server, before the reply is serialized back.
			return new GetSPSitesResultsRecievedState(session.GetSPSitesForMapping(ServerURL, RootWebURL).ToList());
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ServerURL", ServerURL, typeof(string));
			info.AddValue("RootWebURL", RootWebURL, typeof(string));
		}

		public string ServerURL { get; private set; }

		public string RootWebURL { get; private set; }
	}
}
