/*
 * Carries one comparison result, or null, to the server session and acts on it there. Result is
 * written under the key "Result" and read back by the private constructor, so both must keep that
 * key.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Excludes a comparison result on the server session; with no result, clears them all.
	/// </summary>
	[Serializable]
	public class BeginExcludeComparisonState : SyncState
	{
		public BeginExcludeComparisonState(ComparisonResult result)
		{
			Result = result;
		}

		private BeginExcludeComparisonState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Result = (ComparisonResult)info.GetValue("Result", typeof(ComparisonResult));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// The cast to object makes this a reference null check, bypassing any == overload on
			// ComparisonResult; a null Result clears every conflict instead of excluding one.
			if ((object)Result == null)
				session.ClearAllConflicts();
			else
				session.ExcludeConflict(Result);

			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Result", Result, typeof(ComparisonResult));
		}

		public ComparisonResult Result { get; private set; }
	}
}
