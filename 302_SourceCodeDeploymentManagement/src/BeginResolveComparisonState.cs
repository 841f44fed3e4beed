/*
 * Carries one comparison result to the server session and resolves that conflict there, returning
 * null. Result is written and read back under the key "Result".
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Resolves a comparison result on the server session.
	/// </summary>
	[Serializable]
	public class BeginResolveComparisonState : SyncState
	{
		public BeginResolveComparisonState(ComparisonResult result)
		{
			// Casting to object makes this a reference check that no == overload can change; null
			// is refused because Execute passes Result straight to ResolveConflict.
			if ((object)result == null)
				throw new ArgumentNullException("result");

			Result = result;
		}

		private BeginResolveComparisonState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Result = (ComparisonResult)info.GetValue("Result", typeof(ComparisonResult));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			session.ResolveConflict(Result);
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
