/*
 * Immutable IAuthorizationEntity holding an ID, name, display name and entity type, set only by
 * its constructors.
 */
using System;

namespace SourceCode.Authorization.Interfaces.Internal
{
    internal sealed class ConcreteAuthorizationEntity : IAuthorizationEntity
    {
        public Guid ID { get; private set; }
        public String Name { get; private set; }
        public String DisplayName { get; private set; }
        public EntityType EntityType { get; private set; }

        /// <summary>
        /// The display name defaults to the name.
        /// </summary>
        public ConcreteAuthorizationEntity(Guid id, String name, EntityType entityType)
            : this(id, name, name, entityType)
        {
        }

        public ConcreteAuthorizationEntity(Guid id, String name, String displayName, EntityType entityType)
        {
            ID = id;
            Name = name;
            DisplayName = displayName;
            EntityType = entityType;
        }

        public ConcreteAuthorizationEntity(string value, EntityType entityType)
            : this(value, null, entityType)
        {
        }

        /// <summary>
        /// Takes value as the ID if it parses as a Guid, otherwise as the name, so one of ID and
        /// Name stays empty or null; a null value ends up as a null Name, and any other exception
        /// propagates.
        /// </summary>
        public ConcreteAuthorizationEntity(string value, string displayName, EntityType entityType)
        {
            DisplayName = displayName;
            EntityType = entityType;

            try
            {
                ID = new Guid(value);
            }
            catch (Exception ex)
            {
                if (ex is ArgumentNullException || ex is System.FormatException || ex is OverflowException)
                {
                    Name = value;
                }
                else { throw; }
            }
        }
    }
}
