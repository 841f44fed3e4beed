using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using SourceCode.Authorization.Interfaces.Properties;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Represents the result of host-server identities that can not be found.
	/// </summary>
	[Serializable]
	public class IdentityNotFoundException : AuthorizationException, IIdentityReference
	{
		/// <summary>
		/// Represents the host server identity <see cref="Int32"/> identifier.
		/// </summary>
		public int ID
		{
			get; private set;
		}
		/// <summary>
		/// Represents the fully qualified name usually in the format of DOMAIN/USER or GROUP.
		/// </summary>
		public FQName FullyQualifiedName
		{
			get; private set;
		}
		/// <summary>
		/// Represents the identity type.
		/// </summary>
		public IdentityType Type
		{
			get; private set;
		}
		/// <summary>
		/// Gets whether the identity is currently enabled or disabled.
		/// </summary>
		public bool Enabled { get; }
		/// <summary>
		/// Represents the derived identity display name.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Returns the standard message regarding the specified entity type and name provided, or the identified entity type and Id.
		/// </summary>
		public override string Message
		{
			get { return String.Format(CultureInfo.CurrentCulture, Resources.Exception_Missing_Self, FormatHelpers.Format(this)); }
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified host server identity.
		/// </summary>
		/// <param name="identity">Represents the specified <see cref="IIdentityReference"/>.</param>
		public IdentityNotFoundException(IIdentityReference identity)
		{
			if (identity == null)
				throw new ArgumentNullException("identity");

			ID = identity.ID;
			FullyQualifiedName = identity.FullyQualifiedName;
			Type = identity.Type;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identifier, name and identity type.
		/// </summary>
		/// <param name="id">Represents the identifier.</param>
		/// <param name="name">Represents the name.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		public IdentityNotFoundException(int id, string name, IdentityType identityType)
		{
			ID = id;
			FullyQualifiedName = new FQName(name);
			Type = identityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified name and identity type.
		/// </summary>
		/// <param name="name">Represents the name.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		public IdentityNotFoundException(string name, IdentityType identityType)
		  : this(0, name, identityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identifier and identity type.
		/// </summary>
		/// <param name="id">Represents the identifier.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		public IdentityNotFoundException(int id, IdentityType identityType)
		  : this(id, null, identityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identity type.
		/// </summary>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		public IdentityNotFoundException(IdentityType identityType)
		  : this(0, null, identityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified host server identity and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="identity">Represents the specified <see cref="IIdentityReference"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public IdentityNotFoundException(IIdentityReference identity, Exception innerException)
		  : base(innerException)
		{
			if (identity == null)
				throw new ArgumentNullException("identity");

			ID = identity.ID;
			FullyQualifiedName = identity.FullyQualifiedName;
			Type = identity.Type;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identifier, name, identity type and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the identifier.</param>
		/// <param name="name">Represents the name.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public IdentityNotFoundException(int id, string name, IdentityType identityType, Exception innerException)
		  : base(innerException)
		{
			ID = id;
			if (!String.IsNullOrEmpty(name))
				FullyQualifiedName = new FQName(name);
			Type = identityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified name, identity type and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="name">Represents the name.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public IdentityNotFoundException(string name, IdentityType identityType, Exception innerException)
		  : this(0, name, identityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identifier, identity type and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the identifier.</param>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public IdentityNotFoundException(int id, IdentityType identityType, Exception innerException)
		  : this(id, null, identityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified identity type and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="identityType">Represents the <see cref="IdentityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public IdentityNotFoundException(IdentityType identityType, Exception innerException)
		  : this(0, null, identityType, innerException)
		{ }

#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityNotFoundException"/> class with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Represent the serialization information.</param>
		/// <param name="context">Represent the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected IdentityNotFoundException(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{
			ID = info.GetInt32("Id");
			if (!String.IsNullOrEmpty(info.GetString("Name")))
				FullyQualifiedName = new FQName(info.GetString("Name"));
			Type = (IdentityType)info.GetValue("IdentityType", typeof(IdentityType));
		}

		/// <summary>
		/// Gets the serialization information with information about the exception.
		/// </summary>
		/// <param name="info">Represents the serialization information.</param>
		/// <param name="context">Represents the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Id", ID);
			info.AddValue("Name", FullyQualifiedName != null ? FullyQualifiedName.FQN : String.Empty);
			info.AddValue("IdentityType", Type);
		}
#endif
	}
}
