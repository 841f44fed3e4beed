/*
 * Writes authorization records into an ArchiveX stream, each as a fixed sequence of primitive
 * values that ArchiveXLoadExtensions reads back in the same order. Composite writers call the
 * smaller ones, and collections are written as an Int32 count followed by each item. Where the
 * reader always expects a nested record, a null property is replaced by an empty entity or
 * identity before writing, so no slot is ever skipped. Audit entries instead write a leading bit
 * set and leave out absent parts. Any change to the order or number of values written here needs
 * the same change in the matching Get method.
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

    internal static class ArchiveXSaveExtensions
    {
        internal static void AddAuthorizationAction(this ArchiveX ax, IAuthorizationAction action)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (action == null)
                throw new ArgumentNullException("action");
            ax.AddGuid(action.ID);
            ax.AddString(action.Name);
            ax.AddInt64(action.Mask);
            // The reader always consumes a class entity, so a null class is written as
            // AuthorizationClass.EmptyEntity; after a round trip the loaded action holds that
            // empty entity rather than null.
            ax.AddAuthorizationEntity(action.Class ?? AuthorizationClass.EmptyEntity);
        }

        internal static void AddAuthorizationEntity(this ArchiveX ax, IAuthorizationEntity entity)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (entity == null)
                throw new ArgumentNullException("entity");
            // The entity type is not written; the reader takes it from the record's position.
            ax.AddGuid(entity.ID);
            ax.AddString(entity.Name);
            ax.AddString(entity.DisplayName);
        }

        internal static void AddAuthorizationActionCollection(this ArchiveX ax, AuthorizationActionCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            // The count is written before the items so the reader knows how many records follow.
            ax.AddInt32(coll.Count);
            for (int i = 0; i < coll.Count; i++)
            {
                ax.AddAuthorizationAction(coll[i]);
            }
        }

        internal static void AddAuthorizationClass(this ArchiveX ax, IAuthorizationClass authClass)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (authClass == null)
                throw new ArgumentNullException("authClass");
            ax.AddGuid(authClass.ID);
            ax.AddString(authClass.Name);
            ax.AddBool(authClass.Inherit);
            ax.AddBool(authClass.Propagate);
            // The parent class and owner always fill their slots: null becomes
            // AuthorizationClass.EmptyEntity or ConcreteAuthorizationIdentity.Empty, which keeps
            // the reader in step.
            ax.AddAuthorizationEntity(authClass.ParentClass ?? AuthorizationClass.EmptyEntity);
            ax.AddAuthorizationIdentity(authClass.Owner ?? ConcreteAuthorizationIdentity.Empty);
        }

        internal static void AddAuthorizationClassCollection(this ArchiveX ax, AuthorizationClassCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            ax.AddInt32(coll.Count);
            for (int i = 0; i < coll.Count; i++)
            {
                ax.AddAuthorizationClass(coll[i]);
            }
        }

        internal static void AddAuthorizationIdentity(this ArchiveX ax, IAuthorizationIdentity identity)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));
            // The identity record is ID, the fully qualified name as its FQN string, the type as
            // one byte, the enabled flag and the display name; the reader rebuilds an FQName from
            // the string.
            ax.AddInt32(identity.ID);
            ax.AddString(identity.FullyQualifiedName.FQN);
            ax.AddByte((byte)identity.Type);
            ax.AddBool(identity.Enabled);
            ax.AddString(identity.DisplayName);
        }

        internal static void AddAuthorizationIdentityCollection(this ArchiveX ax, IReadOnlyList<IAuthorizationIdentity> coll)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (coll == null)
                throw new ArgumentNullException(nameof(coll));
            ax.AddInt32(coll.Count);
            for (int i = 0; i < coll.Count; i++)
            {
                ax.AddAuthorizationIdentity(coll[i]);
            }
        }

        internal static void AddAuthorizationAce(this ArchiveX ax, IAuthorizationAce ace)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (ace == null)
                throw new ArgumentNullException("ace");
            IAuthorizationEntity entity = ace.Entity;
            IAuthorizationEntity authEntity = ace.AuthoritativeEntity;
            // Both entities share one type byte. When only one is null, the missing one is built
            // with Guid.Empty, no name and the other's entity type; when both are null, both
            // become AuthorizationClass.EmptyEntity. For example, an ACE with an Object entity and
            // no authoritative entity writes type Object plus an empty Object-typed authoritative
            // entity.
            if (entity == null && authEntity == null)
            {
                entity = authEntity = AuthorizationClass.EmptyEntity;
            }
            else if (entity == null)
            {
                entity = new AuthorizationEntity(Guid.Empty, null, authEntity.EntityType);
            }
            else if (authEntity == null)
            {
                authEntity = new AuthorizationEntity(Guid.Empty, null, entity.EntityType);
            }
            // The type byte comes before the masks because the reader needs it before it can read
            // the entity records that follow.
            ax.AddByte((byte)entity.EntityType);
            ax.AddInt64(ace.Granted);
            ax.AddInt64(ace.Denied);
            ax.AddInt64(ace.InheritedGranted);
            ax.AddInt64(ace.InheritedDenied);
            ax.AddAuthorizationEntity(entity);
            // A null class entity is written as the empty class entity, like entity and
            // authoritative entity.
            ax.AddAuthorizationEntity(ace.ClassEntity ?? AuthorizationClass.EmptyEntity);
            ax.AddAuthorizationEntity(authEntity);
            // A missing identity or owner is written as a new identity with ID 0, a default
            // FQName, type User and disabled, so both identity slots are always present.
            ax.AddAuthorizationIdentity(ace.Identity ?? new ConcreteAuthorizationIdentity(0, new FQName(), IdentityType.User, false));
            ax.AddAuthorizationIdentity(ace.OwnerIdentity ?? new ConcreteAuthorizationIdentity(0, new FQName(), IdentityType.User, false));
        }

        internal static void AddAuthorizationAceCollection(this ArchiveX ax, AuthorizationAceCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            ax.AddInt32(coll.Count);
            for (int i = 0; i < coll.Count; i++)
            {
                ax.AddAuthorizationAce(coll[i]);
            }
        }

        internal static void AddAuthorizationObject(this ArchiveX ax, IAuthorizationObject obj)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (obj == null)
                throw new ArgumentNullException("obj");
            // The order must match GetAuthorizationObject: the parent object slot falls back to
            // AuthorizationObject.EmptyEntity, while the class and parent class slots fall back to
            // AuthorizationClass.EmptyEntity.
            ax.AddGuid(obj.ID);
            ax.AddString(obj.Name);
            ax.AddString(obj.DisplayName);
            ax.AddBool(obj.Inherit);
            ax.AddBool(obj.Propagate);
            ax.AddAuthorizationEntity(obj.Class ?? AuthorizationClass.EmptyEntity);
            ax.AddAuthorizationEntity(obj.ParentObject ?? AuthorizationObject.EmptyEntity);
            ax.AddAuthorizationEntity(obj.ParentObjectClass ?? AuthorizationClass.EmptyEntity);
            ax.AddAuthorizationIdentity(obj.Owner ?? ConcreteAuthorizationIdentity.Empty);
        }

        internal static void AddAuthorizationObjectCollection(this ArchiveX ax, AuthorizationObjectCollection coll)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
            if (coll == null)
                throw new ArgumentNullException("coll");
            ax.AddInt32(coll.Count);
            for (int i = 0; i < coll.Count; i++)
            {
                ax.AddAuthorizationObject(coll[i]);
            }
        }

        internal static void AddAuthorizationAuditEntry(this ArchiveX ax, IAuthorizationAuditEntry ae)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (ae == null)
                throw new ArgumentNullException(nameof(ae));
            // Each optional part sets one bit: 0x01 class, 0x02 object, 0x04 action, 0x08 affected
            // identity, 0x10 rights. An entry with only an object and rights writes 0x12, and
            // after the fixed fields it writes the object entity and then the rights value.
            ax.AddByte((byte)(
                (ae.Class == null ? 0 : 0x01)
                |
                (ae.Object == null ? 0 : 0x02)
                |
                (ae.Action == null ? 0 : 0x04)
                |
                (ae.AffectedIdentity == null ? 0 : 0x08)
                |
                (ae.Rights.HasValue ? 0x10 : 0)
            ));
            ax.AddInt32(ae.Id);
            ax.AddDateTime(ae.Timestamp);
            // ModifiedBy has no null fallback, so a null value makes AddAuthorizationIdentity
            // throw ArgumentNullException after the flags, ID and timestamp have already been
            // written.
            ax.AddAuthorizationIdentity(ae.ModifiedBy);
            ax.AddByte((byte)ae.AuditAction);
            // The optional parts follow in the same bit order the reader checks, each written only
            // when its bit was set above.
            if (ae.Class != null)
            {
                ax.AddAuthorizationEntity(ae.Class);
            }
            if (ae.Object != null)
            {
                ax.AddAuthorizationEntity(ae.Object);
            }
            if (ae.Action != null)
            {
                ax.AddAuthorizationEntity(ae.Action);
            }
            if (ae.AffectedIdentity != null)
            {
                ax.AddAuthorizationIdentity(ae.AffectedIdentity);
            }
            if (ae.Rights.HasValue)
            {
                ax.AddInt64(ae.Rights.Value);
            }
        }

        internal static void AddAuthorizationAuditEntryCollection(this ArchiveX ax, ICollection<IAuthorizationAuditEntry> coll)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (coll == null)
                throw new ArgumentNullException(nameof(coll));
            // ICollection supplies Count up front, so the count prefix can be written before the
            // entries are enumerated.
            ax.AddInt32(coll.Count);
            foreach (IAuthorizationAuditEntry item in coll)
            {
                ax.AddAuthorizationAuditEntry(item);
            }
        }

        internal static void AddAuthorizationRoleDefinition(this ArchiveX ax, IAuthorizationRoleDefinition role)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (role == null)
                throw new ArgumentNullException(nameof(role));
            ax.AddInt32(role.ID);
            ax.AddGuid(role.Guid);
            ax.AddString(role.Name);
            ax.AddString(role.DisplayName);
            ax.AddString(role.Description);
            ax.AddString(role.CreatedBy);
            ax.AddDateTime(role.CreatedDateUtc);
            ax.AddString(role.ModifiedBy);
            ax.AddDateTime(role.ModifiedDateUtc);
            // The member count comes before the members; a role with no members writes only a
            // zero.
            ax.AddInt32(role.Members.Count);
            foreach (IAuthorizationIdentity member in role.Members)
            {
                ax.AddAuthorizationIdentity(member);
            }
        }

        internal static void AddAuthorizationRoleDefinitionCollection(this ArchiveX ax, ICollection<IAuthorizationRoleDefinition> coll)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            if (coll == null)
                throw new ArgumentNullException(nameof(coll));
            ax.AddInt32(coll.Count);
            foreach (IAuthorizationRoleDefinition item in coll)
            {
                ax.AddAuthorizationRoleDefinition(item);
            }
        }
    }
}
