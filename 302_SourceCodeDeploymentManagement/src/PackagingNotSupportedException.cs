namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Raised when no runtime service packages the kind of item asked for.
	/// </summary>
	[Serializable]
	public class PackagingNotSupportedException : DeploymentException
	{
		public PackagingNotSupportedException(string message) : base(message)
		{
		}

		protected PackagingNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
