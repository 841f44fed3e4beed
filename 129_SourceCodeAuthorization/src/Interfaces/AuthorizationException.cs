using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// The base of the authorization exceptions whose message is built from the entity or identity they report.
	/// </summary>
	[Serializable]
	public class AuthorizationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorizationException"/> class.
		/// </summary>
		public AuthorizationException()
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorizationException"/> class with the underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public AuthorizationException(Exception innerException)
		  : base(null, innerException)
		{ }

#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorizationException"/> class with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Represent the serialization information.</param>
		/// <param name="context">Represent the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected AuthorizationException(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{ }
#endif
	}
}
