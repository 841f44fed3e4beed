/*
 * Reads authorization records back out of an ArchiveX stream, one value at a time, in the order
 * the matching Add methods in ArchiveXSaveExtensions write them. Each composite reader builds its
 * object by calling smaller readers: an action pulls in an entity, a class pulls in an entity and
 * an identity, and an audit entry or role pulls in identities. Collections are stored as an Int32
 * count followed by that many records, and each collection reader loops on that count. The archive
 * is one cursor shared by every call, so reading a field out of order, or skipping one, shifts
 * every later value.
 */
using System;
using System.Collections.Generic;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Authorization
{
    using IAuthorizationIdentity = IIdentityReference;

    internal static class ArchiveXLoadExtensions
    {
        internal static IAuthorizationAction GetAuthorizationAction(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            // C# evaluates constructor arguments left to right, so the record is consumed as Guid,
            // name, Int64 mask, then a class entity; reordering these arguments would change the
            // order in which values are read.
            return new AuthorizationAction(ax.GetGuid(), ax.GetString(), ax.GetInt64(), ax.GetAuthorizationEntity(EntityType.Class));
        }

        /// <summary>
        /// An entity record holds only a Guid, a name and a display name and carries no type, so
        /// the caller passes the type implied by the record's position, such as EntityType.Class
        /// for an action's class.
        /// </summary>
        internal static IAuthorizationEntity GetAuthorizationEntity(this ArchiveX ax, EntityType entityType)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            return new AuthorizationEntity(ax.GetGuid(), ax.GetString(), ax.GetString(), entityType);
        }

        internal static AuthorizationActionCollection GetAuthorizationActionCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            AuthorizationActionCollection coll = new AuthorizationActionCollection();
            ax.FillAuthorizationActionCollection(coll);
            return coll;
        }

        internal static void FillAuthorizationActionCollection(this ArchiveX ax, AuthorizationActionCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            // The count is read first; a count of zero or less runs no iterations and leaves the
            // collection as it was.
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                coll.Add(ax.GetAuthorizationAction());
            }
        }

        internal static IIdentityReference GetAuthorizationIdentity(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            // The identity record is an Int32 ID, the fully qualified name as a string wrapped in
            // a new FQName, the identity type as one byte, the enabled flag and the display name.
            return new ConcreteAuthorizationIdentity(ax.GetInt32(), new FQName(ax.GetString()), (IdentityType)ax.GetByte(), ax.GetBool(), ax.GetString());
        }

        internal static IReadOnlyList<IIdentityReference> GetAuthorizationIdentityCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            return ax.FillAuthorizationIdentityCollection();
        }

        /// <summary>
        /// Builds and returns a new list rather than filling one passed in;
        /// GetAuthorizationIdentityCollection only delegates here after its own null check.
        /// </summary>
        internal static IReadOnlyList<IIdentityReference> FillAuthorizationIdentityCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            List<IIdentityReference> arr = new List<IIdentityReference>();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                arr.Add(ax.GetAuthorizationIdentity());
            }
            return arr;
        }

        internal static IAuthorizationClass GetAuthorizationClass(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            // The class record is Guid, name, inherit flag, propagate flag, parent class entity
            // and owner identity. The writer always emits the parent entity and the owner, using
            // empty ones for null, so these two reads always have data to consume.
            return new AuthorizationClass(ax.GetGuid(), ax.GetString(), ax.GetBool(), ax.GetBool(), ax.GetAuthorizationEntity(EntityType.Class), ax.GetAuthorizationIdentity());
        }

        internal static IAuthorizationAce GetAuthorizationAce(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            // A single type byte serves both the ACE's entity and its authoritative entity, while
            // the class entity between them is always read as EntityType.Class. After the byte
            // come granted, denied, inherited granted and inherited denied masks, then entity,
            // class entity, authoritative entity, identity and owner identity.
            EntityType entityType = (EntityType)ax.GetByte();
            return new AuthorizationAce(ax.GetInt64(), ax.GetInt64(), ax.GetInt64(), ax.GetInt64(), ax.GetAuthorizationEntity(entityType), ax.GetAuthorizationEntity(EntityType.Class), ax.GetAuthorizationEntity(entityType), ax.GetAuthorizationIdentity(), ax.GetAuthorizationIdentity());
        }

        internal static AuthorizationAceCollection GetAuthorizationAceCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            AuthorizationAceCollection coll = new AuthorizationAceCollection();
            FillAuthorizationAceCollection(ax, coll);
            return coll;
        }

        private static void FillAuthorizationAceCollection(ArchiveX ax, AuthorizationAceCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                coll.Add(ax.GetAuthorizationAce());
            }
        }

        internal static AuthorizationClassCollection GetAuthorizationClassCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            AuthorizationClassCollection coll = new AuthorizationClassCollection();
            FillAuthorizationClassCollection(ax, coll);
            return coll;
        }

        internal static void FillAuthorizationClassCollection(this ArchiveX ax, AuthorizationClassCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                coll.Add(ax.GetAuthorizationClass());
            }
        }

        internal static IAuthorizationObject GetAuthorizationObject(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            // The object record is Guid, name, display name, inherit, propagate, class entity,
            // parent object entity (read as EntityType.Object), the parent object's class entity,
            // and the owner identity.
            return new AuthorizationObject(ax.GetGuid(), ax.GetString(), ax.GetString(), ax.GetBool(), ax.GetBool(), ax.GetAuthorizationEntity(EntityType.Class), ax.GetAuthorizationEntity(EntityType.Object), ax.GetAuthorizationEntity(EntityType.Class), ax.GetAuthorizationIdentity());
        }

        internal static AuthorizationObjectCollection GetAuthorizationObjectCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            AuthorizationObjectCollection coll = new AuthorizationObjectCollection();
            FillAuthorizationObjectCollection(ax, coll);
            return coll;
        }

        private static void FillAuthorizationObjectCollection(ArchiveX ax, AuthorizationObjectCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                coll.Add(ax.GetAuthorizationObject());
            }
        }

        public static IAuthorizationAuditEntry GetAuthorizationAuditEntry(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            // The first byte is a bit set naming the optional parts that follow: 1 class, 2
            // object, 4 action, 8 affected identity, 16 rights. For example 17 (16 + 1) reads a
            // class entity and then an Int64 rights value, and leaves object, action and affected
            // identity null.
            byte include = ax.GetByte();
            int id = ax.GetInt32();
            DateTime timestamp = ax.GetDateTime();
            IIdentityReference modifiedBy = ax.GetAuthorizationIdentity();
            AuditAction auditAction = (AuditAction)ax.GetByte();
            // The optional parts come after all the fixed fields and must be read in this bit
            // order, the same order the writer uses.
            IAuthorizationEntity classEntity = (include & 1) != 0 ? ax.GetAuthorizationEntity(EntityType.Class) : null;
            IAuthorizationEntity objectEntity = (include & 2) != 0 ? ax.GetAuthorizationEntity(EntityType.Object) : null;
            IAuthorizationEntity actionEntity = (include & 4) != 0 ? ax.GetAuthorizationEntity(EntityType.Action) : null;
            IIdentityReference affectedIdentity = (include & 8) != 0 ? ax.GetAuthorizationIdentity() : null;
            // Without bit 16, rights stays null rather than 0, so a caller can tell an absent
            // rights value from a value of 0.
            long? rights = (include & 16) != 0 ? (long?)ax.GetInt64() : (long?)null;
            return new AuthorizationAuditEntry(id, timestamp, modifiedBy, auditAction, classEntity, objectEntity, actionEntity, affectedIdentity, rights);
        }

        public static System.Collections.ObjectModel.Collection<IAuthorizationAuditEntry> GetAuthorizationAuditEntryCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            System.Collections.ObjectModel.Collection<IAuthorizationAuditEntry> coll = new System.Collections.ObjectModel.Collection<IAuthorizationAuditEntry>();
            FillAuthorizationAuditEntryCollection(ax, coll);
            return coll;
        }

        private static void FillAuthorizationAuditEntryCollection(ArchiveX ax, System.Collections.ObjectModel.Collection<IAuthorizationAuditEntry> coll)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (coll == null)
                throw new ArgumentNullException(nameof(coll));
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                coll.Add(ax.GetAuthorizationAuditEntry());
            }
        }

        internal static IAuthorizationRoleDefinition GetAuthorizationRoleDefinition(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            // The role record is Int32 ID, Guid, name, display name, description, creator,
            // creation time, modifier, modification time, then an Int32 member count and that many
            // identity records.
            int id = ax.GetInt32();
            Guid guid = ax.GetGuid();
            string name = ax.GetString();
            string displayName = ax.GetString();
            string description = ax.GetString();
            string createdBy = ax.GetString();
            DateTime createdDateUtc = ax.GetDateTime();
            string modifiedBy = ax.GetString();
            DateTime modifiedDateUtc = ax.GetDateTime();
            // Members are gathered into a list first; the AuthorizationRoleDefinition constructor
            // then copies them into its own set.
            List<IIdentityReference> members = new List<IIdentityReference>();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                members.Add(ax.GetAuthorizationIdentity());
            }
            return new AuthorizationRoleDefinition(id, guid, name, displayName, description, createdBy, createdDateUtc, modifiedBy, modifiedDateUtc, members);
        }

        internal static AuthorizationRoleDefinitionCollection GetAuthorizationRoleDefinitionCollection(this ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            AuthorizationRoleDefinitionCollection coll = new AuthorizationRoleDefinitionCollection();
            FillAuthorizationRoleCollection(ax, coll);
            return coll;
        }

        private static void FillAuthorizationRoleCollection(ArchiveX ax, AuthorizationRoleDefinitionCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (coll == null)
                throw new ArgumentNullException(nameof(coll));
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                // Each role is read with GetAuthorizationRoleDefinition, which is the same layout
                // that AuthorizationRoleDefinitionCollection.Save writes.
                coll.Add(ax.GetAuthorizationRoleDefinition());
            }
        }
    }
}
