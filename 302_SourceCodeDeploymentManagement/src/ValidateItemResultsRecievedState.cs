namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// The server's reply to a validation: the results it made.
	/// </summary>
	[Serializable]
	public class ValidateItemResultsRecievedState : SyncState
	{
		public ValidateItemResultsRecievedState(IValidationResults results)
		{
			Results = results;
		}

		private ValidateItemResultsRecievedState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Results = (IValidationResults)info.GetValue("Results", typeof(IValidationResults));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			// A reply: the session that sent the instruction reads it, there is nothing to run.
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
