using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization
{
    /// <summary>
    /// An authorization audit entry.
    /// Captures the identity of the person who made the change, a time stamp, 
    /// and specific state about the audit event.
    /// </summary>
    public class AuthorizationAuditEntry : IAuthorizationAuditEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationAuditEntry"/> class.
        /// </summary>
        private AuthorizationAuditEntry()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationAuditEntry"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="modifiedBy">The modified by.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="cls">The authorization class.</param>
        /// <param name="obj">The authorization object.</param>
        /// <param name="action">The authorization action.</param>
        /// <param name="affectedIdentity">The affected identity.</param>
        /// <param name="rights">The rights.</param>
        public AuthorizationAuditEntry(int id, DateTime timestamp, IIdentityReference modifiedBy, AuditAction auditAction, IAuthorizationEntity cls, IAuthorizationEntity obj, IAuthorizationEntity action, IIdentityReference affectedIdentity, long? rights)
        {
            // Every property is set as given; nulls are accepted for the identities and entities,
            // and a null rights value means no mask was recorded.
            this.Id = id;
            this.Timestamp = timestamp;
            this.ModifiedBy = modifiedBy;
            this.AuditAction = auditAction;

            this.Class = cls;
            this.Object = obj;
            this.Action = action;

            this.AffectedIdentity = affectedIdentity;
            this.Rights = rights;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public DateTime Timestamp
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets a <see cref="IIdentityReference" /> that represents
        /// the individual or group who made the change.
        /// </summary>
        /// <value>
        /// The modified by.
        /// </value>
        public IIdentityReference ModifiedBy
        {
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the audit action.
        /// </summary>
        /// <value>
        /// The audit action.
        /// </value>
        public AuditAction AuditAction
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets the authorization <see cref="IAuthorizationEntity" /> in qustion (authorization class).
        /// </summary>
        /// <value>
        /// The class.
        /// </value>
        public IAuthorizationEntity Class
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the authorization <see cref="IAuthorizationEntity" /> in qustion (authorization object).
        /// </summary>
        /// <value>
        /// The object.
        /// </value>
        public IAuthorizationEntity Object
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the authorization <see cref="IAuthorizationEntity" /> in qustion (authorization action).
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public IAuthorizationEntity Action
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a <see cref="IIdentityReference" /> that represents the identity impacted by the change
        /// </summary>
        /// <value>
        /// The affected identity.
        /// </value>
        public IIdentityReference AffectedIdentity
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the rights "mask" impacted by the change. This is usually a Int64 value, although it is not guarenteed.
        /// </summary>
        /// <value>
        /// The rights.
        /// </value>
        public long? Rights
        {
            get;
            private set;
        }

        #endregion // Public Properties

        #region Internal Methods

        /// <summary>
        /// Reads an authorization audit entry from the next record of the IDataReader.
        /// This method advances the reader itself, so do not call IDataReader.Read() before calling it.
        /// Note: This method uses the current ordinals of statement that was coded to match the AuthorizationAuditEntry's constructor.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>An authorization audit entry or a null reference.</returns>
        /// <exception cref="System.ArgumentNullException"/>
        internal static IAuthorizationAuditEntry ReadAuditEntry(IDataReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            if (reader.Read())
            {
                int ordinalAuditId = reader.GetOrdinal("AuditID");
                int ordinalLogTimestampUtc = reader.GetOrdinal("LogTimestampUtc");
                int ordinalModifiedById = reader.GetOrdinal("ModifiedByID");
                int ordinalModifiedByFQN = reader.GetOrdinal("ModifiedByFQN");
                int ordinalModifiedByType = reader.GetOrdinal("ModifiedByType");
                int ordinalAction = reader.GetOrdinal("Action");
                int ordinalAuditClassId = reader.GetOrdinal("ClassID");
                int ordinalAuditObjectId = reader.GetOrdinal("ObjectID");
                int ordinalAuditActionId = reader.GetOrdinal("ActionID");
                int ordinalName = reader.GetOrdinal("Name");
                int ordinalDisplayName = reader.GetOrdinal("DisplayName");
                int ordinalRights = reader.GetOrdinal("Rights");
                int ordinalAffectedIdentityId = reader.GetOrdinal("AffectedIdentityID");
                int ordinalAffectedIdentityFQN = reader.GetOrdinal("AffectedIdentityFQN");
                int ordinalAffectedIdentityType = reader.GetOrdinal("AffectedIdentityType");
                return ReadAuditEntryGivenOrdinals(reader, ordinalAuditId, ordinalLogTimestampUtc, ordinalModifiedById, ordinalModifiedByFQN,
                    ordinalModifiedByType, ordinalAction, ordinalAuditClassId, ordinalAuditObjectId, ordinalAuditActionId, ordinalName,
                    ordinalDisplayName, ordinalRights, ordinalAffectedIdentityId, ordinalAffectedIdentityFQN, ordinalAffectedIdentityType);
            }

            return null;
        }

        /// <summary>
        /// Reads an authorization audit entry from the current position of the IDataReader.
        /// It is the responsibility of the caller to call IDataReader.Read() to move to the first record.
        /// Failure to do so will result in a undesirable results.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="ordinalAuditId">The ordinal of the audit id.</param>
        /// <param name="ordinalLogTimestampUtc">The ordinal of the log timestamp utc.</param>
        /// <param name="ordinalModifiedById">The ordinal of the modified by identifier.</param>
        /// <param name="ordinalModifiedByFQN">The ordinal of the modified by FQN.</param>
        /// <param name="ordinalModifiedByType">Type of the ordinal modified by.</param>
        /// <param name="ordinalAction">The ordinal of the action.</param>
        /// <param name="ordinalAuditClassId">The ordinal of the audit class identifier.</param>
        /// <param name="ordinalAuditObjectId">The ordinal of the audit object identifier.</param>
        /// <param name="ordinalAuditActionId">The ordinal of the audit action identifier.</param>
        /// <param name="ordinalName">The ordinal of the name.</param>
        /// <param name="ordinalDisplayName">The display name of the ordinal.</param>
        /// <param name="ordinalRights">The ordinal of the rights.</param>
        /// <param name="ordinalAffectedIdentityId">The ordinal of the affected identity identifier.</param>
        /// <param name="ordinalAffectedIdentityFQN">The ordinal of the affected identity FQN.</param>
        /// <param name="ordinalAffectedIdentityType">Type of the ordinal affected identity.</param>
        /// <returns>An audit authorization entry.</returns>
        private static IAuthorizationAuditEntry ReadAuditEntryGivenOrdinals(IDataReader reader, int ordinalAuditId, int ordinalLogTimestampUtc, int ordinalModifiedById, int ordinalModifiedByFQN, int ordinalModifiedByType, int ordinalAction, int ordinalAuditClassId, int ordinalAuditObjectId, int ordinalAuditActionId, int ordinalName, int ordinalDisplayName, int ordinalRights, int ordinalAffectedIdentityId, int ordinalAffectedIdentityFQN, int ordinalAffectedIdentityType)
        {
            AuthorizationAuditEntry audit = new AuthorizationAuditEntry();

            // Required (by database design)
            audit.Id = reader.GetInt32(ordinalAuditId);
            // Id and timestamp are read without a DBNull check, so a null in either column throws;
            // the timestamp is returned as stored, with no kind or time zone conversion here.
            audit.Timestamp = reader.GetDateTime(ordinalLogTimestampUtc);

            // Only ModifiedByID is checked for DBNull; a null FQN with a non-null id makes
            // GetString throw.
            if (!reader.IsDBNull(ordinalModifiedById))
            {
                string modifiedFullName = reader.GetString(ordinalModifiedByFQN);
                int modifiedByType = (!reader.IsDBNull(ordinalModifiedByType)) ? reader.GetInt32(ordinalModifiedByType) : -1;
                // An identity is built only when both a non-blank name and a type are present;
                // otherwise ModifiedBy stays null. -1 stands for a missing type.
                if (!string.IsNullOrWhiteSpace(modifiedFullName) && modifiedByType != -1)
                    audit.ModifiedBy = new ConcreteAuthorizationIdentity(reader.GetInt32(ordinalModifiedById), new FQName(modifiedFullName), (IdentityType)modifiedByType, false);
            }

            // The action column is read as a byte and cast without range checks, so an unknown
            // value becomes an undefined AuditAction.
            audit.AuditAction = (AuditAction)reader.GetByte(ordinalAction);

            // Each referenced entity gets only its id and type here; names are attached in the
            // next steps.
            if (!reader.IsDBNull(ordinalAuditActionId))
                audit.Action = new AuthorizationEntity(reader.GetGuid(ordinalAuditActionId), null, EntityType.Action);

            if (!reader.IsDBNull(ordinalAuditClassId))
                audit.Class = new AuthorizationEntity(reader.GetGuid(ordinalAuditClassId), null, EntityType.Class);

            if (!reader.IsDBNull(ordinalAuditObjectId))
                audit.Object = new AuthorizationEntity(reader.GetGuid(ordinalAuditObjectId), null, EntityType.Object);

            // A single Name column serves all three entities. Priority is Action, then Object,
            // then Class, so with both an action and a class id only the action gets the name.
            if (!reader.IsDBNull(ordinalName))
            {
                if (audit.Action != null)
                    ((AuthorizationEntity)audit.Action).Name = reader.GetString(ordinalName);
                else if (audit.Object != null)
                    ((AuthorizationEntity)audit.Object).Name = reader.GetString(ordinalName);
                else if (audit.Class != null)
                    ((AuthorizationEntity)audit.Class).Name = reader.GetString(ordinalName);
            }

            // DisplayName follows the same Action, Object, Class priority as Name, so both land on
            // the same entity.
            if (!reader.IsDBNull(ordinalDisplayName))
            {
                if (audit.Action != null)
                    ((AuthorizationEntity)audit.Action).DisplayName = reader.GetString(ordinalDisplayName);
                else if (audit.Object != null)
                    ((AuthorizationEntity)audit.Object).DisplayName = reader.GetString(ordinalDisplayName);
                else if (audit.Class != null)
                    ((AuthorizationEntity)audit.Class).DisplayName = reader.GetString(ordinalDisplayName);
            }
            
            if (!reader.IsDBNull(ordinalAffectedIdentityId))
            {
                // Same rule as ModifiedBy: the affected identity is set only when its id, a
                // non-blank FQN and a type are all present.
                string affectedIdentityFullName = reader.GetString(ordinalAffectedIdentityFQN);
                int affectedIdentityType = (!reader.IsDBNull(ordinalAffectedIdentityType)) ? reader.GetInt32(ordinalAffectedIdentityType) : -1;
                if (!string.IsNullOrWhiteSpace(affectedIdentityFullName) && affectedIdentityType != -1)
                    audit.AffectedIdentity = new ConcreteAuthorizationIdentity(reader.GetInt32(ordinalAffectedIdentityId), new FQName(affectedIdentityFullName), (IdentityType)affectedIdentityType, false);
            }

            // Rights stays null when the column is DBNull, which tells "no mask" apart from a mask
            // of 0.
            if (!reader.IsDBNull(ordinalRights))
                audit.Rights = reader.GetInt64(ordinalRights);
            
            return audit;
        }

        /// <summary>
        /// Reads a collection of authorization audit entries from the remaining records of the IDataReader.
        /// This method advances the reader itself, so do not call IDataReader.Read() before calling it.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="criteria">The criteria.</param>
        /// <returns>A collection of authorization audit Entries</returns>
        /// <exception cref="System.ArgumentNullException"/>
        internal static IEnumerable<IAuthorizationAuditEntry> ReadAuditEntries(IDataReader reader, Criteria criteria)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            // Column names match the single-row reader; the same names are resolved once here and
            // reused for every row.
            int ordinalAuditId = reader.GetOrdinal("AuditID");
            int ordinalLogTimestampUtc = reader.GetOrdinal("LogTimestampUtc");
            int ordinalModifiedById = reader.GetOrdinal("ModifiedByID");
            int ordinalModifiedByFQN = reader.GetOrdinal("ModifiedByFQN");
            int ordinalModifiedByType = reader.GetOrdinal("ModifiedByType");
            int ordinalAction = reader.GetOrdinal("Action");
            int ordinalAuditClassId = reader.GetOrdinal("ClassID");
            int ordinalAuditObjectId = reader.GetOrdinal("ObjectID");
            int ordinalAuditActionId = reader.GetOrdinal("ActionID");
            int ordinalName = reader.GetOrdinal("Name");
            int ordinalDisplayName = reader.GetOrdinal("DisplayName");
            int ordinalRights = reader.GetOrdinal("Rights");
            int ordinalAffectedIdentityId = reader.GetOrdinal("AffectedIdentityID");
            int ordinalAffectedIdentityFQN = reader.GetOrdinal("AffectedIdentityFQN");
            int ordinalAffectedIdentityType = reader.GetOrdinal("AffectedIdentityType");

            bool processTotalResults = (null != criteria);
            Collection<IAuthorizationAuditEntry> entries = new Collection<IAuthorizationAuditEntry>();

            while (reader.Read())
            {
                // Read the total number of hits.
                if (processTotalResults)
                {
                    // Total count capture follows the same rules as the other readers: only on the
                    // first row, only when TotalResults is -1, and -2 on overflow.
                    if (null != criteria)
                    {
                        if (criteria.TotalResults == -1)
                        {
                            try
                            {
                                int ordinalTotalResults = reader.GetOrdinal("TotalResults");
                                if (!reader.IsDBNull(ordinalTotalResults))
                                {
                                    criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ordinalTotalResults));
                                }
                            }
                            catch (OverflowException)
                            {
                                criteria.TotalResults = -2; // Indicate total hits overflow.
                            }
                        }
                    }

                    // Only try to get total hits on frist result.
                    processTotalResults = false;
                }

                IAuthorizationAuditEntry audit = ReadAuditEntryGivenOrdinals(reader,
                                    ordinalAuditId,
                                    ordinalLogTimestampUtc,
                                    ordinalModifiedById,
                                    ordinalModifiedByFQN,
                                    ordinalModifiedByType,
                                    ordinalAction,
                                    ordinalAuditClassId,
                                    ordinalAuditObjectId,
                                    ordinalAuditActionId,
                                    ordinalName,
                                    ordinalDisplayName,
                                    ordinalRights,
                                    ordinalAffectedIdentityId,
                                    ordinalAffectedIdentityFQN,
                                    ordinalAffectedIdentityType);

                // Entries are added in reader order; no null is ever added, since the per-row
                // reader always returns an instance.
                entries.Add(audit);
            }

            return entries;
        }

        #endregion
    }
}
