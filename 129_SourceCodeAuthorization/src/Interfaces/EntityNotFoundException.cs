using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SourceCode.Authorization.Interfaces.Properties;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Represents the result of entities that can not be found.
	/// </summary>
	[Serializable]
	public class EntityNotFoundException : AuthorizationException, IAuthorizationEntity
	{
		/// <summary>
		/// Represents the entity <see cref="Guid"/> identifier.
		/// </summary>
		public Guid ID
		{
			get; private set;
		}
		/// <summary>
		/// Represents the derived entity name.
		/// </summary>
		public string Name
		{
			get; private set;
		}
		/// <summary>
		/// Represents the  derived entity display name.
		/// </summary>
		public string DisplayName
		{
			get; private set;
		}
		/// <summary>
		/// Represents the entity type.
		/// </summary>
		public EntityType EntityType
		{
			get; private set;
		}

		/// <summary>
		/// Returns the standard message regarding the specified entity type and name provided, or the identified entity type and Id.
		/// </summary>
		/// <returns>
		/// Returns the standard Exception message.
		/// </returns>
		public override string Message
		{
			get { return String.Format(CultureInfo.CurrentCulture, Resources.Exception_Missing_Self, FormatHelpers.Format(this)); }
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
		/// </summary>
		public EntityNotFoundException()
		  : this((IAuthorizationEntity)null)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="IAuthorizationEntity"/> entity.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		public EntityNotFoundException(IAuthorizationEntity entity)
		{
			if (entity == null)
			{
				EntityType = (EntityType)(-1);
				return;
			}

			ID = entity.ID;
			Name = entity.Name;
			EntityType = entity.EntityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityNotFoundException(Guid id, string name, EntityType entityType)
		{
			ID = id;
			Name = name;
			EntityType = entityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified the <see cref="Guid"/> identifier and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityNotFoundException(Guid id, EntityType entityType)
		  : this(id, null, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified the entity <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityNotFoundException(string name, EntityType entityType)
		  : this(Guid.Empty, name, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		public EntityNotFoundException(EntityType entityType)
		  : this(Guid.Empty, null, entityType)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityNotFoundException(IAuthorizationEntity entity, Exception innerException)
		  : base(innerException)
		{
			if (entity == null)
			{
				EntityType = (EntityType)(-1);
				return;
			}

			ID = entity.ID;
			Name = entity.Name;
			EntityType = entity.EntityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityNotFoundException(Guid id, string name, EntityType entityType, Exception innerException)
		  : base(innerException)
		{
			ID = id;
			Name = name;
			EntityType = entityType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified the <see cref="Guid"/> identifier and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityNotFoundException(Guid id, EntityType entityType, Exception innerException)
		  : this(id, null, entityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified the entity <see cref="String"/> name and <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityNotFoundException(string name, EntityType entityType, Exception innerException)
		  : this(Guid.Empty, name, entityType, innerException)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="EntityType"/> class.
		/// </summary>
		/// <param name="entityType">Represents the specified <see cref="EntityType"/>.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public EntityNotFoundException(EntityType entityType, Exception innerException)
		  : this(Guid.Empty, null, entityType, innerException)
		{ }

#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Represent the serialization information.</param>
		/// <param name="context">Represent the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected EntityNotFoundException(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{
			ID = (Guid)info.GetValue("Id", typeof(Guid));
			Name = info.GetString("Name");
			EntityType = (EntityType)info.GetValue("EntityType", typeof(EntityType));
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
			info.AddValue("Name", Name);
			info.AddValue("EntityType", EntityType);
		}
#endif
	}
}
