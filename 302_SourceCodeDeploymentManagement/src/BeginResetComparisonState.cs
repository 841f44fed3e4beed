/*
 * Carries one comparison result to the server session and resets that conflict there. Unlike
 * exclusion, a null result is refused at construction.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Resets a comparison result on the server session.
	/// </summary>
	[Serializable]
	public class BeginResetComparisonState : SyncState
	{
		public BeginResetComparisonState(ComparisonResult result)
		{
			// The object cast forces a reference null check, bypassing any == overload on
			// ComparisonResult; the deserialization constructor does not repeat this check.
			if ((object)result == null)
				throw new ArgumentNullException("result");

			Result = result;
		}

		private BeginResetComparisonState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Result = (ComparisonResult)info.GetValue("Result", typeof(ComparisonResult));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			session.ResetConflict(Result);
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
