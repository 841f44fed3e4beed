/*
 * Stores and loads claims configuration and session tokens through stored procedures in the
 * Identity schema: claim types, issuers, realms with their audiences, claim type mappings with
 * their claim type maps, and token bytes. Each public method creates its own Dac with CreateDac,
 * runs its procedure calls and disposes the Dac, so no connection object is shared between calls.
 * Reader results come back as flat joined rows, and the private Set methods fold consecutive rows
 * into object graphs by comparing IDs with the last object built. Issuers, claim type maps and
 * claim type mappings are added and updated through Merge procedures that read an ID back, and
 * issuers are checked against two regular expressions before they are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Data;
using SourceCode.Data.Sql;

namespace SourceCode.Security.Claims
{
    internal class ClaimsDataService : IK2DataService
    {
        #region Constants

        /// <summary>
        /// Context name handed to every Dac built by CreateDac, so changing it redirects every
        /// procedure call in this class.
        /// </summary>
        private const string HostServerDB = "HostServerDB";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Set once by the constructor and never reassigned, so every Dac created here uses this
        /// provider.
        /// </summary>
        private IDataAccessProvider _provider;

        #endregion Fields

        #region Constructors/Destructors

        /// <summary>
        /// Chains to the provider overload with SqlDataAccessProvider.Default, so the null check
        /// there also covers this path.
        /// </summary>
        internal ClaimsDataService()
            : this(SqlDataAccessProvider.Default)
        {
        }
        /// <summary>
        /// Issuer Name pattern: ASCII letters, digits, spaces, underscores and hyphens. The *
        /// quantifier lets an empty string match, so an empty Name passes ValidateInput while a
        /// null Name does not.
        /// </summary>
        Regex regexName = new Regex("^[a-z A-Z0-9_-]*$");
        /// <summary>
        /// Description pattern: letters, digits, hyphen, apostrophe, parentheses, underscore, any
        /// whitespace, comma and period. An empty string matches, and ValidateInput skips this
        /// check when Description is null.
        /// </summary>
        Regex regexDesc = new Regex("^[a-zA-Z0-9\\-\\'\\(\\)_\\s,.]*$");

        internal ClaimsDataService(IDataAccessProvider dacProvider)
        {
            // Rejecting null here keeps _provider non-null for the object's lifetime, so CreateDac
            // needs no check of its own.
            if (dacProvider == null)
            {
                throw new ArgumentNullException("dacProvider");
            }

            this._provider = dacProvider;
        }
        #endregion Constructors/Destructors

        #region Methods

        #region Helper
        /// <summary>
        /// Creates the Dac with the correct context.
        /// </summary>
        private Dac CreateDac()
        {
            // A new Dac per call; every caller wraps it in using, so it is disposed before the
            // method returns, also when a procedure throws.
            return new Dac(_provider, ClaimsDataService.HostServerDB);
        }

        /// <summary>
        /// Gets the value of the column in the IDataReader and handles null.
        /// </summary>
        /// <returns>Empty string if <c>null</c>, otherwise a non-null string.</returns>
        internal static string EmptyIfNull(IDataReader reader, string columnName)
        {
            // Indexing by name throws when the result set lacks the column, so every column name
            // passed in must be returned by the procedure being read.
            object value = reader[columnName];
            // Convert.ToString turns both null and DBNull.Value into an empty string, so a NULL
            // column reads as "" rather than null. Example: a NULL Description becomes "".
            return Convert.ToString(value) ?? String.Empty;
        }

        /// <summary>
        /// Gets the value of the column in the DataRow and handles null.
        /// </summary>
        /// <returns>Empty string if <c>null</c>, otherwise a non-null string.</returns>
        internal static string EmptyIfNull(DataRow dataRow, string columnName)
        {
            // Same contract as the reader overload, applied to a DataRow.
            object value = dataRow[columnName];
            return Convert.ToString(value) ?? String.Empty;
        }

        #endregion Helper


        #region Claim Types
        public bool AddClaimType(string claimType)
        {
            using (Dac dac = CreateDac())
            {
                // rows is the count returned by ExecuteNonQuery; the method reports true only when
                // that count is at least one.
                int rows = dac.ExecuteNonQuery("[Identity].[AddClaimType]",
                    "ClaimType", claimType);
                return rows > 0;
            }
        }

        public List<String> GetClaimTypes()
        {
            var types = new List<string>();
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetClaimTypes]"))
                {
                    // Each row adds one entry in reader order; a NULL ClaimType becomes "" rather
                    // than being skipped, and duplicates are not filtered here.
                    while (reader.Read())
                        types.Add(EmptyIfNull(reader, "ClaimType"));
                    // Returning inside both using blocks still disposes the reader first and then
                    // the Dac.
                    return types;
                }
            }
        }
        #endregion Claim Types
        #region Issuers

        /// <summary>
        /// Gets the issuer with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Issuer GetIssuer(int id)
        {
            using (Dac dac = CreateDac())
            {
                // Only the first row is read and built with SetIssuer, which never fills
                // ClaimTypeMappings, so the issuer returned here carries no mappings;
                // GetClaimIssuers is the path that attaches them.
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuerForID]",
                    "ID", id))
                {
                    if (reader.Read())
                    {
                        return SetIssuer(reader);
                    }
                }
            }

            // No matching row gives null rather than an exception, so callers must check the
            // result.
            return null;
        }

        /// <summary>
        /// Gets the issuer with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Issuer GetIssuer(string name)
        {
            using (Dac dac = CreateDac())
            {
                // Looks up by the issuer's Name column, not by IssuerName; the result is built
                // from the first row only, as in the ID overload.
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuerForName]",
                    "Name", name))
                {
                    if (reader.Read())
                    {
                        return SetIssuer(reader);
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// The thumbprint is sent as given, while MergeIssuer stores several thumbprints joined
        /// with "|", so how one value is matched against a stored list is left to the procedure.
        /// Returns null when no row comes back.
        /// </summary>
        public Issuer GetIssuer(string issuer, string thumbprint)
        {

            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuerForIssuerNameAndThumbprint]",
                    "Issuer", issuer, "Thumbprint", thumbprint))
                {
                    if (reader.Read())
                    {
                        return SetIssuer(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the set of Issuers.
        /// </summary>
        public List<Issuer> GetClaimIssuers()
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuers]"))
                {
                    // The rows can repeat an issuer once per claim type mapping; SetIssuers folds
                    // them into one Issuer per ID with its mappings attached.
                    return SetIssuers(reader);
                }
            }
        }

        /// <summary>
        /// Removes the issuer with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveIssuer(int id)
        {
            using (Dac dac = CreateDac())
            {
                // The procedure's row count is ignored, so deleting an unknown ID raises nothing
                // here.
                dac.ExecuteNonQuery("[Identity].[DeleteIssuer]",
                    "ID", id);
            }
        }
        /// <summary>
        /// Adds and updates go through the merge, as the service's own calls do.
        /// </summary>
        public int AddIssuer(Issuer issuer)
        {
            // Returns the ID that MergeIssuer reads back after the procedure runs.
            return MergeIssuer(issuer);
        }

        public void UpdateIssuer(Issuer issuer)
        {
            // Same merge with the returned ID discarded; the issuer object's ID property is not
            // updated from it.
            MergeIssuer(issuer);
        }

        public int MergeIssuer(Issuer issuer)
        {
            // Validation runs before any Dac is created, so an invalid issuer throws
            // FormatException with no procedure call made.
            ValidateInput(issuer);

            // After validation Name and IssuerName are non-null; Description and Uri are sent as
            // "" when null, while MetadataUrl is sent as is, null included.
            using (Dac dac = CreateDac())
            {
                // Seeded with the issuer's current ID and passed as the ID parameter; its Result
                // is read after the call and becomes the return value.
                DbRefValue<int> issID = DbRefValue.Create(issuer.ID);
                // Thumbprints are stored as one string joined with "|", which SetIssuer splits
                // back. Example: ["AA","BB"] is stored as "AA|BB"; a null list is stored as "",
                // which reads back as a list holding one empty string.
                string thumbprint = issuer.Thumbprints == null ? string.Empty : string.Join("|", issuer.Thumbprints.ToArray());
                // If this is an existing issure, the issuer ID needs passing in to the procedure.
                dac.ExecuteNonQuery("[Identity].[MergeIssuer]",
                    "ID", issID,
                    "Name", issuer.Name,
                    "Description", issuer.Description ?? string.Empty,
                    "Issuer", issuer.IssuerName,
                    "Thumbprint", thumbprint,
                    "Uri", issuer.Uri ?? string.Empty,
                    "UseForLogin", issuer.UseForLogin,
                    "MetadataUrl", issuer.MetadataUrl);
                // Whatever value the ID parameter holds after the procedure ran; AddIssuer returns
                // it and UpdateIssuer drops it.
                return issID.Result;
            }
        }
        /// <summary>
        /// Collects every failed rule before throwing, so one exception lists all problems.
        /// Example: a null Name plus a null IssuerName give one FormatException whose message holds
        /// both sentences; an issuer with only a bad Description gets only that sentence.
        /// </summary>
        void ValidateInput(Issuer issuer)
        {
            var messages = new StringBuilder();
            // The null test comes first because Regex.IsMatch throws ArgumentNullException on a
            // null input.
            if (issuer.Name == null || !this.regexName.IsMatch(issuer.Name))
            {
                messages.Append("*Name field value must be provided and can only contain alphanumeric characters, underscores or hyphens. ");
            }
            // Description is optional: null skips the pattern, any other value must match
            // regexDesc.
            if (issuer.Description != null && !this.regexDesc.IsMatch(issuer.Description))
            {
                messages.Append("*Description field value can only contain alphanumeric characters, underscores, spaces, parentheses or hyphens. ");
            }
            // IssuerName is only tested for null, so an empty string passes.
            if (issuer.IssuerName == null)
            {
                messages.Append("*Issuer field value must be provided.");
            }
            // Any appended text means at least one rule failed; an empty builder lets the merge go
            // ahead.
            if (!string.IsNullOrEmpty(messages.ToString()))
            {
                throw new FormatException(messages.ToString());
            }
        }

        #endregion Issuers

        #region Internal Methods

        /// <summary>
        /// Sets a list of Issuers based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private List<Issuer> SetIssuers(IDataReader reader)
        {
            // Issuers end up in the order their first rows appear in the reader.
            var issuers = new List<Issuer>();

            //IssuerID IssuerName Issuer	Thumbprint				UseForLogin ClaimTypeMappingID ClaimTypeInfo SecurityLabel NameIdentityIssuer Description
            while (reader.Read())
            {
                //Using our own Identity prop to check if we have added this issuer already before.
                Issuer issuer = issuers.LastOrDefault();

                // The direct cast needs a non-null int column; a NULL IssuerID throws
                // InvalidCastException.
                int issID = (int)reader["IssuerID"];

                // Only the last issuer built is compared, so all rows of one issuer must be
                // adjacent. Example: rows (5,m1),(5,m2),(7,NULL) give issuer 5 with mappings m1
                // and m2, then issuer 7 with none; rows 5, 7, 5 would build issuer 5 twice.
                if (issuer == null || !issuer.ID.Equals(issID))
                {
                    // SetIssuer reads the issuer columns of this row, including the MetadataUrl it
                    // may derive.
                    issuer = SetIssuer(reader);
                    issuers.Add(issuer);
                }

                // A NULL ClaimTypeMappingID converts to "", so a row for an issuer without
                // mappings adds the issuer but no mapping.
                if (!String.IsNullOrEmpty(Convert.ToString(reader["ClaimTypeMappingID"]))) //figure out if we want an Info mapping or a regular mapping
                {
                    int ctmgID = (int)reader["ClaimTypeMappingID"];
                    // Skips a mapping already attached to this issuer, so a mapping repeated
                    // across rows is added once.
                    if (!issuer.ClaimTypeMappings.Any(ctmg => ctmg.ID.Equals(ctmgID)))
                    {
                        // Mappings built here set only ID, SecurityLabel, ClaimTypeInfo,
                        // NameIdentityIssuer and a back reference to the shared issuer object; the
                        // two RSTR fields and ClaimTypeMaps are not filled here.
                        issuer.ClaimTypeMappings.Add(
                            new ClaimTypeMapping
                            {
                                ID = (int)reader["ClaimTypeMappingID"],
                                SecurityLabel = EmptyIfNull(reader, "SecurityLabel"),
                                ClaimTypeInfo = (bool)reader["ClaimTypeInfo"],
                                NameIdentityIssuer = EmptyIfNull(reader, "NameIdentityIssuer"),
                                Issuer = issuer
                            });
                    }
                }
            }
            return issuers;
        }
        /// <summary>
        /// Sets an Issuer based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private Issuer SetIssuer(IDataReader reader)
        {
            // IssuerID is parsed from its string form below, unlike the direct cast in SetIssuers;
            // a NULL ID gives "" and int.Parse throws FormatException.
            var issuer = new Issuer();

            // Set the Issuer values
            issuer.ID = int.Parse(reader["IssuerID"].ToString());
            issuer.Name = EmptyIfNull(reader, "Name");
            issuer.IssuerName = EmptyIfNull(reader, "Issuer");
            // Splitting on "|" reverses the join in MergeIssuer; an empty column gives a
            // one-element list containing "", not an empty list.
            issuer.Thumbprints = EmptyIfNull(reader, "Thumbprint").ToString().Split('|').ToList();
            issuer.Description = EmptyIfNull(reader, "Description");
            issuer.Uri = EmptyIfNull(reader, "Uri");
            // UseForLogin must be a non-null bit column, since casting DBNull to Boolean throws.
            issuer.UseForLogin = (Boolean)reader["UseForLogin"];
            issuer.MetadataUrl = EmptyIfNull(reader, "MetadataUrl");

            // When no metadata URL is stored and the issuer name starts with the token service
            // prefix tested here, a federation metadata URL is built from the tenant in its path.
            // IssuerName cannot be null at this point because EmptyIfNull filled it.
            if (String.IsNullOrEmpty(issuer.MetadataUrl) && issuer.IssuerName.StartsWith("https://sts.windows.net/"))
            {
                Uri issuerUri = new Uri(issuer.IssuerName);
                // Example: an issuer name of the prefix followed by "tenant-1/" has LocalPath
                // "/tenant-1/", and removing every slash yields "tenant-1". Extra path segments
                // would be run together, since all slashes are removed.
                string tenantID = issuerUri.LocalPath.Replace("/", "");
                // The derived URL lives only on the returned object; this method writes nothing
                // back to the database.
                issuer.MetadataUrl = $"https://login.microsoftonline.com/{tenantID}/federationmetadata/2007-06/federationmetadata.xml";
            }
            return issuer;
        }
        #endregion Internal Methods
        #region Realms
        /// <summary>
        /// Adds the realm.
        /// </summary>
        /// <returns></returns>
        public int AddRealm(int issuerID, Realm realm)
        {
            // Created with no seed value, so the result comes only from the procedure; anything
            // below 1 is treated as failure below.
            DbRefValue<int> realmID = DbRefValue.Create<int>();

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[AddRealm]",
                    "Freshness", realm.Freshness,
                    "HomeRealm", realm.HomeRealm,
                    "IssuerID", issuerID,
                    "PersistentCookiesOnPassiveRedirects", realm.PersistentCookiesOnPassiveRedirects,
                    "RealmUri", realm.RealmUri,
                    "ReplyUri", realm.ReplyUri,
                    "SignOutReplyUri", realm.SignOutReplyUrl,
                    "RealmID", realmID
                    );

                // Throwing here happens before any audience is written, so a realm whose ID comes
                // back below 1 gets no audiences.
                if (realmID.Result < 1)
                {
                    throw new Exception("Error occurred trying to create the realm.");
                }

            }

            // Audiences are added after the realm's Dac is disposed, each through AddAudienceUri
            // with its own Dac and a GetRealm lookup, so N audiences cost up to 2N further
            // procedure calls. realm.Audiences must not be null.
            foreach (Audience audienceUri in realm.Audiences)
            {
                AddAudienceUri(realmID.Result, audienceUri.AudienceUri);
            }

            // The ID read back from the procedure, the same one the audiences were attached to.
            return realmID.Result;
        }

        public void AddAudienceUri(int realmID, string audienceUri)
        {
            // The realm is loaded before normalisation but compared after it, so existing
            // audiences are matched against the normalised URI. If no realm has this ID, realm is
            // null and the insert is still attempted.
            Realm realm = GetRealm(realmID);
            // URIs starting with http (any case, so https too) gain a trailing slash. Example: an
            // http URI ending in "portal" becomes one ending in "portal/", while "urn:app" is left
            // as is. A null audienceUri throws here.
            if (audienceUri.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !audienceUri.EndsWith("/"))
                audienceUri += "/";
            // The duplicate check ignores case, so an address that differs from a stored one only
            // in letter case is treated as present and nothing is written.
            if (realm != null && realm.Audiences.Any(aud => aud.AudienceUri.Equals(audienceUri, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[AddAudience]",
                    "RealmID", realmID,
                    "AudienceUri", audienceUri
                    );
            }
        }

        /// <summary>
        /// Gets the realm for the specified id
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Realm GetRealm(int id)
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetRealmForID]",
                    "RealmID", id))
                {
                    // SetRealms reads every row before the first realm is taken, because one realm
                    // spans several rows for its issuers and audiences; reading a single row would
                    // drop the rest. Returns null when no row comes back.
                    return SetRealms(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets a Realm for the specified RealmUri
        /// </summary>
        /// <param name="realmUri">The realm uri.</param>
        /// <returns></returns>
        public Realm GetRealm(string realmUri)
        {
            using (Dac dac = CreateDac())
            {
                // Looks up by RealmUri only; if rows for several realms come back, only the first
                // realm built is returned.
                using (var reader = dac.ExecuteReader("[Identity].[GetRealmForRealmUri]",
                    "RealmUri", realmUri))
                {
                    return SetRealms(reader).FirstOrDefault();
                }
            }
        }
        public Realm GetRealm(string realmUri, string issuerName)
        {
            using (Dac dac = CreateDac())
            {
                // Narrows the lookup by issuer name as well; rows are folded the same way as in
                // the other overloads.
                using (var reader = dac.ExecuteReader("[Identity].[GetRealmForRealmUriAndIssuerName]",
                    "RealmUri", realmUri, "IssuerName", issuerName))
                {
                    return SetRealms(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets a Realm for the specified RealmUri and NameIdentityIssuer
        /// </summary>
        /// <param name="realmUri">The realm uri.</param>
        /// <param name="nameIdentityIssuer">name identity issuer.</param>
        /// <returns></returns>
        public Realm GetRealmForNii(string realmUri, string nameIdentityIssuer)
        {
            using (Dac dac = CreateDac())
            {
                // Narrows the lookup by name identity issuer instead of issuer name.
                using (var reader = dac.ExecuteReader("[Identity].[GetRealmForRealmUriAndNii]",
                    "RealmUri", realmUri, "NameIdentityIssuer", nameIdentityIssuer))
                {
                    return SetRealms(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets a list of Realms
        /// </summary>
        /// <returns></returns>
        public List<Realm> GetRealms()
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetRealms]"))
                {
                    // Rows of one realm must be adjacent for SetRealms to fold them into one Realm
                    // object.
                    return SetRealms(reader);
                }
            }
        }

        /// <summary>
        /// Gets the realms for the specified issuer id
        /// </summary>
        /// <param name="issuerID">The issuer id.</param>
        /// <returns></returns>
        public List<Realm> GetRealmsForIssuer(int issuerID)
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetRealmsForIssuer]",
                    "IssuerID", issuerID))
                {
                    // Each realm returned carries whatever issuer and audience rows the procedure
                    // returns for it.
                    return SetRealms(reader);
                }
            }
        }

        /// <summary>
        /// Updates the specified realms properties.
        /// </summary>
        /// <param name="realm">The realm.</param>
        public void UpdateRealm(Realm realm)
        {
            using (Dac dac = CreateDac())
            {
                // Updates the realm's own columns only; audiences and issuers are handled
                // afterwards in separate calls.
                dac.ExecuteNonQuery("[Identity].[UpdateRealm]",
                    "ID", realm.ID,
                    "RealmUri", realm.RealmUri,
                    "HomeRealm", realm.HomeRealm,
                    "Freshness", realm.Freshness,
                    "SignOutReplyUri", realm.SignOutReplyUrl,
                    "PersistentCookiesOnPassiveRedirects", realm.PersistentCookiesOnPassiveRedirects,
                    "ReplyUri", realm.ReplyUri
                    );
            }

            // This passes the audience ID as the ID argument of UpdateAudience.
            foreach (Audience audience in realm.Audiences)
            {
                // Each audience is written back by its own ID through UpdateAudienceUri, which
                // neither adds a trailing slash nor checks for duplicates; this loop only updates
                // existing entries and inserts or deletes nothing.
                UpdateAudienceUri(audience.ID, audience.AudienceUri);
            }

            // The realm issuers could be different to what is currently in the database.
            foreach (Issuer issuer in realm.Issuers)
            {
                // Each issuer goes through AddRealm with this realm's values, which calls the
                // AddRealm procedure, throws if the ID read back is below 1, and re-adds every
                // audience through AddAudienceUri, where ones already on the returned realm ID are
                // skipped. This method opens no transaction across these calls.
                AddRealm(issuer.ID, realm);
            }
        }
        public void UpdateAudienceUri(int id, string audienceUri)
        {
            using (Dac dac = CreateDac())
            {
                // Writes the URI exactly as given, unlike AddAudienceUri, which normalises and
                // deduplicates first.
                dac.ExecuteNonQuery("[Identity].[UpdateAudience]",
                    "ID", id,
                    "AudienceUri", audienceUri
                    );
            }
        }
        /// <summary>
        /// Deletes the realm with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveRealm(int id)
        {
            using (Dac dac = CreateDac())
            {
                // The procedure's row count is ignored, so an unknown ID raises nothing here.
                dac.ExecuteNonQuery("[Identity].[DeleteRealm]",
                    "ID", id);
            }
        }

        public void RemoveIssuerFromRealm(int realmID, int issuerID)
        {
            using (Dac dac = CreateDac())
            {
                // Both IDs are passed as named parameters; the row count is ignored.
                dac.ExecuteNonQuery("[Identity].[RemoveIssuerFromRealm]",
                    "IssuerID", issuerID,
                    "RealmID", realmID);
            }
        }
        /// <summary>
        /// Deletes the audience with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveAudience(int id)
        {
            using (Dac dac = CreateDac())
            {
                // The row count is ignored, so an unknown ID raises nothing here.
                dac.ExecuteNonQuery("[Identity].[DeleteAudience]",
                    "ID", id);
            }
        }
        #region Internal DataReader Methods
        /// <summary>
        /// Sets a List Realms based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private List<Realm> SetRealms(IDataReader reader)
        {
            // Parse the result set
            var realms = new List<Realm>();

            // ID           RealmUri					ReplyUri					HomeRealm					Freshness				PersistentCookiesOnPassiveRedirects	SignOutReplyUri				IssuerID IssuerName					Issuer								Thumbprint		UseForLogin AudienceID AudienceUri
            while (reader.Read())
            {
                // Using our own Identity prop to check if we have added this Realm before.
                Realm realm = realms.LastOrDefault();

                // Only the last realm built is compared, so rows must be grouped by RealmID; a
                // realm whose rows are split by another realm's rows is built twice.
                int realmId = (int)reader["RealmID"];
                // IssuerID is cast directly, so every row must carry one; a NULL IssuerID throws
                // InvalidCastException.
                int issuerID = (int)reader["IssuerID"];
                // The as cast turns DBNull into null, so realms without audiences still load.
                // Example: a row with a NULL AudienceID adds the realm and issuer but no audience.
                int? audienceID = reader["AudienceID"] as int?;
                if (realm == null || !realm.ID.Equals(realmId))
                {
                    // Build a realm
                    realm = new Realm();
                    // Realm columns are read only from the first row of each realm; later rows of
                    // the same realm contribute only issuers and audiences.
                    realm.ID = (int)reader["RealmID"];
                    realm.HomeRealm = EmptyIfNull(reader, "HomeRealm");
                    realm.Freshness = EmptyIfNull(reader, "Freshness");
                    // Parsed from the string form: a bit column yields "True" or "False", which
                    // Boolean.Parse accepts, while NULL yields "" and throws FormatException.
                    realm.PersistentCookiesOnPassiveRedirects = Boolean.Parse(reader["PersistentCookiesOnPassiveRedirects"].ToString());
                    realm.RealmUri = EmptyIfNull(reader, "RealmUri");
                    realm.ReplyUri = EmptyIfNull(reader, "ReplyUri");
                    realm.SignOutReplyUrl = EmptyIfNull(reader, "SignOutReplyUri");

                    realms.Add(realm);
                }
                // If a realm has rows for 2 issuers and 3 audiences in every combination, the 6
                // rows yield 2 issuers and 3 audiences, because this check and the audience check
                // below skip IDs already present.
                if (!realm.Issuers.Any(iss => iss.ID.Equals(issuerID)))
                {
                    // Issuers built here bypass SetIssuer, so no MetadataUrl is derived from the
                    // issuer name and no ClaimTypeMappings are loaded.
                    realm.Issuers.Add(
                        new Issuer
                        {
                            Description = EmptyIfNull(reader, "Description"),
                            ID = (int)reader["IssuerID"],
                            IssuerName = EmptyIfNull(reader, "Issuer"),
                            Name = EmptyIfNull(reader, "Name"),
                            Thumbprints = EmptyIfNull(reader, "Thumbprint").ToString().Split('|').ToList(),
                            Uri = EmptyIfNull(reader, "Uri"),
                            UseForLogin = (Boolean)reader["UseForLogin"],
                            MetadataUrl = EmptyIfNull(reader, "MetadataUrl"),
                        });
                }
                // audienceID is null for rows without an audience; otherwise an audience is added
                // once per ID within this realm.
                if (audienceID.HasValue && !realm.Audiences.Any(aud => aud.ID.Equals(audienceID)))
                {
                    // Add the audience uri
                    realm.Audiences.Add(
                        new Audience
                        {
                            ID = (int)reader["AudienceID"],
                            AudienceUri = EmptyIfNull(reader, "AudienceUri"),
                            Realm = realm,
                        });
                }
            }
            // Realms come back in the order their first rows appear.
            return realms;
        }


        #endregion Internal DataReader Methods

        #endregion Realms
        #region SessionTokens

        public void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, DateTime expiryTime)
        {
            using (Dac dac = CreateDac())
            {
                // Stores the token bytes under key together with the endpoint and context IDs that
                // the bulk lookups and removals below filter on.
                dac.ExecuteNonQuery("[Identity].[SetSessionToken]",
                    "Key", key, "EndpointId", endpointId, "ContextId", contextId,
                    "KeyGeneration", keyGeneration, "Value", value, "Expires", expiryTime);
            }
        }


        public byte[] GetSessionToken(string key)
        {
            using (Dac dac = CreateDac())
            {
                // Reads a single value for the key, typed as the token bytes.
                return dac.ExecuteScalar<byte[]>("[Identity].[GetSessionToken]", "Key", key);
            }
        }
        public IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId)
        {
            var tokens = new List<byte[]>();
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetSessionTokens]",
                     "EndpointID", endpointId, "ContextID", contextId))
                {
                    // The ordinal is resolved once before the loop, so each row is read by index
                    // rather than by name.
                    int valueColumn = reader.GetOrdinal("Value");
                    while (reader.Read())
                    {
                        // Rows with a NULL Value are skipped, so fewer tokens than rows can be
                        // returned.
                        if (!reader.IsDBNull(valueColumn))
                            tokens.Add((byte[])reader[valueColumn]);
                    }
                    // Filled into a list before the reader and Dac are disposed, so the caller can
                    // enumerate the result after they are gone.
                    return tokens;
                }
            }
        }

        public void RemoveSessionToken(string key)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[RemoveSessionToken]", "Key", key);
            }
        }
        public void RemoveSessionTokens(string endpointId)
        {
            using (Dac dac = CreateDac())
            {
                // Sends only EndpointID, so the filter covers every context of the endpoint; the
                // overload below also sends ContextID.
                dac.ExecuteNonQuery("[Identity].[RemoveSessionTokens]", "EndpointID", endpointId);
            }
        }
        public void RemoveSessionTokens(string endpointId, string contextId)
        {
            using (Dac dac = CreateDac())
            {
                // Same procedure as above with ContextID added.
                dac.ExecuteNonQuery("[Identity].[RemoveSessionTokens]",
                     "EndpointID", endpointId, "ContextID", contextId);
            }
        }
        #endregion SessionTokens
        #region ClaimTypeMap Methods

        public List<ClaimTypeMap> GetClaimTypeMaps()
        {
            using (Dac dac = CreateDac())
            {
                // Reads the same result set as GetClaimIssuers; SetClaimTypeMaps keeps only rows
                // carrying a ClaimTypeMapID.
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuers]"))
                {
                    return SetClaimTypeMaps(reader);
                }
            }
        }
        public List<ClaimTypeMap> GetClaimTypeMaps(int claimTypeMappingID)
        {
            using (Dac dac = CreateDac())
            {
                // Reads the rows of one claim type mapping and keeps those carrying a map.
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuersForClaimTypeMapping]",
                    "ClaimTypeMappingID", claimTypeMappingID))
                {
                    return SetClaimTypeMaps(reader);
                }
            }
        }

        public int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            // Returns the ID that MergeClaimTypeMap reads back.
            return MergeClaimTypeMap(claimTypeMappingID, claimTypeMap);
        }

        public void UpdateClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            // Same merge with the returned ID discarded.
            MergeClaimTypeMap(claimTypeMappingID, claimTypeMap);
        }

        public int MergeClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            // ClaimTypeMappingID will be an output parameter for the UpsertClaimTypeMapping procedure.
            // Only used when ClaimTypeMap.ClaimMappingType = "ClaimMap";
            using (Dac dac = CreateDac())
            {
                // Seeded with the map's current ID; its Result after the call is the return value.
                DbRefValue<int> cmID = DbRefValue.Create(claimTypeMap.ID);
                // Empty optional strings are sent as null so the column holds NULL;
                // SetClaimTypeMaps reads NULL back as "" through EmptyIfNull, so "" and null both
                // round-trip to "". ClaimMappingType is sent unchanged.
                dac.ExecuteNonQuery("[Identity].[MergeClaimTypeMap]",
                    "ID", cmID,
                    "ClaimTypeMappingID", claimTypeMappingID,
                    "ClaimMappingType", claimTypeMap.ClaimMappingType,
                    "OriginalIssuer", (string.IsNullOrEmpty(claimTypeMap.OriginalIssuer) ? null : claimTypeMap.OriginalIssuer),
                    "ClaimType", string.IsNullOrEmpty(claimTypeMap.ClaimType) ? null : claimTypeMap.ClaimType,
                    "ClaimValue", string.IsNullOrEmpty(claimTypeMap.ClaimValue) ? null : claimTypeMap.ClaimValue);
                return cmID.Result;
            }
        }


        public bool RemoveClaimTypeMap(int id)
        {
            using (Dac dac = CreateDac())
            {
                int rows = dac.ExecuteNonQuery("[Identity].[DeleteClaimTypeMap]",
                    "ID", id);
                // true when at least one row is reported affected, which lets callers tell an
                // unknown ID from a deletion.
                return rows > 0;
            }
        }

        #region Internal Methods

        /// <summary>
        /// Sets a list of ClaimTypeMaps based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private List<ClaimTypeMap> SetClaimTypeMaps(IDataReader reader)
        {
            var ctMaps = new List<ClaimTypeMap>();
            while (reader.Read())
            {
                // Rows with a NULL ClaimTypeMapID become "" here and are skipped, so the result
                // holds one entry per row that carries a map.
                if (!String.IsNullOrEmpty(Convert.ToString(reader["ClaimTypeMapID"])))
                {
                    // Each map gets its own new ClaimTypeMapping built from the same row, so maps
                    // of one mapping do not share an instance, and that mapping has no Issuer set.
                    ctMaps.Add(
                        new ClaimTypeMap
                        {
                            ID = (int)reader["ClaimTypeMapID"],
                            ClaimMappingType = EmptyIfNull(reader, "ClaimMappingType"),
                            OriginalIssuer = EmptyIfNull(reader, "OriginalIssuer"),
                            ClaimType = EmptyIfNull(reader, "ClaimType"),
                            ClaimValue = EmptyIfNull(reader, "ClaimValue"),
                            ClaimTypeMapping = new ClaimTypeMapping
                            {
                                ID = (int)reader["ClaimTypeMappingID"],
                                SecurityLabel = EmptyIfNull(reader, "SecurityLabel"),
                                ClaimTypeInfo = (Boolean)reader["ClaimTypeInfo"],
                                NameIdentityIssuer = EmptyIfNull(reader, "NameIdentityIssuer"),
                                GroupSPStsRstr = EmptyIfNull(reader, "GroupSPSTSRSTR"),
                                UserSPStsRstr = EmptyIfNull(reader, "UserSPSTSRSTR")
                            }
                        });
                }
            }
            return ctMaps;
        }

        private ClaimTypeMap SetClaimTypeMap(IDataReader reader, ClaimTypeMapping ctm)
        {
            var ctMap = new ClaimTypeMap
            {
                ID = (int)reader["ClaimTypeMapID"],
                ClaimMappingType = EmptyIfNull(reader, "ClaimMappingType"),
                OriginalIssuer = EmptyIfNull(reader, "OriginalIssuer"),
                ClaimTypeMapping = ctm,
                ClaimType = EmptyIfNull(reader, "ClaimType"),
                ClaimValue = EmptyIfNull(reader, "ClaimValue")
            };
            return ctMap;
        }
        #endregion Internal Methods
        #endregion ClaimTypeMap Methods
        #region ClaimTypeMapping Methods

        public ClaimTypeMapping GetClaimTypeMapping(int id)
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetIssuersForClaimTypeMapping]",
                    "ClaimTypeMappingID", id))
                {
                    // Returns the first mapping SetClaimTypeMappings builds, or null when no rows
                    // come back.
                    return SetClaimTypeMappings(reader).FirstOrDefault();
                }
            }
        }
        public ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetClaimTypeMapping]",
                    "SecurityLabel", securityLabelName, "ClaimTypeInfo", claimTypeInfo,
                    "IssuerID", issuerID))
                {
                    // Matches on issuer, security label and info flag together, returning the
                    // first mapping built or null.
                    return SetClaimTypeMappings(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets the claim type mappings.
        /// </summary>
        /// <returns></returns>
        public List<ClaimTypeMapping> GetClaimTypeMappings()
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetClaimTypeMappings]"))
                {
                    return SetClaimTypeMappings(reader);
                }
            }
        }
        /// <summary>
        /// Gets the claim type mappings for security label.
        /// </summary>
        /// <returns></returns>
        public List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName)
        {
            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Identity].[GetClaimTypeMappingsForLabel]",
                    "SecurityLabel", securityLabelName))
                {
                    // Rows are limited to the given security label and folded as in the unfiltered
                    // overload.
                    return SetClaimTypeMappings(reader);
                }
            }
        }
        public void RemoveClaimTypeMapping(int claimTypeMappingID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[DeleteClaimTypeMapping]",
                    "ID", claimTypeMappingID);
            }
        }

        public void RemoveClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
        {
            using (Dac dac = CreateDac())
            {
                // Deletes by the same issuer, label and flag triple that the lookup overload uses.
                dac.ExecuteNonQuery("[Identity].[DeleteClaimTypeMappingForIssuer]",
                    "IssuerID", issuerID, "SecurityLabel", securityLabelName,
                    "ClaimTypeInfo", claimTypeInfo);
            }
        }

        public int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            return MergeClaimTypeMapping(claimTypeMapping);
        }

        public void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping)
        {
            // The caller's object is changed: its ID is overwritten with id before the merge, and
            // stays so after the call.
            claimTypeMapping.ID = id;
            MergeClaimTypeMapping(claimTypeMapping);
        }

        public void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            MergeClaimTypeMapping(claimTypeMapping);
        }

        public int MergeClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            using (Dac dac = CreateDac())
            {
                // Seeded with the mapping's current ID; its Result after the call is the return
                // value for AddClaimTypeMapping.
                DbRefValue<int> ctmgID = DbRefValue.Create(claimTypeMapping.ID);
                // claimTypeMapping.Issuer must be non-null, since its ID is read while the
                // arguments are built, before the procedure runs.
                dac.ExecuteNonQuery("[Identity].[MergeClaimTypeMapping]",
                    "ID", ctmgID,
                    "IssuerID", claimTypeMapping.Issuer.ID,
                    "SecurityLabel", claimTypeMapping.SecurityLabel,
                    "ClaimTypeInfo", claimTypeMapping.ClaimTypeInfo,
                    "Nii", claimTypeMapping.NameIdentityIssuer,
                    "GroupSPSTSRSTR", claimTypeMapping.GroupSPStsRstr,
                    "UserSPSTSRSTR", claimTypeMapping.UserSPStsRstr);
                return ctmgID.Result;
            }
        }
        #region Private Methods
        /// <summary>
        /// Sets a ClaimTypeMapping based on DataRow values
        /// </summary>
        /// <param name="dr">DataRow containing the required fields.</param>
        /// <param name="issuer">ClaimsManagement.Issuer that this claimTypeMapping belongs to.</param>
        /// <param name="ctms">Matching ClaimTypeMaps to assign to the newly created ClaimTypeMapping.</param>
        /// <returns></returns>
        private ClaimTypeMapping SetClaimTypeMapping(DataRow dr, Issuer issuer, List<ClaimTypeMap> ctms)
        {
            var ctm = new ClaimTypeMapping
            {
                ID = (int)dr["ClaimTypeMappingID"],
                SecurityLabel = EmptyIfNull(dr, "SecurityLabel"),
                ClaimTypeInfo = (bool)dr["ClaimTypeInfo"],
                Issuer = issuer
            };
            ctm.NameIdentityIssuer = dr["NameIdentityIssuer"] != DBNull.Value ? dr["NameIdentityIssuer"].ToString() : null;
            ctm.GroupSPStsRstr = dr["GroupSPSTSRSTR"] != DBNull.Value ? dr["GroupSPSTSRSTR"].ToString() : null;
            ctm.UserSPStsRstr = dr["UserSPSTSRSTR"] != DBNull.Value ? dr["UserSPSTSRSTR"].ToString() : null;
            ctm.ClaimTypeMaps.AddRange(ctms);

            return ctm;
        }
        /// <summary>
        /// Sets a list of ClaimTypeMappings based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private List<ClaimTypeMapping> SetClaimTypeMappings(IDataReader reader)
        {
            //ClaimTypeMapID  ClaimMappingType OriginalIssuer   ClaimType                     ClaimValue  ClaimTypeMappingID   IssuerID    SecurityLabel   Description	NameIdentityIssuer	ClaimTypeInfo	IssuerID	Name	        Issuer	                    Thumbprint                                  UseForLogin
            // So far these records have no ClaimTypeMap pair, but they might have related ClaimTypeMaps.
            var ctms = new List<ClaimTypeMap>();

            // Used to merge with the first result set and contains all of the relationships
            // Containing duplicates for ClaimTypeMap for the current ClaimsTypeMapping
            var ctmMatchingCTMGs = new List<ClaimTypeMapping>();
            // Each row describes either a mapping with no map (ClaimTypeMapID NULL) or one map of
            // a mapping.
            while (reader.Read())
            {
                // No ClaimTypeMap for this ClaimTypeMapping.
                if (String.IsNullOrEmpty(Convert.ToString(reader["ClaimTypeMapID"])))
                {
                    // Rows with neither ID are dropped; rows with only a mapping ID become a
                    // mapping without maps, added directly to the result.
                    if (!String.IsNullOrEmpty(Convert.ToString(reader["ClaimTypeMappingID"]))) //This could be the select return all issuers for ctmg.
                    {
                        // SetClaimTypeMapping also builds a new Issuer from the issuer columns of
                        // the same row.
                        ctmMatchingCTMGs.Add(SetClaimTypeMapping(reader));
                    }
                    continue;
                }

                // If we navigate here then there is at least one ClaimTypeMap for this ClaimTypeMapping
                var ct = new ClaimTypeMap
                {
                    ID = (int)reader["ClaimTypeMapID"],
                    ClaimMappingType = EmptyIfNull(reader, "ClaimMappingType"),
                    OriginalIssuer = EmptyIfNull(reader, "OriginalIssuer"),
                    ClaimType = EmptyIfNull(reader, "ClaimType"),
                    ClaimValue = EmptyIfNull(reader, "ClaimValue"),
                    ClaimTypeMapping = SetClaimTypeMapping(reader)
                };
                // Maps are held until every row is read because one mapping's maps can span
                // several rows.
                ctms.Add(ct);
            }
            // Combine all of the matching ClaimTypeMaps with each ClaimTypeMapping instance
            foreach (var grouping in ctms.GroupBy(ctm => ctm.ClaimTypeMapping.ID).ToList())
            {
                ClaimTypeMapping ct = null;
                foreach (ClaimTypeMap ctm in grouping)
                {
                    // The first map's mapping object becomes the one returned for the group, and
                    // every map in the group, the first included, is added to its ClaimTypeMaps.
                    if (ct == null)
                        ct = ctm.ClaimTypeMapping;
                    ct.ClaimTypeMaps.Add(ctm);
                }
                ctmMatchingCTMGs.Add(ct);
            }
            // Map-less mappings first, then the grouped ones.
            return ctmMatchingCTMGs;
        }


        /// <summary>
        /// Sets a ClaimTypeMapping based on DbDataReader values
        /// </summary>
        /// <param name="reader">DbDataReader containing the required fields.</param>
        /// <returns></returns>
        private ClaimTypeMapping SetClaimTypeMapping(IDataReader reader)
        {
            // Used to set the relationship between Issuer and ClaimTypeMapping.

            var ctm = new ClaimTypeMapping
            {
                ID = (int)reader["ClaimTypeMappingID"],
                SecurityLabel = EmptyIfNull(reader, "SecurityLabel"),
                ClaimTypeInfo = (Boolean)reader["ClaimTypeInfo"],
                NameIdentityIssuer = EmptyIfNull(reader, "NameIdentityIssuer"),
                GroupSPStsRstr = EmptyIfNull(reader, "GroupSPSTSRSTR"),
                UserSPStsRstr = EmptyIfNull(reader, "UserSPSTSRSTR"),
                Issuer = new Issuer
                {
                    ID = (int)reader["IssuerID"],
                    Name = EmptyIfNull(reader, "Name"),
                    IssuerName = EmptyIfNull(reader, "Issuer"),
                    Thumbprints = EmptyIfNull(reader, "Thumbprint").ToString().Split('|').ToList(),
                    Description = EmptyIfNull(reader, "Description"),
                    Uri = EmptyIfNull(reader, "Uri"),
                    UseForLogin = (Boolean)reader["UseForLogin"],
                    MetadataUrl = EmptyIfNull(reader, "MetadataUrl"),
                }
            };
            // Each call builds a new Issuer, so mappings of one issuer do not share an Issuer
            // instance, and MetadataUrl is taken as stored without the derivation SetIssuer
            // applies.
            return ctm;
        }
        #endregion Private Methods
        #endregion ClaimTypeMapping Methods
        #endregion Methods
    }
}
