namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The base of the errors a deployment session raises about itself, such as a session name that
	/// another owner holds.
	/// </summary>
	[Serializable]
	public class DeploymentException : Exception
	{
		public DeploymentException()
		{
		}

		public DeploymentException(string message) : base(message)
		{
		}

		protected DeploymentException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
