namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// The server's reply to a comparison: the comparison results it made or changed.
	/// </summary>
	[Serializable]
	public class CompareItemResultReceivedState : SyncState
	{
		public CompareItemResultReceivedState(List<ComparisonResult> results)
		{
			Results = results;
		}

		private CompareItemResultReceivedState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Results = (List<ComparisonResult>)info.GetValue("Results", typeof(List<ComparisonResult>));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			// A reply: the session that sent the instruction reads it, there is nothing to run.
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Results", Results, typeof(List<ComparisonResult>));
		}

		public List<ComparisonResult> Results { get; private set; }
	}
}
