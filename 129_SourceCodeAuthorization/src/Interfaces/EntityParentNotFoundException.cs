using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SourceCode.Authorization.Interfaces.Properties;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Represents the result of entity parents that can not be found.
	/// </summary>
	[Serializable]
	public class EntityParentNotFoundException : EntityNotFoundException
	{
		/// <summary>
		/// Returns the standard message regarding the specified entity type and name provided, or the identified entity type and Id.
		/// </summary>
		/// <returns>
		/// Returns the standard Exception message.
		/// </returns>
		public override string Message
		{
			get { return String.Format(CultureInfo.CurrentCulture, Resources.Exception_Missing_Parent, FormatHelpers.Format(this)); }
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class.
		/// </summary>
		public EntityParentNotFoundException()
		  : this((IAuthorizationEntity)null)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="IAuthorizationEntity"/> entity.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		public EntityParentNotFoundException(IAuthorizationEntity entity)
		  : base(entity)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityParentNotFoundException(Guid id, string name, EntityType entityType)
		  : base(id, name, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified the <see cref="Guid"/> identifier and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityParentNotFoundException(Guid id, EntityType entityType)
		  : base(id, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified the entity <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityParentNotFoundException(string name, EntityType entityType)
		  : base(name, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityParentNotFoundException(EntityType entityType)
		  : base(entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityParentNotFoundException(IAuthorizationEntity entity, Exception innerException)
		  : base(entity, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityParentNotFoundException(Guid id, string name, EntityType entityType, Exception innerException)
		  : base(id, name, entityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified the <see cref="Guid"/> identifier and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityParentNotFoundException(Guid id, EntityType entityType, Exception innerException)
		  : base(id, entityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified the entity <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityParentNotFoundException(string name, EntityType entityType, Exception innerException)
		  : base(name, entityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityParentNotFoundException(EntityType entityType, Exception innerException)
		  : base(entityType, innerException)
		{ }

#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityParentNotFoundException"/> class with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Represent the serialization information.</param>
		/// <param name="context">Represent the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected EntityParentNotFoundException(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{ }

		/// <summary>
		/// Gets the serialization information with information about the exception.
		/// </summary>
		/// <param name="info">Represents the serialization information.</param>
		/// <param name="context">Represents the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
#endif
	}
}
