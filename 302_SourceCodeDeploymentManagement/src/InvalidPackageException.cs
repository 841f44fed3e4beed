namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Raised when a package cannot be loaded: it is corrupt, or it was made for a version of the
	/// host this one does not support.
	/// </summary>
	[Serializable]
	public class InvalidPackageException : DeploymentException
	{
		public InvalidPackageException(string modelName, Version packageVersion, string message) : base(message)
		{
			ModelName = modelName;
			PackageVersion = packageVersion;
		}

		protected InvalidPackageException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ModelName = info.GetString("ModelName");
			PackageVersion = (Version)info.GetValue("PackageVersion", typeof(Version));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ModelName", ModelName);
			info.AddValue("PackageVersion", PackageVersion, typeof(Version));
		}

		public string ModelName { get; private set; }

		public Version PackageVersion { get; private set; }
	}
}
