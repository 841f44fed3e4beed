using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Client
{
    /// <summary>Provides an application programming interface specifically for remote authorization calls.</summary>
    public class AuthorizationClient : BaseAPI, IDisposable
    {
        #region Constants

        /// <summary>
        /// Fully qualified server type name used to route every session call; it must match the
        /// server implementation's type name.
        /// </summary>
        private const string SERVERTYPE = "SourceCode.Authorization.Runtime.AuthorizationServer";

        /// <summary>
        /// Archive format version written at the head of every outgoing archive by CreateAx.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Fields

        private bool _isDisposed;

        #endregion

        #region Destructors

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~AuthorizationClient()
        {
            Dispose(false);
        }

        #endregion

        #region Temporary Methods

        /// <summary>
        /// Denies only specific rights for the given entity and identity.
        /// </summary>
        /// <param name="identity">The identity whose rights to remove.</param>
        /// <param name="entity">The entity that the specified rights will be restricted to.</param>
        /// <param name="rights">The bitmap rights to deny.</param>
        public void DenyRights(IIdentityReference identity, IAuthorizationEntity entity, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Only classes and objects carry rights; actions and any other entity type are
            // rejected before any remote call.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    DenyClassRights(identity, entity.ID, rights);
                    break;
                case EntityType.Object:
                    DenyObjectRights(identity, entity.ID, rights);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Denies the given rights, on a given <see cref="IAuthorizationClass">Class</see>, 
        /// to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identity">The identity to whom the rights are denied.</param>
        /// <param name="classId">The id of the class that the specified rights will be restricted to.</param>
        /// <param name="rights">The rights to be denied.</param>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.
        /// </exception>
        public void DenyClassRights(IIdentityReference identity, Guid classId, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            // Resolves the identity to its fully qualified name and type, which are what the
            // server keys rights on.
            DenyClassRights(identity.FullyQualifiedName.FQN, identity.Type, classId, rights);
        }

        /// <summary>
        /// Denies the given rights, on a given <see cref="IAuthorizationClass">Class</see>, 
        /// to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity to whom the rights are denied.</param>
        /// <param name="identityType">The identity type of the identity.</param>
        /// <param name="classId">The id of the class that the specified rights will be restricted to.</param>
        /// <param name="rights">The rights to be denied.</param>
        public void DenyClassRights(string identityName, IdentityType identityType, Guid classId, long rights)
        {
            DoSessionCall("DenyClassRights", new object[] { identityName, identityType, classId, rights });
        }

        /// <summary>
        /// Denies the given rights, on a given <see cref="IAuthorizationObject">Object</see>, 
        /// to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identity">The identity to whom the rights are denied.</param>
        /// <param name="objectId">The id of the object that the specified rights will be restricted to.</param>
        /// <param name="rights">The rights to be denied.</param>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.
        /// </exception>
        /// <exception cref="AuthorizationClientException">Object with ID '{0}' does not exist.</exception>
        public void DenyObjectRights(IIdentityReference identity, Guid objectId, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            DenyObjectRights(identity.FullyQualifiedName.FQN, identity.Type, objectId, rights);
        }

        /// <summary>
        /// Denies the given rights, on a given <see cref="IAuthorizationObject">Object</see>,
        /// to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity to whom the rights are denied.</param>
        /// <param name="identityType">The identity type of the identity.</param>
        /// <param name="objectId">The id of the object that the specified rights will be restricted to.</param>
        /// <param name="rights">The rights to be denied.</param>
        /// <exception cref="AuthorizationClientException">Object with ID '{0}' does not exist.</exception>
        public void DenyObjectRights(string identityName, IdentityType identityType, Guid objectId, long rights)
        {
            DoSessionCall("DenyObjectRights", new object[] { identityName, identityType, objectId, rights });
        }

        /// <summary>
        /// Deregisters the specified authorization entity instance.
        /// </summary>
        /// <param name="entity">The authorization entity instance to deregister.</param>
        public void Deregister(IAuthorizationEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Actions are deregistrable here, unlike in the rights methods, which accept only
            // classes and objects.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    DeregisterClass(entity.ID);
                    break;
                case EntityType.Object:
                    DeregisterObject(entity.ID);
                    break;
                case EntityType.Action:
                    DeregisterAction(entity.ID);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Deregisters an action. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="Authorization.AuthorizationResultCode">ActionNotFound</see>, if an Action matching the actionId cannot be found.
        /// </summary>
        /// <param name="actionId">Unique identifier of the action</param>
        public void DeregisterAction(Guid actionId)
        {
            DoSessionCall("DeregisterAction", new object[] { actionId });
        }

        /// <summary>
        /// Deregisters a <see cref="IAuthorizationClass">Class</see>. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="Authorization.AuthorizationResultCode">ClassNotFound</see>, if a Class matching the classId cannot be found.
        /// </summary>
        /// <param name="classId">Unique identifier of the Class</param>
        public void DeregisterClass(Guid classId)
        {
            DoSessionCall("DeregisterClass", new object[] { classId });
        }

        /// <summary>
        /// Deregisters an Object. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="Authorization.AuthorizationResultCode">ObjectNotFound</see>, if an Object matching the objectId cannot be found.
        /// </summary>
        /// <param name="objectId">Unique identifier of the Object</param>
        public void DeregisterObject(Guid objectId)
        {
            DoSessionCall("DeregisterObject", new object[] { objectId });
        }

        /// <summary>
        /// Returns an <see cref="IAuthorizationEntity">Authorization Entity</see> matching the provided <paramref name="entity"/>. Throws an <see cref="AuthorizationClientException"/> 
        /// with <see cref="AuthorizationClientException.ResultCode"/> <see cref="Authorization.AuthorizationResultCode">EntityNotFound</see>, if an Entity matching the entity cannot be found.
        /// </summary>
        /// <param name="entity">An <see cref="IAuthorizationEntity">Authorization Entity</see> object acing as a template (ID is the important attribute) of the authorization entity object to return.</param>
        /// <returns>An authorization entity object which matches the template provided by <paramref name="entity"/>.</returns>
        public IAuthorizationEntity GetEntity(IAuthorizationEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Dispatches on EntityType, so only the template's ID and type matter; its other
            // properties are ignored.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    return GetClass(entity.ID);
                case EntityType.Object:
                    return GetObject(entity.ID);
                case EntityType.Action:
                    return GetAction(entity.ID);
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Returns an Action matching the provided <paramref name="actionId"/>. Throws an <see cref="AuthorizationClientException"/> 
        /// with <see cref="AuthorizationClientException.ResultCode"/> <see cref="Authorization.AuthorizationResultCode">ActionNotFound</see>, if an Action matching the actionId cannot be found.
        /// </summary>
        /// <param name="actionId">Unique identifier of the Action</param>
        /// <returns>An <see cref="AuthorizationAction">Action</see> object matching the <paramref name="actionId"/> provided.</returns>
        public IAuthorizationAction GetAction(Guid actionId)
        {
            var buffer = (byte[])DoSessionCall("GetAction", new object[] { actionId });

            // A null reply is returned as null instead of raising an error, so callers must handle
            // null even though not-found is reported by exception.
            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAction();
        }

        /// <summary>
        /// Returns an Action matching the provided <paramref name="actionName"/> and parent class id. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="Authorization.AuthorizationResultCode">ActionNotFound</see>, if an Action matching the actionName cannot be found.
        /// </summary>
        /// <param name="actionName">Name of the Action</param>
        /// <param name="classId">Unique identifier of the parent Class</param>
        /// <returns>An <see cref="AuthorizationAction">Action</see> object matching the <paramref name="actionName"/> provided.</returns>
        public IAuthorizationAction GetAction(string actionName, Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetAction", new object[] { actionName, classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAction();
        }

        /// <summary>
        /// Gets all actions. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ActionNotFound</see>, if no actions can be found.
        /// </summary>
        /// <returns>An enumerable collection of <see cref="AuthorizationAction">Action</see> objects.</returns>
        public IEnumerable<IAuthorizationAction> GetActions()
        {
            var buffer = (byte[])DoSessionCall("GetActions", new object[0]);

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationActionCollection();
        }

        /// <summary>
        /// Gets all actions for the specified <see cref="IAuthorizationClass">Class</see>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ActionNotFound</see>, if no actions can be found.
        /// </summary>
        /// <param name="classId">Unique identifier of the parent Class.</param>
        /// <returns>An enumerable collection of <see cref="AuthorizationAction">Action</see> objects.</returns>
        public IEnumerable<IAuthorizationAction> GetActions(Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetActions", new object[] { classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationActionCollection();
        }

        /// <summary>
        /// Gets all actions for the specified <see cref="IAuthorizationClass">Class</see> including actions imported from other classes.
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ActionNotFound</see>, if no actions can be found.
        /// </summary>
        /// <param name="classId">Unique identifier of the parent Class.</param>
        /// <returns>An enumerable collection of <see cref="AuthorizationAction">Action</see> objects.</returns>
        public IEnumerable<IAuthorizationAction> GetAllActions(Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetAllActions", new object[] { classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationActionCollection();
        }

        /// <summary>
        /// Get's the class with. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ClassNotFound</see>, if no class can be found. Will return null if the id does not exist.
        /// </summary>
        /// <param name="classId">Unique identifier of the parent class.</param>
        /// <returns>An <see cref="AuthorizationClass">Authorization Class</see> object matching the provided <paramref name="classId"/>.</returns>
        public IAuthorizationClass GetClass(Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetClass", new object[] { classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationClass();
        }

        /// <summary>
        /// Returns an <see cref="AuthorizationClass">Authorization Class</see> matching the provided <paramref name="className"/>. Throws an <see cref="AuthorizationClientException"/> 
        /// with <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">ClassNotFound</see>, if no class can be found.
        /// </summary>
        /// <param name="className">The class name being searched by.</param>
        /// <returns>A <see cref="AuthorizationClass">Class</see> object matching the provided <paramref name="className"/>.</returns>
        public IAuthorizationClass GetClass(string className)
        {
            var buffer = (byte[])DoSessionCall("GetClass", new object[] { className });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationClass();
        }

        /// <summary>
        /// Returns an <see cref="ACE">Access Control Entry</see> matching the provided <paramref name="ace"/>. If the identity in the <paramref name="ace"/>
        /// fails to resolve, then an <see cref="AuthorizationClientException"/> is thrown with <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">IdentityNotFound</see>, 
        /// if the Entity type (of the Entity contained within the <see cref="ACE"/>) is invalid, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="ace">An ACE that acts as the template for the ACE returned.</param>
        /// <returns>An <see cref="ACE">Access Control Entry</see> that matches (object wise) the <paramref name="ace"/> provided.</returns>
        public IAuthorizationAce GetAce(IAuthorizationAce ace)
        {
            if (ace == null)
                throw new ArgumentNullException("ace");

            return GetAce(ace.Identity, ace.Entity);
        }

        /// <summary>
        /// Returns an <see cref="ACE">Access Control Entry</see> matching the provided <paramref name="identity"/> and <paramref name="entity"/>. If the identity fails to resolve, then an <see cref="AuthorizationClientException"/> is thrown
        /// with <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Entity type is invalid, then the exception will have a 
        /// <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identity">The identity for which the <see cref="IAuthorizationAce">ACE</see> is being requested for.</param>
        /// <param name="entity">The entity for  which the <see cref="IAuthorizationAce">ACE</see> is being requested for.</param>
        /// <returns>An <see cref="ACE">Access Control Entry</see> that matches (object wise) the <paramref name="identity"/> and <paramref name="entity"/> provided.</returns>
        public IAuthorizationAce GetAce(IIdentityReference identity, IAuthorizationEntity entity)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Falls through to the throw below for any type other than Class or Object, including
            // Action.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    return GetClassAce(identity.FullyQualifiedName.FQN, identity.Type, entity.ID);
                case EntityType.Object:
                    return GetObjectAce(identity.FullyQualifiedName.FQN, identity.Type, entity.ID);
            }

            throw new ArgumentOutOfRangeException("entity");
        }

        /// <summary>
        /// Returns an <see cref="ACE">Access Control Entry</see> matching the provided <paramref name="identityName"/> and <paramref name="classId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ClassNotFound</see>, if the Class cannot be found. Returns null if the identity is not found.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the ACE is to be retrieved. Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the ACE is to be retrieved.</param>
        /// <param name="classId">Unique identifier of the parent Class.</param>
        /// <returns>An <see cref="ACE">Access Control Entry</see> matching the provided identity and class id.</returns>
        public IAuthorizationAce GetClassAce(string identityName, IdentityType identityType, Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetClassAce", new object[] { identityName, identityType, classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAce();
        }

        /// <summary>
        /// Returns an <see cref="ACE">Access Control Entrie</see>es for the provided <paramref name="entity"/>. If the entity.EntityType is not a <see cref="EntityType">supported value</see>, then an 
        /// <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">InvalidEntity</see> is thrown.
        /// </summary>
        /// <param name="entity">The class or object whose ACL is to be retrieved. The <see cref="IAuthorizationEntity.EntityType">enty type</see> must be <see cref="EntityType.Class">class</see> or <see cref="EntityType.Object">object</see>.</param>
        /// <returns>A collection of <see cref="ACE">Access Control Entries</see> which are assigned to the provided <paramref name="entity"/>.</returns>
        public IEnumerable<IAuthorizationAce> GetAcl(IAuthorizationEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            switch (entity.EntityType)
            {
                case EntityType.Class:
                    return GetClassAcl(entity.ID);
                case EntityType.Object:
                    return GetObjectAcl(entity.ID);
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Returns a collection of <see cref="ACE">Access Control Entries</see> for the provided <paramref name="classId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ClassNotFound</see>, if the Class cannot be found. 
        /// </summary>
        /// <param name="classId">Unique identifier of the parent Class.</param>
        /// <returns>A collection of <see cref="ACE">Access Control Entries</see> matching the provided <paramref name="classId"/>.</returns>
        public IEnumerable<IAuthorizationAce> GetClassAcl(Guid classId)
        {
            var buffer = (byte[])DoSessionCall("GetClassAcl", new object[] { classId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAceCollection();
        }

        /// <summary>
        /// Returns a collection of all <see cref="IAuthorizationClass">Classes</see>. If there are no <see cref="IAuthorizationClass">Classes</see>, then an
        /// empty collection is returned.
        /// </summary>
        /// <returns>A collection of <see cref="IAuthorizationClass">Classes</see>. An empty collection if no <see cref="IAuthorizationClass">Classes</see> exist.</returns>
        public IEnumerable<IAuthorizationClass> GetClasses()
        {
            var buffer = (byte[])DoSessionCall("GetClasses", new object[0]);

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationClassCollection();
        }

        /// <summary>
        /// Returns a collection of <see cref="IAuthorizationClass">Classes</see> matching the criteria in the <paramref name="criteria"/> object. If there are no <see cref="IAuthorizationClass">Classes</see>, 
        /// then an empty collection is returned. Modifies the criteria's <see cref="Criteria.TotalResults">TotalResults</see> property to the total results matching.
        /// </summary>
        /// <param name="criteria">A <see cref="Criteria"/> object composed of <see cref="BaseFilter">Filter</see> object matching the objects to be returned.</param>
        /// <returns>A collection of <see cref="IAuthorizationClass">Classes</see>. An empty collection if no <see cref="IAuthorizationClass">Classes</see> exist.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Out paramaters cannot be null here.")]
        public IEnumerable<IAuthorizationClass> GetClasses(Criteria criteria)
        {
            var criteriaData = GetCriteriaData(criteria);
            var buffer = (byte[])DoSessionCall("GetClasses", new object[] { criteriaData });

            // A null reply yields null rather than an empty collection, and criteria.TotalResults
            // is then left unchanged.
            if (buffer == null)
                return null;

            // Reply layout: a 32-bit total count first, then the collection. The reads must stay
            // in this order because the archive is read sequentially.
            var ax = new ArchiveX(buffer);
            // TotalResults is the full match count and can exceed the number of items returned in
            // this page.
            criteria.TotalResults = ax.GetInt32();

            return ax.GetAuthorizationClassCollection();
        }

        /// <summary>
        /// Returns a collection of all <see cref="IAuthorizationAuditEntry">Audit Entries</see> matching the criteria in the <paramref name="criteria"/> object. 
        /// If there are no <see cref="IAuthorizationAuditEntry">Audit Entries</see>, then an empty collection is returned.
        /// Modifies the criteria's <see cref="Criteria.TotalResults">TotalResults</see> property to the total results matching.
        /// </summary>
        /// <param name="criteria">A <see cref="Criteria"/> object composed of <see cref="BaseFilter">Filter</see> object matching the objects to be returned.</param>
        /// <returns>A collection of <see cref="IAuthorizationAuditEntry">Classes</see>. An empty collection if no <see cref="IAuthorizationAuditEntry">Audit Entries</see> exist.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Out paramaters cannot be null here.")]
        public IEnumerable<IAuthorizationAuditEntry> GetAuditLog(Criteria criteria)
        {
            var criteriaData = GetCriteriaData(criteria);
            var buffer = (byte[])DoSessionCall("GetAuditLog", new object[] { criteriaData });

            // On a null reply TotalResults is left untouched.
            if (buffer == null)
                return null;

            // The reply is read in order: the Int32 total, then the entries.
            var ax = new ArchiveX(buffer);
            criteria.TotalResults = ax.GetInt32();

            return ax.GetAuthorizationAuditEntryCollection();
        }

        /// <summary>
        /// Returns the bitmap rights for the provided <paramref name="identity"/> and <paramref name="entity"/>. 
        /// If the identity fails to resolve, then an <see cref="AuthorizationClientException"/> is thrown with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Entity type is invalid, then the exception will have a 
        /// <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identity">The identity for which the rights are requested for.</param>
        /// <param name="entity">The entity for which the rights are being requested for.</param>
        /// <returns>The bitmap rights for the provided <paramref name="identity"/> and <paramref name="entity"/>.</returns>
        public long GetRights(IIdentityReference identity, IAuthorizationEntity entity)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Only classes and objects have a rights bitmap; any other type throws.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    return GetClassRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID);
                case EntityType.Object:
                    return GetObjectRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID);
            }

            throw new ArgumentOutOfRangeException("entity");
        }

        /// <summary>
        /// Returns the bitmap rights for the provided <paramref name="identityName"/> and <paramref name="classId"/>. 
        /// If the identityName fails to resolve, then an <see cref="AuthorizationClientException"/> is thrown with 
        /// <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">IdentityNotFound</see>, 
        /// if the class identifier fails to resolve, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the rights are requested.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="classId">The id of the class against which permissions will be checked.</param>
        /// <returns>The bitmap rights for the provided <paramref name="identityName"/> and <paramref name="classId"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// ClassId requires a value.<br />
        /// -or-<br />
        /// Identity requires a value.
        /// </exception>
        public long GetClassRights(string identityName, IdentityType identityType, Guid classId)
        {
            // The unboxing cast requires the server to return a boxed long; a null reply throws
            // NullReferenceException here.
            return (long)DoSessionCall("GetClassRights", new object[] { identityName, identityType, classId });
        }

        /// <summary>
        /// Returns the best guess for the current user in the form of a 'constructed identity', which generally amounts to a windows identity. If the 
        /// Secure Token Provider (STP) component is installed and configured to authentication with Windows Integration, then the resulting identity will
        /// be prefixed by the STP Domain; otherwise, the authentication label is used as the prefix. If the user is not authenticated, then the authentication
        /// label will be used as the user with no domain prefix. 
        /// </summary>
        /// <returns>The best effort constructed identity for the current user.</returns>
        public string GetCurrentUser()
        {
            return (string)DoSessionCall("GetCurrentUser", new object[0]);
        }

        /// <summary>
        /// Returns the current identity. If the Authorization Engine is not configured to support auto-identity provisioning, then a <see cref="AuthorizationClientException"/> 
        /// is thrown, with a <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">NoAutoIdentity</see>.
        /// </summary>
        /// <returns>Returns the current <see cref="IIdentityReference">Identity</see> or raises an <see cref="AuthorizationClientException">Authorization Client Exception</see> with 
        /// a <see cref="AuthorizationClientException.ResultCode"/> of <see cref="AuthorizationResultCode">NoAutoIdentity</see>, 
        /// if the provisioning is disabled.</returns>
        public IIdentityReference GetCurrentIdentity()
        {
            var buffer = (byte[])DoSessionCall("GetCurrentIdentity", new object[0]);

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationIdentity();
        }

        /// <summary>
        /// Returns the identity matching the provided <paramref name="name"/> and <paramref name="type"/>. If a matching identity is not found, 
        /// then an <see cref="AuthorizationClientException">Authorization Client Exception</see> is thrown 
        /// with a <see cref="AuthorizationClientException.ResultCode">ResultCode</see> of <see cref="AuthorizationResultCode">NotFoundIdentity</see>.
        /// </summary>
        /// <param name="name">The name of the identity against which the search will be based on. Must not be empty or null.</param>
        /// <param name="type">The <see cref="IdentityType"/> of the <paramref name="name"/></param>
        /// <returns>The <see cref="IIdentityReference">Identity</see>.</returns>
        /// <exception cref="AuthorizationClientException" />
        public IIdentityReference GetIdentity(string name, IdentityType type)
        {
            // Starts with no search flags, so an IdentityType outside Group, Role and User passes
            // an empty mask to the server.
            AuthorizationIdentitySearchOptions searchType = 0;

            switch (type)
            {
                case IdentityType.Group:
                    searchType |= AuthorizationIdentitySearchOptions.Groups;
                    break;
                case IdentityType.Role:
                    searchType |= AuthorizationIdentitySearchOptions.Roles;
                    break;
                case IdentityType.User:
                    searchType |= AuthorizationIdentitySearchOptions.Users;
                    break;
            }

            // Delegates to the options overload, so both overloads issue the same remote call.
            return GetIdentity(name, searchType);
        }

        /// <summary>
        /// Returns the identity matching the provided <paramref name="name"/> and <paramref name="identitySearchOptions"/>. 
        /// If a matching identity is not found, then an <see cref="AuthorizationClientException">Authorization Client Exception</see> is thrown with a 
        /// <see cref="AuthorizationClientException.ResultCode">ResultCode</see> of <see cref="AuthorizationResultCode">NotFoundIdentity</see>.
        /// </summary>
        /// <param name="name">The name of the identity against which the search will be based on. Must not be empty or null.</param>
        /// <param name="identitySearchOptions">The <see cref="AuthorizationIdentitySearchOptions">Search Criteria</see></param>
        /// <returns>The <see cref="IIdentityReference">Identity</see>.</returns>
        /// <exception cref="AuthorizationClientException" />
        public IIdentityReference GetIdentity(string name, AuthorizationIdentitySearchOptions identitySearchOptions)
        {
            var buffer = (byte[])DoSessionCall("GetIdentity", new object[] { name, identitySearchOptions });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationIdentity();
        }

        /// <summary>
        /// Returns the <see cref="IAuthorizationObject">Authorization Object</see> matching the provided <paramref name="objectId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="objectId">Unique identifier of the object.</param>
        /// <returns>The <see cref="IAuthorizationObject">Authorization Object</see> matching the provided <paramref name="objectId"/>.</returns>
        public IAuthorizationObject GetObject(Guid objectId)
        {
            var buffer = (byte[])DoSessionCall("GetObject", new object[] { objectId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObject();
        }

        /// <summary>
        /// Returns the <see cref="IAuthorizationObject">Authorization Object</see> matching the <paramref name="name"/> and provided <paramref name="classId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="classId">Unique identifier of the parent class.</param>
        /// <returns>The <see cref="IAuthorizationObject">Authorization Object</see> object matching the <paramref name="name"/> and provided <paramref name="classId"/>.</returns>
        public IAuthorizationObject GetObject(string name, Guid classId)
        {
            // The trailing false is a third argument the server overload requires; leaving it out
            // would target a different remote signature.
            var buffer = (byte[])DoSessionCall("GetObject", new object[] { name, classId, false });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObject();
        }

        /// <summary>
        /// Returns an <see cref="ACE">Access Control Entry</see> matching the provided <paramref name="identityName"/> and <paramref name="objectId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. Returns null if the identity is not found.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the ACE is to be retrieved. Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the ACE is to be retrieved.</param>
        /// <param name="objectId">The ID of the <see cref="IAuthorizationObject">Authorization Object</see> to which the <see cref="ACE">Access Control Entry</see> is applied to.</param>
        /// <returns>An <see cref="ACE">Access Control Entry</see> matching the provided identity and object id.</returns>
        public IAuthorizationAce GetObjectAce(string identityName, IdentityType identityType, Guid objectId)
        {
            var buffer = (byte[])DoSessionCall("GetObjectAce", new object[] { identityName, identityType, objectId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAce();
        }

        /// <summary>
        /// Returns a collection of <see cref="ACE">Access Control Entries</see> for the provided <paramref name="objectId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="objectId">The ID of the <see cref="IAuthorizationObject">Authorization Object</see> whose <see cref="IAuthorizationAce">Access Control Element</see> is being requested.</param>
        /// <returns>A collection of <see cref="ACE">Access Control Entries</see> matching the provided object id.</returns>
        public IEnumerable<IAuthorizationAce> GetObjectAcl(Guid objectId)
        {
            var buffer = (byte[])DoSessionCall("GetObjectAcl", new object[] { objectId });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAceCollection();
        }

        /// <summary>
        /// Returns an aggregate set of <see cref="ACE">Access Control Entries</see> for the provided <paramref name="objectId"/> and also
        /// the specified <paramref name="identityId">Identity id</paramref> and its group/role collection (to which the identity belongs.)
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="objectId">The ID of the <see cref="IAuthorizationObject">Authorization Object</see> whose <see cref="IAuthorizationAce">Access Control Element</see> is being requested.</param>
        /// <param name="identityId">The Identity Id; The Identity to which belong the identity whose Id was provided are also checked and the Acl's are aggregated.
        /// This allows a caller to simply pass the Identity Id to retrieve back an Acl that determines the effectiveness of access to listed Acl's,
        /// rather than them having to pass all the Group/User/Role Ids too to obtain an Acl that takes everything into consideration. This, off course, will return you back
        /// an aggregate effective Acl.</param>
        /// <param name="explicitlySetOnly">Flag determining whether only ACLs/ACEs that deviate from defaults should be included in data returned to caller.</param>
        /// <returns>A collection of <see cref="ACE">Access Control Entries</see> matching the provided object id and also the identities (of provided identity id) Group/Role membership.</returns>
        public IEnumerable<IAuthorizationAce> GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly)
        {
            var buffer = (byte[])DoSessionCall("GetEntityAclForIdentityAndContainers", new object[] { objectId, identityId, explicitlySetOnly });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationAceCollection();
        }

        /// <summary>
        /// Returns the bitmap rights for the provided <paramref name="identityName"/> and <paramref name="objectId"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="identityName">The name of the identity for which the rights are requested.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="objectId">The ID of the <see cref="IAuthorizationObject">Authorization Object</see> for which the rights are being requested for.</param>
        /// <returns>The bitmap rights.</returns>
        public long GetObjectRights(string identityName, IdentityType identityType, Guid objectId)
        {
            return (long)DoSessionCall("GetObjectRights", new object[] { identityName, identityType, objectId });
        }

        /// <summary>
        /// Returns the bitmap rights for the provided <paramref name="identityName"/> and <paramref name="objectIds"/>.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the rights are requested.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="classId">The classId of the object.</param>
        /// <param name="parentObjectId">The ParentObjectId of the <see cref="IAuthorizationObject"/> for which the rights are being requested for.</param>
        /// <returns>The bitmap rights collection.</returns>
        public Dictionary<Guid, long> GetObjectsRights(string identityName, IdentityType identityType, Guid classId,
            Guid parentObjectId, IEnumerable<Guid> objectIds)
        {
            // The cast assumes the server returns a Dictionary<Guid, long> keyed by object id; any
            // other reply type throws InvalidCastException.
            return (Dictionary<Guid, long>)DoSessionCall("GetObjectsRights", new object[] { identityName, identityType, classId, parentObjectId, objectIds });
        }

        /// <summary>
        /// Used for checking the Integration Paremeters under View -> Security
        /// </summary>
        /// <param name="identityName">The name of the identity that calls Autorization endpoint</param>
        /// <returns>True/False based on the role.</returns>
        public bool CheckIntegrationPermissions(string identityName)
        {
            return (bool)DoSessionCall("CheckIntegrationPermissions", new object[] { identityName });
        }

        /// <summary>
        /// Returns the collection of bitmap rights for the provided collection of <paramref name="objectNameClassIdCollection"/>. Undetermined/invalid objectIds recieve no Acl.  
        /// </summary>
        /// <param name="identityName">The name of the identity for which the rights are requested.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="objectNameClassIdCollection">A collection of AuthorizationObjectInfo's which pair the ClassId and ObjectId for which the rights are being requested for.</param>
        /// <returns>A collection of AuthorizationObjectInfo's with Granted/Denied flags set appropriately for the provided identity.</returns>
        public IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(string identityName, IdentityType identityType, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection)
        {
            // Unlike most name-based calls, this one rejects an empty name locally as well as a
            // null one, and throws ArgumentNullException in both cases.
            if (string.IsNullOrEmpty(identityName))
                throw new ArgumentNullException("identityName");
            if (objectNameClassIdCollection == null)
                throw new ArgumentNullException("objectNameClassIdCollection");

            // The trailing false selects the server overload; with it, this four-argument call is
            // distinguished from the five-argument GetObjectsRights call.
            return (IEnumerable<IAuthorizationObjectInfo>)DoSessionCall("GetObjectsRights", new object[] { identityName, identityType, objectNameClassIdCollection, false });
        }

        /// <summary>
        /// Returns a collection of all <see cref="IAuthorizationObject">Authorization Objects</see>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <returns>
        /// Returns a collection of all <see cref="IAuthorizationObject">Authorization Objects</see>. An empty collection if no <see cref="IAuthorizationClass">Classes</see> exist.
        /// </returns>
        public IEnumerable<IAuthorizationObject> GetObjects()
        {
            var buffer = (byte[])DoSessionCall("GetObjects", new object[0]);

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObjectCollection();
        }

        /// <summary>
        /// Returns a collection of all <see cref="IAuthorizationObject">Authorization Objects</see> matching the criteria in the <paramref name="criteria"/> object. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// Modifies the criteria's <see cref="Criteria.TotalResults">TotalResults</see> property to the total results matching.
        /// </summary>
        /// <param name="criteria">A <see cref="Criteria"/> object composed of <see cref="BaseFilter">Filter</see> object matching the objects to be returned.</param>
        /// <returns>Returns a collection of all <see cref="IAuthorizationObject">Authorization Objects</see>. An empty collection if no <see cref="IAuthorizationClass">Classes</see> exist.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Out paramaters cannot be null here.")]
        public IEnumerable<IAuthorizationObject> GetObjects(Criteria criteria)
        {
            var criteriaData = GetCriteriaData(criteria);
            var buffer = (byte[])DoSessionCall("GetObjects", new object[] { criteriaData });

            // A null reply leaves TotalResults as it was.
            if (buffer == null) return null;

            // The reply holds the total count first, then the objects; the read order must not
            // change.
            var ax = new ArchiveX(buffer);
            criteria.TotalResults = ax.GetInt32();

            return ax.GetAuthorizationObjectCollection();
        }

        /// <summary>
        /// Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> matching the provided <paramref name="parentObject"/>.
        /// </summary>
        /// <param name="parentObject">The <see cref="IAuthorizationObject"/> whose children are being requested.</param>
        /// <returns>
        ///  Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> in relation to the provided <paramref name="parentObject"/>.
        /// </returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationEntity parentObject)
        {
            // Only the parent's ID is sent, so any entity type may be passed; the server decides
            // whether it has children.
            if (parentObject == null)
                throw new ArgumentNullException("parentObject", Resources.ErrorArgumentNull);

            var buffer = (byte[])DoSessionCall("GetObjectsByParentObject", new object[] { parentObject.ID });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObjectCollection();
        }

        /// <summary>
        /// Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> matching the provided <paramref name="authClass"/>.
        /// </summary>
        /// <param name="authClass">The <see cref="IAuthorizationClass">Class of Objects</see> whose instances are being requested.</param>
        /// <returns>
        /// Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> in relation to the provided <see cref="AuthorizationClass"/>.
        /// </returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationClass authClass)
        {
            if (authClass == null)
                throw new ArgumentNullException("authClass");

            var buffer = (byte[])DoSessionCall("GetObjectsByClass", new object[] { authClass.ID });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObjectCollection();
        }

        /// <summary>
        /// Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> matching the provided <paramref name="parentObject"/> and <paramref name="childObjectClass"/>. 
        /// Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNotFound</see>, if the Object cannot be found. 
        /// </summary>
        /// <param name="parentObject">The parent  <see cref="IAuthorizationObject">Authorization Object</see> whose children are being requested.</param>
        /// <param name="childObjectClass">The <see cref="IAuthorizationClass">Class of Objects</see> whose instances are being requested.</param>
        /// <returns>
        /// Returns a collection of <see cref="IAuthorizationObject">Authorization Objects</see> matching the provided <paramref name="parentObject"/> and <paramref name="childObjectClass"/>.
        /// </returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject, IAuthorizationClass childObjectClass)
        {
            if (parentObject == null)
                throw new ArgumentNullException("parentObject");
            if (childObjectClass == null)
                throw new ArgumentNullException("childObjectClass");

            // Sends the parent and child class IDs under the GetObjects method name; the server
            // selects the overload from the two Guid arguments.
            var buffer = (byte[])DoSessionCall("GetObjects", new object[] { parentObject.ID, childObjectClass.ID });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationObjectCollection();
        }

        /// <summary>
        /// Grants the given rights, on a given entity, to the specified identity.
        /// </summary>
        /// <param name="identity">The identity to whom the rights are granted.</param>
        /// <param name="entity">The entity that the given rights are applied to.</param>
        /// <param name="rights">The rights to be granted.</param>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.<br />
        /// -or-<br />
        /// Entity requires a value.
        /// </exception>
        public void GrantRights(IIdentityReference identity, IAuthorizationEntity entity, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (entity == null)
                throw new ArgumentNullException("entity");

            switch (entity.EntityType)
            {
                case EntityType.Class:
                    GrantClassRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID, rights);
                    break;
                case EntityType.Object:
                    GrantObjectRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID, rights);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Grants the given rights, on a given <see cref="IAuthorizationClass">Class</see>, to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identity">The identity to whom the rights are granted.</param>
        /// <param name="classId">The id of the class that the given rights are applied to.</param>
        /// <param name="rights">The rights to be granted.</param>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.
        /// </exception>
        /// <exception cref="AuthorizationClientException">Class with ID '{0}' does not exist.</exception>
        public void GrantClassRights(IIdentityReference identity, Guid classId, long rights)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            GrantClassRights(identity.FullyQualifiedName.FQN, identity.Type, classId, rights);
        }

        /// <summary>
        /// Grants the given rights, on a given <see cref="IAuthorizationClass">Class</see>, to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity to whom the rights are granted.</param>
        /// <param name="identityType">The identity type of the identity.</param>
        /// <param name="classId">The id of the class that the given rights are applied to.</param>
        /// <param name="rights">The rights to be granted.</param>
        /// <exception cref="AuthorizationClientException">Class with ID '{0}' does not exist.</exception>
        public void GrantClassRights(string identityName, IdentityType identityType, Guid classId, long rights)
        {
            DoSessionCall("GrantClassRights", new object[] { identityName, identityType, classId, rights });
        }

        /// <summary>
        /// Grants the given rights, on a given <see cref="IAuthorizationObject">Object</see>, to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identity">The identity to whom the rights are granted.</param>
        /// <param name="objectId">The id of the object that the given rights are applied to.</param>
        /// <param name="rights">The rights to be granted.</param>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.
        /// </exception>
        /// <exception cref="AuthorizationClientException">Object with ID '{0}' does not exist.</exception>
        public void GrantObjectRights(IIdentityReference identity, Guid objectId, long rights)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            GrantObjectRights(identity.FullyQualifiedName.FQN, identity.Type, objectId, rights);
        }

        /// <summary>
        /// Grants the given rights, on a given <see cref="IAuthorizationObject">Object</see>, to the specified <see cref="IIdentityReference">Identity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity to whom the rights are granted.</param>
        /// <param name="identityType">The identity type of the identity.</param>
        /// <param name="objectId">The id of the object that the given rights are applied to.</param>
        /// <param name="rights">The rights to be granted.</param>
        /// <exception cref="AuthorizationClientException">Object with ID '{0}' does not exist.</exception>
        public void GrantObjectRights(string identityName, IdentityType identityType, Guid objectId, long rights)
        {
            DoSessionCall("GrantObjectRights", new object[] { identityName, identityType, objectId, rights });
        }

        /// <summary>
        /// Checks if an identity (user or group) is authorized to perform the given rights on the specified entity. Also provides user information
        /// to the Authentication Label. If an identity is not found, then an <see cref="AuthorizationClientException"/> is thrown 
        /// with a <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Entity 
        /// type is invalid, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identity">The identity for which the permissions will be checked. The <see cref="IIdentityReference.Type">Type</see> of the identity must be either a <see cref="IdentityType.Group">Group</see> or <see cref="IdentityType.User">User</see>.</param>
        /// <param name="entity">The entity against which permissions will be checked.</param>
        /// <param name="rights">The bitmap rights to be checked against the entity.</param>
        /// <returns>true if the identity has appropriate permissions for the entity and rights provided, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">
        /// Identity requires a value.<br />
        /// -or-<br />
        /// authorizationEntity requires a value.
        /// </exception>
        public bool IsAuthorized(IIdentityReference identity, IAuthorizationSecurableEntity entity, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            // The entity null check happens in the string overload, after the identity's FQN has
            // been read.
            return IsAuthorized(identity.FullyQualifiedName.FQN, identity.Type, entity, rights);
        }

        /// <summary>
        /// Checks if an identity (user or group) is authorized to perform the given rights on the specified entity. If an identity is not found, 
        /// then an <see cref="AuthorizationClientException"/> is thrown with a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Entity type is invalid, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the permissions will be checked. Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="entity">The entity against which permissions will be checked.</param>
        /// <param name="rights">The bitmap rights to be checked against the entity.</param>
        /// <returns>true if the identity has appropriate permissions for the entity and rights provided, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">
        /// Entity requires a value.</exception>
        public bool IsAuthorized(string identityName, IdentityType identityType, IAuthorizationSecurableEntity entity, long rights)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Securable entities dispatch to class or object checks; other types throw
            // ArgumentOutOfRangeException.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    return IsAuthorizedForClass(identityName, identityType, entity.ID, rights);
                case EntityType.Object:
                    return IsAuthorizedForObject(identityName, identityType, entity.ID, rights);
            }

            throw new ArgumentOutOfRangeException("entity");
        }

        /// <summary>
        /// Checks if an identity (user or group) is authorized to perform the given rights on the specified <see cref="IAuthorizationClass">Class</see>. 
        /// If an identity is not found, then an <see cref="AuthorizationClientException"/> is thrown with a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Class type is invalid, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the permissions will be checked. Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="classId">The id of the <see cref="IAuthorizationClass">Class</see> against which permissions will be checked.</param>
        /// <param name="rights">The bitmap rights to be checked against the <see cref="IAuthorizationClass">Class</see>.</param>
        /// <returns>true if the identity has the appropriate permissions for the class and rights provided, false otherwise.</returns>
        public bool IsAuthorizedForClass(string identityName, IdentityType identityType, Guid classId, long rights)
        {
            // The cast assumes a boxed bool reply; a null reply cannot be converted.
            return (bool)DoSessionCall("IsAuthorizedForClass", new object[] { identityName, identityType, classId, rights });
        }

        /// <summary>
        /// Checks if an identity (user or group) is authorized to perform the given rights on the specified <paramref name="objectId"/>.
        /// If an identity is not found, then an <see cref="AuthorizationClientException"/> is thrown with a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">IdentityNotFound</see>, if the Object type is invalid, then the exception will have a <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">InvalidEntity</see>.
        /// </summary>
        /// <param name="identityName">The name of the identity for which the permissions will be checked. Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights are to be retrieved.</param>
        /// <param name="objectId">The id of the <see cref="IAuthorizationObject">Object</see> against which permissions will be checked.</param>
        /// <param name="rights">The bitmap rights to be checked against the <see cref="IAuthorizationObject">Object</see>.</param>
        /// <returns>true if the identity has appropriate permissions for the object and rights provided, false otherwise.</returns>
        public bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectId, long rights)
        {
            return (bool)DoSessionCall("IsAuthorizedForObject", new object[] { identityName, identityType, objectId, rights });
        }

        /// <summary>
        /// Registers an Action. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ActionNameUniqueConstraint</see>, if the Class already contains an action with the same name.
        /// </summary>
        /// <param name="actionInstance">An <see cref="AuthorizationAction">Action</see> object detailing the action to be registered.</param>
        /// <returns>Unique identifier of the registered Action</returns>
        public Guid Register(IAuthorizationAction actionInstance)
        {
            // Payloads are built with CreateAx so the version header precedes the serialized
            // entity.
            var ax = CreateAx();
            ax.AddAuthorizationAction(actionInstance);

            // The server returns the new Action's Guid; the cast assumes a Guid reply.
            return (Guid)DoSessionCall("RegisterAction", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Registers a Class. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ClassNameUniqueConstraint</see>, if the Class already exists.
        /// </summary>
        /// <param name="classInstance">An <see cref="AuthorizationClass">Class</see> object detailing the class to be registered.</param>
        /// <returns>The class ID (Unique identifier of the registered Class).</returns>
        public Guid Register(IAuthorizationClass classInstance)
        {
            var ax = CreateAx();
            ax.AddAuthorizationClass(classInstance);

            // Returns the Guid the server assigns to the new class.
            return (Guid)DoSessionCall("RegisterClass", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Registers an Object. Throws an <see cref="AuthorizationClientException"/> with <see cref="AuthorizationClientException.ResultCode"/> 
        /// <see cref="AuthorizationResultCode">ObjectNameUniqueConstraint</see>, if the Class already contains an object with the same name.
        /// If <see cref="AuthorizationClientException.ResultCode"/> <see cref="AuthorizationResultCode">ClassNotFound</see>, if the
        /// parent class cannot be found.
        /// </summary>
        public Guid Register(IAuthorizationObject objectInstance)
        {
            var ax = CreateAx();
            ax.AddAuthorizationObject(objectInstance);

            // Returns the Guid the server assigns to the new object.
            return (Guid)DoSessionCall("RegisterObject", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Revokes all of an identity's rights (granted and denied) for a specific entity.
        /// </summary>
        /// <param name="ace">The <see cref="IAuthorizationAce">access control element (ACE)</see> for which all rights should be revoked.</param>
        public void RevokeRights(IAuthorizationAce ace)
        {
            if (ace == null)
                throw new ArgumentNullException("ace");

            // Revokes the union of both masks, so every explicitly granted or denied bit is
            // cleared in one call. For example, Granted 0b0101 with Denied 0b0010 revokes 0b0111.
            RevokeRights(ace.Identity, ace.Entity, ace.Granted | ace.Denied);
        }

        /// <summary>
        /// Revokes only specific rights for the given entity and identity.
        /// </summary>
        /// <param name="identity">The identity whose rights to remove.</param>
        /// <param name="entity">The entity that the specified rights will be restricted to.</param>
        /// <param name="rights">The bitmap rights to deny.</param>
        public void RevokeRights(IIdentityReference identity, IAuthorizationEntity entity, long rights)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (entity == null)
                throw new ArgumentNullException("entity");

            switch (entity.EntityType)
            {
                case EntityType.Class:
                    RevokeClassRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID, rights);
                    break;
                case EntityType.Object:
                    RevokeObjectRights(identity.FullyQualifiedName.FQN, identity.Type, entity.ID, rights);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }
        }

        /// <summary>
        /// Revokes all of an identity's rights (granted and denied) for a specific class.
        /// </summary>
        /// <param name="classId">The class to revoke all rights from.</param>
        public void RevokeClassRights(Guid classId, long rights)
        {
            // This overload sends no identity, so the server applies the revoke without naming
            // one.
            DoSessionCall("RevokeClassRights", new object[] { classId, rights });
        }

        /// <summary>
        /// Revokes all of an identity's rights (granted and denied) for a specific class.
        /// </summary>
        /// <param name="identityName">The name of the identity for whom the rights will be revoked.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights will be revoked.</param>
        /// <param name="classId">The id of the class to revoke all rights from.</param>
        public void RevokeClassRights(string identityName, IdentityType identityType, Guid classId, long rights)
        {
            DoSessionCall("RevokeClassRights", new object[] { identityName, identityType, classId, rights });
        }

        /// <summary>
        /// Revokes all of an identity's rights (granted and denied) for a specific object.
        /// </summary>
        /// <param name="objectId">The object to revoke all rights from.</param>
        public void RevokeObjectRights(Guid objectId, long rights)
        {
            // Sends no identity, only the object ID and mask.
            DoSessionCall("RevokeObjectRights", new object[] { objectId, rights });
        }

        /// <summary>
        /// Revokes all of an identity's rights (granted and denied) for a specific object.
        /// </summary>
        /// <param name="identityName">The name of the group for whom the rights will be revoked.  Must not be null or empty.</param>
        /// <param name="identityType">The identity type of the identity for which the rights will be revoked.</param>
        /// <param name="objectId">The id of the object to revoke all rights from.</param>
        public void RevokeObjectRights(string identityName, IdentityType identityType, Guid objectId, long rights)
        {
            DoSessionCall("RevokeObjectRights", new object[] { identityName, identityType, objectId, rights });
        }

        /// <summary>
        /// Updates the specified action instance.
        /// </summary>
        /// <param name="actionInstance">An <see cref="AuthorizationAction">Action</see> object detailing the action to be updated.</param>
        public void Update(IAuthorizationAction actionInstance)
        {
            // Update payloads use the same versioned archive format as Register, so the server
            // reads both the same way.
            var ax = CreateAx();
            ax.AddAuthorizationAction(actionInstance);

            DoSessionCall("UpdateAction", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Updates the specified class instance.
        /// </summary>
        /// <param name="classInstance">An <see cref="AuthorizationClass">Class</see> object detailing the class to be updated.</param>
        public void Update(IAuthorizationClass classInstance)
        {
            var ax = CreateAx();
            ax.AddAuthorizationClass(classInstance);

            DoSessionCall("UpdateClass", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Updates the specified object instance.
        /// </summary>
        /// <param name="objectInstance">An <see cref="AuthorizationObject">Object</see> object detailing the object to be updated.</param>
        public void Update(IAuthorizationObject objectInstance)
        {
            var ax = CreateAx();
            ax.AddAuthorizationObject(objectInstance);

            DoSessionCall("UpdateObject", new object[] { GetData(ax) });
        }

        /// <summary>
        /// Breaks the inheritance of rights from the parent.
        /// </summary>
        /// <param name="entity">The security-enabled entity whose inheritance of rights from its parent are to be broken.</param>
        public void BreakInheritance(IAuthorizationSecurableEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Unlike the rights methods, an unsupported type here throws NotSupportedException
            // rather than ArgumentOutOfRangeException.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    BreakClassInheritance(entity.ID);
                    break;
                case EntityType.Object:
                    BreakObjectInheritance(entity.ID);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Breaks the inheritance of rights from the parent.
        /// </summary>
        /// <param name="classId">The unique ID of the class whose inheritance of rights from its parent is to be broken.</param>
        public void BreakClassInheritance(Guid classId)
        {
            DoSessionCall("BreakClassInheritance", new object[] { classId });
        }

        /// <summary>
        /// Breaks the inheritance of rights from the parent.
        /// </summary>
        /// <param name="objectId">The unique ID of the object whose inheritance of rights from its parent is to be broken.</param>
        public void BreakObjectInheritance(Guid objectId)
        {
            DoSessionCall("BreakObjectInheritance", new object[] { objectId });
        }

        /// <summary>Breaks the inheritance of rights from the parent.</summary>
        /// <param name="objectId">The unique ID of the object whose inheritance of rights from its parent is to be broken.</param>
        public void BreakObjectInheritance(Guid objectId, InheritanceRightOption option)
        {
            // The option is passed through to the server, which selects the three-argument-free
            // overload by the extra InheritanceRightOption argument.
            DoSessionCall("BreakObjectInheritance", new object[] { objectId, option });
        }

        /// <summary>
        /// Restores the inheritance of rights from the parent.
        /// </summary>
        /// <param name="entity">The security-enabled entity whose inheritance of rights from its parent is to be restored.</param>
        public void RestoreInheritance(IAuthorizationSecurableEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // An unsupported entity type throws NotSupportedException, matching BreakInheritance.
            switch (entity.EntityType)
            {
                case EntityType.Class:
                    RestoreClassInheritance(entity.ID);
                    break;
                case EntityType.Object:
                    RestoreObjectInheritance(entity.ID);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Restores the inheritance of rights from the parent.
        /// </summary>
        /// <param name="classId">The unique ID of the class whose inheritance of rights from its parent is to be restored.</param>
        public void RestoreClassInheritance(Guid classId)
        {
            DoSessionCall("RestoreClassInheritance", new object[] { classId });
        }

        /// <summary>
        /// Restores the inheritance of rights from the parent.
        /// </summary>
        /// <param name="objectId">The unique ID of the object whose inheritance of rights from its parent is to be restored.</param>
        public void RestoreObjectInheritance(Guid objectId)
        {
            DoSessionCall("RestoreObjectInheritance", new object[] { objectId });
        }

        /// <summary>Restores the inheritance of rights from the parent.</summary>
        /// <param name="objectId">The unique ID of the object whose inheritance of rights from its parent is to be restored.</param>
        public void RestoreObjectInheritance(Guid objectId, InheritanceRightOption option)
        {
            // Passes the option through in the same shape as BreakObjectInheritance.
            DoSessionCall("RestoreObjectInheritance", new object[] { objectId, option });
        }

        /// <summary>
        /// Gets the role.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        public IAuthorizationRoleDefinition GetRole(string roleName)
        {
            var buffer = (byte[])DoSessionCall("GetRole", new object[] { roleName });

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationRoleDefinition();
        }

        /// <summary>
        /// Gets the roles.
        /// </summary>
        public IEnumerable<IAuthorizationRoleDefinition> GetRoles()
        {
            var buffer = (byte[])DoSessionCall("GetRoles", new object[0]);

            return (buffer == null) ? null : new ArchiveX(buffer).GetAuthorizationRoleDefinitionCollection();
        }

        #endregion

        #region Internal

        /// <summary>
        /// Single gateway for every remote call. The checks run in order of cheapest local state
        /// first: disposed, then no connection, then not connected, then not authenticated, so the
        /// exception names the first unmet precondition.
        /// </summary>
        [DebuggerStepThrough]
        internal object DoSessionCall(string method, object[] parameters)
        {
            // Checked first so a disposed client throws ObjectDisposedException even though
            // Dispose also clears Connection.
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorObjectDisposed, GetType().FullName));

            if (Connection == null)
                throw new InvalidOperationException(Resources.ErrorConnectionNotInitialized);

            if (!Connection.IsConnected)
                throw new InvalidOperationException(Resources.ErrorConnectionNotConnected);

            if (!Connection.IsAuthenticated)
                throw new InvalidOperationException(Resources.ErrorConnectionNotAuthenticated);

            // Every call targets the same server type; the method name string must match the
            // server-side method exactly, and the parameter array's order and types form the
            // contract with that overload.
            return RemoteSessionCall(SERVERTYPE, method, parameters);
        }

        /// <summary>
        /// Every archive sent to the server starts with the protocol VERSION, so all register,
        /// update and criteria payloads share the same leading header. Build outgoing archives
        /// through this method rather than new ArchiveX() so the version is never omitted.
        /// </summary>
        internal static ArchiveX CreateAx()
        {
            var ax = new ArchiveX();
            ax.AddVersion(VERSION);
            return ax;
        }

        /// <summary>
        /// Finalizes the archive and copies out exactly ax.Size bytes, because the archive's
        /// backing Buffer can be larger than the written payload; sending ax.Buffer directly would
        /// ship trailing bytes. Update runs before Reset so Size reflects the finished content.
        /// </summary>
        internal static byte[] GetData(ArchiveX ax)
        {
            ax.Update();
            ax.Reset();
            var serverData = new byte[ax.Size];
            // Copy only the used region: with a 4096-byte backing buffer holding 37 bytes of
            // payload, the result is a 37-byte array.
            Buffer.BlockCopy(ax.Buffer, 0, serverData, 0, ax.Size);
            return serverData;
        }

        /// <summary>
        /// Serializes the criteria into a versioned archive. Callers pass the criteria through
        /// without a null check, so a null criteria fails here when Save is called.
        /// </summary>
        private static byte[] GetCriteriaData(Criteria criteria)
        {
            var ax = CreateAx();
            criteria.Save(ax);
            return GetData(ax);
        }

        #endregion

        #region BaseAPI Members

        ///<summary>
        /// Releases the connection held by this client.
        ///</summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after cleanup so the finalizer does not run
            // Dispose(false) again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the connection is disposed only on an explicit Dispose, not
        /// from the finalizer, since during finalization the connection object may already have
        /// been finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (Connection != null)
                        Connection.Dispose();
                }
                // Set after releasing resources so a repeated Dispose does nothing more; every
                // later DoSessionCall throws ObjectDisposedException.
                _isDisposed = true;
            }

            // The reference is cleared on every call, including from the finalizer and on repeated
            // Dispose, so no path leaves a stale connection reachable.
            Connection = null;
        }

        ///<summary>
        /// Determines if the object has already been disposed.
        ///</summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
