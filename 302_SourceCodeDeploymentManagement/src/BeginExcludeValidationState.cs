/*
 * Carries a set of validation results, or null, to the server session, which then excludes that
 * set or clears all. Results is written under the key "Results" and read back by the private
 * constructor.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Excludes validation results on the server session; with none given, clears them all.
	/// </summary>
	[Serializable]
	public class BeginExcludeValidationState : SyncState
	{
		public BeginExcludeValidationState(IValidationResults results)
		{
			Results = results;
		}

		private BeginExcludeValidationState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Results = (IValidationResults)info.GetValue("Results", typeof(IValidationResults));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// Results has an interface type, so == compares references here; null means clear all
			// validation results on the session rather than exclude some.
			if (Results == null)
				session.ClearAllValidationResults();
			else
				session.ExcludeValidationResults(Results);

			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Results", Results, typeof(IValidationResults));
		}

		public IValidationResults Results { get; private set; }
	}
}
