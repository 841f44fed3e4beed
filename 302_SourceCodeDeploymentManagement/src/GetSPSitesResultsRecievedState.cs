namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// The server's reply to a request for SharePoint sites.
	/// </summary>
	[Serializable]
	public class GetSPSitesResultsRecievedState : SyncState
	{
		public GetSPSitesResultsRecievedState(List<TypeRef> results)
		{
			Results = results;
		}

		private GetSPSitesResultsRecievedState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Results = (List<TypeRef>)info.GetValue("Results", typeof(List<TypeRef>));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			// A reply: the session that sent the instruction reads it, there is nothing to run.
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Results", Results, typeof(List<TypeRef>));
		}

		public List<TypeRef> Results { get; private set; }
	}
}
