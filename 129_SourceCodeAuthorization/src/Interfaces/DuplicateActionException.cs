using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Authorization.Interfaces.Properties;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Represents a duplicate <see cref="AuthorizationActionDefinition"/> entity conflict.
	/// </summary>
	[Serializable]
	public class DuplicateActionException : DuplicateEntityException
	{
		/// <summary>
		/// Represents the <see cref="AuthorizationActionDefinition"/> associated <see cref="AuthorizationItemDefinition"/> entity.
		/// </summary>
		public IAuthorizationEntity AssociatedClass
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns the standard message regarding the specified entity type and name provided, or the identified entity type and Id.
		/// </summary>
		/// <returns>
		/// Returns the standard Exception message.
		/// </returns>
		public override string Message
		{
			get { return String.Format(CultureInfo.CurrentCulture, Resources.Exception_Duplicate_WithParent, FormatHelpers.Format(this), FormatHelpers.Format(AssociatedClass)); }
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class.
		/// </summary>
		public DuplicateActionException()
			: base(EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and associated class. 
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity associated to this exception.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		public DuplicateActionException(IAuthorizationEntity entity, IAuthorizationEntity associatedClass)
			: base(entity)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and associated class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		public DuplicateActionException(Guid id, string name, IAuthorizationEntity associatedClass)
			: base(id, name, EntityType.Action)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier and associated class.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		public DuplicateActionException(Guid id, IAuthorizationEntity associatedClass)
			: base(id, EntityType.Action)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name and associated class.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		public DuplicateActionException(string name, IAuthorizationEntity associatedClass)
			: base(name, EntityType.Action)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class.
		/// </summary>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		public DuplicateActionException(IAuthorizationEntity associatedClass)
			: base(EntityType.Action)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and associated class name.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(IAuthorizationEntity entity, string className)
			: base(entity)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and associated class name.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(Guid id, string name, string className)
			: base(id, name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier and associated class name.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(Guid id, string className)
			: base(id, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name and associated class name.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(string name, string className)
			: base(name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class name.
		/// </summary>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(string className)
			: base(EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and associated class identifier and name.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(IAuthorizationEntity entity, Guid classId, string className)
			: base(entity)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and associated class identifier and name.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(Guid id, string name, Guid classId, string className)
			: base(id, name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier and associated class identifier and name.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(Guid id, Guid classId, string className)
			: base(id, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name and associated class identifier and name.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		public DuplicateActionException(string name, Guid classId, string className)
			: base(name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity and associated class identifier.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		public DuplicateActionException(IAuthorizationEntity entity, Guid classId)
			: base(entity)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name and associated class identifier.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		public DuplicateActionException(Guid id, string name, Guid classId)
			: base(id, name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier and associated class identifier.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		public DuplicateActionException(Guid id, Guid classId)
			: base(id, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name and associated class identifier.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		public DuplicateActionException(string name, Guid classId)
			: base(name, EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class identifier.
		/// </summary>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		public DuplicateActionException(Guid classId)
			: base(EntityType.Action)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity, associated class and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(IAuthorizationEntity entity, IAuthorizationEntity associatedClass, Exception innerException) : base(entity, innerException)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name, associated class and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, string name, IAuthorizationEntity associatedClass, Exception innerException) : base(id, name, EntityType.Action, innerException)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier, associated class and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, IAuthorizationEntity associatedClass, Exception innerException) : base(id, EntityType.Action, innerException)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name, associated class and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(string name, IAuthorizationEntity associatedClass, Exception innerException) : base(name, EntityType.Action, innerException)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="associatedClass">Represents the associated class <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(IAuthorizationEntity associatedClass, Exception innerException) : base(EntityType.Action, innerException)
		{
			AssociatedClass = associatedClass ?? new ConcreteAuthorizationEntity(Guid.Empty, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity, associated class name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(IAuthorizationEntity entity, string className, Exception innerException) : base(entity, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name, associated class name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, string name, string className, Exception innerException) : base(id, name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier, associated class name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, string className, Exception innerException) : base(id, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name, associated class name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(string name, string className, Exception innerException) : base(name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(string className, Exception innerException) : base(EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(Guid.Empty, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity, associated class identifier and name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(IAuthorizationEntity entity, Guid classId, string className, Exception innerException) : base(entity, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name, associated class identifier and name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, string name, Guid classId, string className, Exception innerException) : base(id, name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier, associated class identifier and name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, Guid classId, string className, Exception innerException) : base(id, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name, associated class identifier and name and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="className">Represents the associated class name.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(string name, Guid classId, string className, Exception innerException) : base(name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, className, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="IAuthorizationEntity"/> entity, associated class identifier and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="entity">Represents the specified <see cref="IAuthorizationEntity"/> entity.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(IAuthorizationEntity entity, Guid classId, Exception innerException) : base(entity, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="Guid"/> identifier, <see cref="String"/> name, associated class identifier and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="name">Represents the specified entity name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, string name, Guid classId, Exception innerException) : base(id, name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the <see cref="Guid"/> identifier, associated class identifier and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="id">Represents the specified <see cref="Guid"/> identifier.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid id, Guid classId, Exception innerException) : base(id, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified the entity <see cref="String"/> name, associated class identifier and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="name">Represents the specified <see cref="String"/> name.</param>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(string name, Guid classId, Exception innerException) : base(name, EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified associated class identifier and underlying inner <see cref="Exception"/>.
		/// </summary>
		/// <param name="classId">Represents the associated class <see cref="Guid"/> identifier.</param>
		/// <param name="innerException">Represent the underlying inner <see cref="Exception"/>.</param>
		public DuplicateActionException(Guid classId, Exception innerException) : base(EntityType.Action, innerException)
		{
			AssociatedClass = new ConcreteAuthorizationEntity(classId, null, EntityType.Class);
		}

#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateActionException"/> class with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Represent the serialization information.</param>
		/// <param name="context">Represent the streaming context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected DuplicateActionException(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{
			AssociatedClass = new ConcreteAuthorizationEntity((Guid)info.GetValue("AssociatedClass.Id", typeof(Guid)), info.GetString("AssociatedClass.Name"), EntityType.Class);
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

			info.AddValue("AssociatedClass.Id", AssociatedClass.ID);
			info.AddValue("AssociatedClass.Name", AssociatedClass.Name);
		}
#endif
	}
}
