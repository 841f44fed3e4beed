/*
 * Exception holding the name and owner of a session, which are serialized with it and formatted
 * into Message from a resource template.
 */
#pragma warning disable 1591

namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using System.Security.Principal;

	using SourceCode.Deployment.Management.Properties;

	[Serializable]
	public class SessionExistsException : DeploymentException
	{
		/// <summary>
		/// Leaves SessionName and SessionOwner null, so Message formats with empty values.
		/// </summary>
		public SessionExistsException()
		{
		}

		public SessionExistsException(string sessionName, string sessionOwner)
		{
			this.SessionName = sessionName;
			this.SessionOwner = sessionOwner;
		}

		#region Serialization

		/// <summary>
		/// Reads the same two keys GetObjectData writes; renaming a key on one side alone breaks
		/// deserialization.
		/// </summary>
		public SessionExistsException(SerializationInfo info, StreamingContext context) : this()
		{
			this.SessionName = info.GetString("SessionName");
			this.SessionOwner = info.GetString("SessionOwner");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("SessionName", this.SessionName);
			info.AddValue("SessionOwner", this.SessionOwner);
		}

		#endregion
		#region Properties

		public override string Message
		{
			// SessionName is passed as format argument 0 and SessionOwner as argument 1.
			get { return string.Format(Resources.SessionExistsExceptionMessage, this.SessionName, this.SessionOwner); }
		}

		public string SessionName
		{
			get;
			private set;
		}

		public string SessionOwner
		{
			get;
			private set;
		}

		#endregion
	}
}
