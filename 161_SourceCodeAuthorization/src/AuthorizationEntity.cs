using System;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;

namespace SourceCode.Authorization
{
    #region AuthorizationEntity 

    /// <summary>
    /// An simple implementation of the <see cref="IAuthorizationEntity"/> interface. This class provides
    /// a basic automatic-property for the three properties described by the
    /// <see cref="IAuthorizationEntity" />.
    /// </summary>
    [DebuggerDisplay("{EntityType}: Id={Id}, Name={Name}")]
    public class AuthorizationEntity : IAuthorizationEntity
    {

        #region IAuthorizationEntity Members

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid ID { get; private set; }
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        public EntityType EntityType { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="entityType">Type of the entity.</param>
        public AuthorizationEntity(Guid id, string name, EntityType entityType)
        {
            // No validation: any id, including Guid.Empty, and a null name are accepted;
            // DisplayName stays null with this overload.
            ID = id;
            Name = name;
            EntityType = entityType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="entityType">Type of the entity.</param>
        public AuthorizationEntity(Guid id, string name, string displayName, EntityType entityType)
        {
            // DisplayName is stored separately from Name. The class, object and action types
            // return Name as their display name instead.
            ID = id;
            Name = name;
            DisplayName = displayName;
            EntityType = entityType;
        }
    }

    #endregion
}
