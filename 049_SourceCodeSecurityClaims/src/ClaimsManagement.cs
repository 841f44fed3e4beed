using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Security.Claims
{
    /// <summary>
    /// Keeps no cached configuration of its own: every read goes to the database, and most writes
    /// are followed by a reload through the security manager.
    /// </summary>
    public class ClaimsManagement : IHostableServer
    {
        public int AddIssuer(Issuer issuer)
        {
            int id = MergeIssuer(issuer);

            RefreshClaimsConfig(true);

            return id;
        }

        /// <summary>
        /// Reads only the first result row and returns null when none exists; the issuer is built
        /// by SetIssuer, which adds no claim type mappings, unlike GetClaimIssuers.
        /// </summary>
        public Issuer GetIssuer(int id)
        {
            Issuer issuer = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetIssuerForID]";

            // Add the parameters
            dbParameters.Add("@ID", id);


            // The null check only detects that SetDBConnection never ran; the lock then lets one
            // caller at a time use the single shared SqlConnection, which is not thread-safe and
            // cannot hold two open readers without MARS.
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        // The reader is consumed and disposed while the lock is still held, so the
                        // next caller finds no open reader on the connection.
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            if (sqldr.Read())
                            {
                                issuer = SetIssuer(sqldr);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return issuer;
        }

        /// <summary>
        /// Same single-row lookup as the ID overload, keyed on the issuer's Name column; returns
        /// null on no match.
        /// </summary>
        public Issuer GetIssuer(string name)
        {
            Issuer issuer = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetIssuerForName]";

            // Add the parameters
            dbParameters.Add("@Name", name);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            if (sqldr.Read())
                            {
                                issuer = SetIssuer(sqldr);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return issuer;
        }

        /// <summary>
        /// Looks up by issuer name together with one thumbprint, although thumbprints are stored as
        /// one '|'-joined string, as MergeIssuer shows; only the first matching row is used.
        /// </summary>
        public Issuer GetIssuer(string issuer, string thumbprint)
        {
            Issuer issuerObj = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetIssuerForIssuerNameAndThumbprint]";

            // Add the parameters
            dbParameters.Add("@Issuer", issuer);
            dbParameters.Add("@Thumbprint", thumbprint);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            if (sqldr.Read())
                            {
                                issuerObj = SetIssuer(sqldr);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return issuerObj;
        }

        /// <summary>
        /// Returns an empty list rather than null when there are no issuers, and each issuer
        /// carries the claim type mappings joined to it in the same result set.
        /// </summary>
        public List<Issuer> GetClaimIssuers()
        {
            var issuers = new List<Issuer>();
            var sql = "[Identity].[GetIssuers]";
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, null, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            // setIssuers walks the whole reader, so all rows are read before the
                            // lock is released.
                            issuers = setIssuers(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return issuers;
        }

        /// <summary>
        /// Writes the ID onto the caller's Issuer object before delegating, so the object passed in
        /// is changed.
        /// </summary>
        public void UpdateIssuer(int id, Issuer issuer)
        {
            issuer.ID = id;
            UpdateIssuer(issuer);
        }

        /// <summary>
        /// Goes through the same MergeIssuer call as AddIssuer; the ID it returns is discarded
        /// here, and the refresh follows only if the merge did not throw.
        /// </summary>
        public void UpdateIssuer(Issuer issuer)
        {
            MergeIssuer(issuer);
            RefreshClaimsConfig(true);
        }

        /// <summary>
        /// Deletes by ID, then reloads and broadcasts the configuration; if the delete throws, no
        /// refresh happens.
        /// </summary>
        public void RemoveIssuer(int id)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteIssuer]";

            // Add the parameters
            dbParameters.Add("@ID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            RefreshClaimsConfig(true);
        }

        public int MergeIssuer(Issuer issuer)
        {
            int id;

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Identity].[MergeIssuer]";
                        cmd.Parameters.Clear();
                        SqlParameter idParam = cmd.Parameters.Add("@ID", SqlDbType.Int);
                        // Thumbprints are stored as one '|'-joined string: ["A","B"] becomes "A|B"
                        // and a null list becomes an empty string. SetIssuer splits the string
                        // back, so an empty string returns as a one-element list holding "", and a
                        // thumbprint that itself contains '|' would come back as two.
                        var thumbprints = issuer.Thumbprints == null ? string.Empty : string.Join("|", issuer.Thumbprints.ToArray());
                        idParam.Direction = ParameterDirection.InputOutput;
                        // The caller's current ID goes in as input; after execution the
                        // procedure's output value replaces it.
                        idParam.Value = issuer.ID;
                        cmd.Parameters.AddWithValue("@Name", issuer.Name);
                        // A null Description or Uri is sent as an empty string, while Name and
                        // IssuerName are passed exactly as they are.
                        cmd.Parameters.AddWithValue("@Description", issuer.Description == null ? "" : issuer.Description);
                        cmd.Parameters.AddWithValue("@Issuer", issuer.IssuerName);
                        cmd.Parameters.AddWithValue("@Thumbprint", thumbprints);
                        cmd.Parameters.AddWithValue("@Uri", issuer.Uri == null ? "" : issuer.Uri);
                        cmd.Parameters.AddWithValue("@UseForLogin", issuer.UseForLogin);
                        cmd.ExecuteNonQuery();

                        // Unboxing to int requires the procedure to leave an integer in @ID; a
                        // DBNull output would make this cast throw InvalidCastException.
                        id = (int)idParam.Value;
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return id;
        }

        /// <summary>
        /// Folds joined issuer and claim-type-mapping rows into issuers, comparing each row's
        /// IssuerID only with the last issuer added. The procedure must therefore return rows
        /// grouped by issuer: IssuerIDs 1,1,2 give two issuers, but 1,2,1 give three, with issuer 1
        /// listed twice.
        /// </summary>
        private List<Issuer> setIssuers(SqlDataReader sqldr)
        {
            var issuers = new List<Issuer>();

            while (sqldr.Read())
            {
                var issuer = issuers.LastOrDefault();

                var issuerId = (int)sqldr["IssuerID"];
                if (issuer == null || !issuer.ID.Equals(issuerId))
                {
                    issuer = SetIssuer(sqldr);
                    issuers.Add(issuer);
                }

                // A NULL ClaimTypeMappingID turns into an empty string through DBNull.ToString, so
                // an issuer with no mappings still appears, just with nothing added to its
                // mappings.
                if (!string.IsNullOrEmpty(sqldr["ClaimTypeMappingID"].ToString()))
                {
                    var claimTypeMapping = (int)sqldr["ClaimTypeMappingID"];

                    // The Any check keeps one entry per mapping ID when the join repeats the same
                    // mapping across several rows of the same issuer.
                    if (!issuer.ClaimTypeMappings.Any(ctmg => ctmg.ID.Equals(claimTypeMapping)))
                    {
                        // Mappings built here point back to their issuer but get no claim type
                        // maps and no GroupSPStsRstr or UserSPStsRstr values.
                        issuer.ClaimTypeMappings.Add(new ClaimTypeMapping
                        {
                            ID = (int)sqldr["ClaimTypeMappingID"],
                            SecurityLabel = sqldr["SecurityLabel"].ToString(),
                            ClaimTypeInfo = (bool)sqldr["ClaimTypeInfo"],
                            NameIdentityIssuer = sqldr["NameIdentityIssuer"].ToString(),
                            Issuer = issuer
                        });
                    }

                }

            }
            return issuers;
        }

        /// <summary>
        /// Maps the current reader row to an Issuer. The ID goes through string parsing rather than
        /// a direct cast, text columns that are DBNull become empty strings, and UseForLogin is a
        /// direct cast, so that column must hold a non-null bit.
        /// </summary>
        private Issuer SetIssuer(SqlDataReader sqldr)
        {
            var issuerObj = new Issuer();

            issuerObj.ID = Int32.Parse(sqldr["IssuerID"].ToString());
            issuerObj.Name = sqldr["Name"].ToString();
            issuerObj.IssuerName = sqldr["Issuer"].ToString();
            issuerObj.Thumbprints = sqldr["Thumbprint"].ToString().Split('|').ToList();
            issuerObj.Description = sqldr["Description"].ToString();
            issuerObj.Uri = sqldr["Uri"].ToString();
            issuerObj.UseForLogin = (bool)sqldr["UseForLogin"];

            // Issuer names that begin with the Azure AD issuer prefix also get a MetadataUrl built
            // from the tenant segment of the name; other issuers get no MetadataUrl set here.
            if (issuerObj.IssuerName.StartsWith("https://sts.windows.net/"))
            {
                var url = new Uri(issuerObj.IssuerName);
                // Removing every '/' from LocalPath leaves the tenant segment, so a path of
                // /abc123/ gives abc123; deeper paths run together, so /a/b/ gives ab.
                var urlParentTenantName = url.LocalPath.Replace("/", "");
                // The tenant segment is substituted into the federation metadata document address.
                issuerObj.MetadataUrl = string.Format("https://login.microsoftonline.com/{0}/federationmetadata/2007-06/federationmetadata.xml", urlParentTenantName);
            }

            return issuerObj;
        }

        /// <summary>
        /// Inserts the realm under the given issuer and then adds each audience in a separate call;
        /// this method does not refresh the claims configuration.
        /// </summary>
        public int AddRealm(int issuerID, Realm realm)
        {
            int id;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[AddRealm]";
            object audienceID;

            // Add the parameters
            dbParameters.Add("@Freshness", realm.Freshness);
            dbParameters.Add("@HomeRealm", realm.HomeRealm);
            dbParameters.Add("@IssuerID", issuerID);
            dbParameters.Add("@PersistentCookiesOnPassiveRedirects", realm.PersistentCookiesOnPassiveRedirects);
            dbParameters.Add("@RealmUri", realm.RealmUri);
            dbParameters.Add("@ReplyUri", realm.ReplyUri);
            dbParameters.Add("@SignOutReplyUri", realm.SignOutReplyUrl);


            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    // The scalar result is taken as the new realm's ID; a null result is treated
                    // as failure and stops the method before any audience is added.
                    audienceID = SqlDal.ExecuteWithScalar(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);

                    if (audienceID == null)
                    {
                        throw new Exception("Error occurred trying to create the realm.");
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            // Parsing from the string form means the scalar need not be a boxed int for this to
            // work.
            id = int.Parse(audienceID.ToString());

            // Audiences are added after the lock is released. Each AddAudienceUri call takes the
            // lock again and reloads the realm, so every audience costs one extra realm query.
            foreach (var audience in realm.Audiences)
            {
                AddAudienceUri(id, audience.AudienceUri);
            }

            return id;
        }

        /// <summary>
        /// Normalises the URI and inserts it only if the realm does not already hold that audience,
        /// which makes repeated calls with the same URI harmless.
        /// </summary>
        public void AddAudienceUri(int realmID, string audienceUri)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();

            Realm realm = GetRealm(realmID);
            // An http or https value without a trailing slash gets one appended, so an address
            // ending in /app is stored as /app/ and matches its slashed form. Values that do not
            // start with http, such as a urn, are left exactly as given.
            if (audienceUri.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !audienceUri.EndsWith("/"))
            {
                audienceUri = audienceUri + "/";
            }
            // The comparison ignores case, so an audience that differs only in letter case counts
            // as already present and nothing is inserted.
            if (realm.Audiences.Any(aud => aud.AudienceUri.Equals(audienceUri, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            string sql = "[Identity].[AddAudience]";

            // Add the parameters
            dbParameters.Add("@RealmID", realmID);
            dbParameters.Add("@AudienceUri", audienceUri);
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    // The scalar result is ignored; only an exception signals failure.
                    SqlDal.ExecuteWithScalar(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// SetRealms rebuilds the realm with its issuers and audiences from the joined rows;
        /// FirstOrDefault returns null when the ID does not exist.
        /// </summary>
        public Realm GetRealm(int id)
        {
            Realm realm = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealmForID]";

            // Add the parameters
            dbParameters.Add("@RealmID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realm = SetRealms(sqldr).FirstOrDefault();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realm;
        }

        /// <summary>
        /// Looks up by realm URI; returns the first realm built from the rows, or null when none
        /// match.
        /// </summary>
        public Realm GetRealm(string realmUri)
        {
            Realm realm = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealmForRealmUri]";

            // Add the parameters
            dbParameters.Add("@RealmUri", realmUri);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realm = SetRealms(sqldr).FirstOrDefault();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realm;
        }

        /// <summary>
        /// Narrows the realm URI lookup to one issuer name; null on no match.
        /// </summary>
        public Realm GetRealm(string realmUri, string issuerName)
        {
            Realm realm = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealmForRealmUriAndIssuerName]";

            // Add the parameters
            dbParameters.Add("@RealmUri", realmUri);
            dbParameters.Add("@IssuerName", issuerName);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realm = SetRealms(sqldr).FirstOrDefault();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realm;
        }

        /// <summary>
        /// Same as the URI lookup but filtered by name identity issuer; null on no match.
        /// </summary>
        public Realm GetRealmForNii(string realmUri, string nameIdentityIssuer)
        {
            Realm realm = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealmForRealmUriAndNii]";

            // Add the parameters
            dbParameters.Add("@RealmUri", realmUri);
            dbParameters.Add("@NameIdentityIssuer", nameIdentityIssuer);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realm = SetRealms(sqldr).FirstOrDefault();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realm;
        }

        /// <summary>
        /// Returns every realm with its issuers and audiences, or an empty list when there are
        /// none.
        /// </summary>
        public List<Realm> GetRealms()
        {
            List<Realm> realms = new List<Realm>();

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealms]";

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realms = SetRealms(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realms;
        }

        /// <summary>
        /// Returns the realms linked to one issuer; each realm's Issuers list holds only the
        /// issuers present in the returned rows.
        /// </summary>
        public List<Realm> GetRealmsForIssuer(int issuerID)
        {
            List<Realm> realms = new List<Realm>();

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetRealmsForIssuer]";

            // Add the parameters
            dbParameters.Add("@IssuerID", issuerID);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            realms = SetRealms(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return realms;
        }

        /// <summary>
        /// Writes the ID onto the caller's Realm object before delegating, so the object passed in
        /// is changed.
        /// </summary>
        public void UpdateRealm(int id, Realm realm)
        {
            realm.ID = id;
            UpdateRealm(realm);
        }

        /// <summary>
        /// Updates the realm row, then each listed audience by its ID, then links the realm to
        /// every issuer in realm.Issuers through AddRealm, and finally reloads and broadcasts the
        /// configuration.
        /// </summary>
        public void UpdateRealm(Realm realm)
        {
            // IDs below 1, including the 0 of a realm that was never saved, are rejected before
            // any database work.
            if (realm.ID < 1)
            {
                throw new ArgumentNullException("Realm ID cannot be null");
            }

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[UpdateRealm]";

            // Add the parameters
            dbParameters.Add("@ID", realm.ID);
            dbParameters.Add("@Freshness", realm.Freshness);
            dbParameters.Add("@HomeRealm", realm.HomeRealm);
            dbParameters.Add("@PersistentCookiesOnPassiveRedirects", realm.PersistentCookiesOnPassiveRedirects);
            dbParameters.Add("@RealmUri", realm.RealmUri);
            dbParameters.Add("@ReplyUri", realm.ReplyUri);
            dbParameters.Add("@SignOutReplyUri", realm.SignOutReplyUrl);


            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);

                    // Audience URIs are written as given by audience ID, with no trailing-slash
                    // normalisation and no duplicate check, unlike AddAudienceUri.
                    foreach (var s in realm.Audiences)
                    {
                        UpdateAudienceUri(s.ID, s.AudienceUri);
                    }
                    // AddRealm runs inside this lock; a C# lock can be re-entered on the same
                    // thread, so AddRealm's own lock on _sqlConnection does not deadlock. Each
                    // call runs the AddRealm procedure with this realm's values and that issuer's
                    // ID, then passes every audience through AddAudienceUri, which skips audiences
                    // already stored for the realm ID it returns.
                    foreach (Issuer issuer in realm.Issuers)
                    {
                        AddRealm(issuer.ID, realm);
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            RefreshClaimsConfig(true);
        }

        /// <summary>
        /// Rewrites one audience's URI by audience ID; no configuration refresh follows.
        /// </summary>
        public void UpdateAudienceUri(int id, string audienceUri)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();

            string sql = "[Identity].[UpdateAudience]";

            // Add the parameters
            dbParameters.Add("@ID", id);
            dbParameters.Add("@AudienceUri", audienceUri);
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// Deletes by realm ID without refreshing the claims configuration, unlike RemoveIssuer.
        /// </summary>
        public void RemoveRealm(int id)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteRealm]";

            // Add the parameters
            dbParameters.Add("@ID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// Removes only the link between one realm and one issuer; neither row is deleted here and
        /// no refresh follows.
        /// </summary>
        public void RemoveIssuerFromRealm(int realmID, int issuerID)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[RemoveIssuerFromRealm]";

            // Add the parameters
            dbParameters.Add("@IssuerID", issuerID);
            dbParameters.Add("@RealmID", realmID);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// Deletes one audience by ID; no refresh follows.
        /// </summary>
        public void RemoveAudience(int id)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteAudience]";

            // Add the parameters
            dbParameters.Add("@ID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// Folds joined realm, issuer and audience rows into realms, starting a new realm only when
        /// RealmID differs from the last one added, so rows must arrive grouped by realm. A realm
        /// with 2 issuers and 3 audiences arrives as 6 rows and is rebuilt as one realm holding 2
        /// issuers and 3 audiences, because of the Any checks below.
        /// </summary>
        private List<Realm> SetRealms(SqlDataReader sqldr)
        {
            var realms = new List<Realm>();

            while (sqldr.Read())
            {
                var realm = realms.LastOrDefault();

                var realmID = (int)sqldr["RealmID"];

                var issuerID = (int)sqldr["IssuerID"];

                // AudienceID is DBNull for a realm without audiences, so it is kept as a nullable
                // and the audience step is skipped for such rows.
                int? audienceID = sqldr["AudienceID"] != DBNull.Value ? (int?)sqldr["AudienceID"] : null;

                if (realm == null || !realm.ID.Equals(realmID))
                {
                    // Boolean.Parse works on the column's string form, so a bit column reading
                    // True or False parses; text columns that are DBNull become empty strings
                    // through ToString.
                    realm = new Realm
                    {
                        ID = (int)sqldr["RealmID"],
                        HomeRealm = sqldr["HomeRealm"].ToString(),
                        Freshness = sqldr["Freshness"].ToString(),
                        PersistentCookiesOnPassiveRedirects = Boolean.Parse(sqldr["PersistentCookiesOnPassiveRedirects"].ToString()),
                        RealmUri = sqldr["RealmUri"].ToString(),
                        ReplyUri = sqldr["ReplyUri"].ToString(),
                        SignOutReplyUrl = sqldr["SignOutReplyUri"] == null ? "" : sqldr["SignOutReplyUri"].ToString()
                    };

                    realms.Add(realm);
                }

                // Issuers here are built straight from the row rather than through SetIssuer, so
                // they carry no MetadataUrl and no claim type mappings.
                if (!realm.Issuers.Any(iss => iss.ID.Equals(issuerID)))
                {
                    realm.Issuers.Add(new Issuer
                    {
                        Description = sqldr["Description"] == null ? "" : sqldr["Description"].ToString(),
                        ID = (int)sqldr["IssuerID"],
                        IssuerName = sqldr["Issuer"].ToString(),
                        Name = sqldr["Name"].ToString(),
                        Thumbprints = sqldr["Thumbprint"].ToString().Split('|').ToList(),
                        Uri = sqldr["Uri"].ToString(),
                        UseForLogin = (bool)sqldr["UseForLogin"]
                    });
                }

                if (audienceID.HasValue)
                {
                    // Skips an audience already added, since the same audience repeats once for
                    // each issuer row of the realm.
                    if (!realm.Audiences.Any(aud => aud.ID.Equals(audienceID)))
                    {
                        realm.Audiences.Add(new Audience
                        {
                            ID = (int)sqldr["AudienceID"],
                            AudienceUri = sqldr["AudienceUri"].ToString(),
                            Realm = realm
                        });
                    }
                }
            }
            return realms;
        }

        /// <summary>
        /// Links the map to the given mapping ID, then reloads and broadcasts; the map's
        /// ClaimMappingType is checked inside MergeClaimTypeMap before anything is written.
        /// </summary>
        public int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            int id = MergeClaimTypeMap(claimTypeMappingID, claimTypeMap);

            RefreshClaimsConfig(true);

            return id;
        }

        /// <summary>
        /// Loads every map and filters in memory; SingleOrDefault returns null when no map has the
        /// ID and throws if more than one does.
        /// </summary>
        public ClaimTypeMap GetClaimTypeMap(int id)
        {
            return GetClaimTypeMaps().SingleOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Reuses the GetIssuers result set and keeps only rows that carry a claim type map.
        /// </summary>
        public List<ClaimTypeMap> GetClaimTypeMaps()
        {
            var returnObj = new List<ClaimTypeMap>();

            var sql = "[Identity].[GetIssuers]";

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, null, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            returnObj = setClaimTypeMaps(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
            return returnObj;
        }

        /// <summary>
        /// Reads through the same procedure as GetClaimTypeMapping(int), but flattens the result
        /// into maps instead of mappings.
        /// </summary>
        public List<ClaimTypeMap> GetClaimTypeMaps(int claimTypeMappingID)
        {
            var returnObj = new List<ClaimTypeMap>();

            var dbParameters = new Dictionary<string, object>();
            var sql = "[Identity].[GetIssuersForClaimTypeMapping]";

            dbParameters.Add("@ClaimTypeMappingID", claimTypeMappingID);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            returnObj = setClaimTypeMaps(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return returnObj;
        }

        /// <summary>
        /// Writes the ID onto the caller's map object before delegating.
        /// </summary>
        public void UpdateClaimTypeMap(int id, ClaimTypeMap claimTypeMap)
        {
            claimTypeMap.ID = id;
            UpdateClaimTypeMap(claimTypeMap);
        }

        public void UpdateClaimTypeMap(ClaimTypeMap claimTypeMap)
        {
            // Passes -1 in place of a parent mapping ID, so an update never supplies the map's
            // mapping.
            MergeClaimTypeMap(-1, claimTypeMap);
            RefreshClaimsConfig(true);
        }

        public int MergeClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            if (!hasValidClaimMappingType(claimTypeMap))
            {
                throw new ArgumentOutOfRangeException("ClaimMappingType");
            }

            int id;
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Identity].[MergeClaimTypeMap]";
                        cmd.Parameters.Clear();
                        SqlParameter idParam = cmd.Parameters.Add("@ID", SqlDbType.Int);
                        idParam.Direction = ParameterDirection.InputOutput;
                        idParam.Value = claimTypeMap.ID;
                        cmd.Parameters.AddWithValue("@ClaimTypeMappingID", claimTypeMappingID);
                        cmd.Parameters.AddWithValue("@ClaimMappingType", claimTypeMap.ClaimMappingType);
                        // Null or empty OriginalIssuer, ClaimType and ClaimValue are sent as
                        // DBNull, so the database holds NULL; the readers turn them back into
                        // empty strings through ToString.
                        cmd.Parameters.AddWithValue("@OriginalIssuer", (!string.IsNullOrEmpty(claimTypeMap.OriginalIssuer)) ? (object)claimTypeMap.OriginalIssuer : DBNull.Value);
                        cmd.Parameters.AddWithValue("@ClaimType", (!string.IsNullOrEmpty(claimTypeMap.ClaimType)) ? (object)claimTypeMap.ClaimType : DBNull.Value);
                        cmd.Parameters.AddWithValue("@ClaimValue", (!string.IsNullOrEmpty(claimTypeMap.ClaimValue)) ? (object)claimTypeMap.ClaimValue : DBNull.Value);
                        cmd.ExecuteNonQuery();

                        // The procedure must leave an integer in @ID, or this unboxing cast
                        // throws.
                        id = (int)idParam.Value;
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return id;
        }

        /// <summary>
        /// Always returns true; a failed delete shows up as an exception, never as false.
        /// </summary>
        public bool RemoveClaimTypeMap(int id)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteClaimTypeMap]";

            // Add the parameters
            dbParameters.Add("@ID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            RefreshClaimsConfig(true);

            return true;
        }

        /// <summary>
        /// Produces one ClaimTypeMap for each row whose ClaimTypeMapID is neither DBNull nor empty,
        /// each with a fresh ClaimTypeMapping. Two maps under mapping 5 therefore point to two
        /// separate mapping objects, neither of which lists them in ClaimTypeMaps or has an Issuer.
        /// </summary>
        private List<ClaimTypeMap> setClaimTypeMaps(SqlDataReader sqldr)
        {
            var returnObj = new List<ClaimTypeMap>();

            while (sqldr.Read())
            {
                if (sqldr["ClaimTypeMapID"] != DBNull.Value
                    && sqldr["ClaimTypeMapID"].ToString() != "")
                {
                    // OriginalIssuer, ClaimType and ClaimValue become empty strings when DBNull,
                    // while the three optional mapping columns become null.
                    returnObj.Add(new ClaimTypeMap
                    {
                        ID = (int)sqldr["ClaimTypeMapID"],
                        ClaimMappingType = sqldr["ClaimMappingType"].ToString(),
                        OriginalIssuer = sqldr["OriginalIssuer"].ToString(),
                        ClaimType = sqldr["ClaimType"].ToString(),
                        ClaimValue = sqldr["ClaimValue"].ToString(),
                        ClaimTypeMapping = new ClaimTypeMapping
                        {
                            ID = (int)sqldr["ClaimTypeMappingID"],
                            SecurityLabel = sqldr["SecurityLabel"].ToString(),
                            ClaimTypeInfo = (bool)sqldr["ClaimTypeInfo"],
                            NameIdentityIssuer = sqldr["NameIdentityIssuer"] != DBNull.Value ? sqldr["NameIdentityIssuer"].ToString() : null,
                            GroupSPStsRstr = sqldr["GroupSPSTSRSTR"] != DBNull.Value ? sqldr["GroupSPSTSRSTR"].ToString() : null,
                            UserSPStsRstr = sqldr["UserSPSTSRSTR"] != DBNull.Value ? sqldr["UserSPSTSRSTR"].ToString() : null
                        }
                    });
                }
            }

            return returnObj;
        }

        /// <summary>
        /// Builds one map from the current row and attaches the mapping object the caller passes in
        /// instead of building a new one.
        /// </summary>
        private ClaimTypeMap setClaimTypeMap(SqlDataReader sqldr, ClaimTypeMapping ctm)
        {
            var obj = new ClaimTypeMap();

            obj.ID = (int)sqldr["ClaimTypeMapID"];
            obj.ClaimMappingType = sqldr["ClaimMappingType"].ToString();
            obj.OriginalIssuer = sqldr["OriginalIssuer"].ToString();
            obj.ClaimTypeMapping = ctm;
            obj.ClaimType = sqldr["ClaimType"].ToString();
            obj.ClaimValue = sqldr["ClaimValue"].ToString();

            return obj;
        }

        /// <summary>
        /// Exact, case-sensitive match against four names: RoleClaim passes, while roleclaim or a
        /// null type fails.
        /// </summary>
        private bool hasValidClaimMappingType(ClaimTypeMap map)
        {
            var availableClaimMappingTypes = new[] { "IdentityClaim", "IdentityProviderClaim", "RoleClaim", "SecurityLabelClaim" };
            return availableClaimMappingTypes.Contains(map.ClaimMappingType);
        }

        /// <summary>
        /// Requires an issuer with ID 0 or more; a null issuer or a negative ID throws
        /// ArgumentOutOfRangeException before anything is written.
        /// </summary>
        public int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            int id = -1;
            if (claimTypeMapping.Issuer == null || claimTypeMapping.Issuer.ID < 0)
            {
                throw new ArgumentOutOfRangeException("Issuer");
            }

            id = MergeClaimTypeMapping(claimTypeMapping);

            // Maps are added only when the merge returns an ID other than -1. Each goes through
            // AddClaimTypeMap, which refreshes on its own, so a mapping with 3 maps causes 4
            // reloads and broadcasts, counting the final one below.
            if (id != -1)
            {
                foreach (var item in claimTypeMapping.ClaimTypeMaps)
                {
                    AddClaimTypeMap(id, item);
                }
            }

            RefreshClaimsConfig(true);

            return id;
        }

        /// <summary>
        /// Uses First, so a mapping ID with no rows throws InvalidOperationException instead of
        /// returning null; if the result holds several mappings, only the first from
        /// setClaimTypeMappings is returned.
        /// </summary>
        public ClaimTypeMapping GetClaimTypeMapping(int id)
        {
            ClaimTypeMapping claimTypeMapping = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetIssuersForClaimTypeMapping]";

            // Add the parameters
            dbParameters.Add("@ClaimTypeMappingID", id);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            claimTypeMapping = setClaimTypeMappings(sqldr).First();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return claimTypeMapping;
        }

        /// <summary>
        /// Finds the mapping by issuer, security label and ClaimTypeInfo flag; FirstOrDefault gives
        /// null when nothing matches.
        /// </summary>
        public ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
        {
            ClaimTypeMapping claimTypeMapping = null;

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetClaimTypeMapping]";

            // Add the parameters
            dbParameters.Add("@SecurityLabel", securityLabelName);
            dbParameters.Add("@ClaimTypeInfo", claimTypeInfo);
            dbParameters.Add("@IssuerID", issuerID);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            claimTypeMapping = setClaimTypeMappings(sqldr).FirstOrDefault();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return claimTypeMapping;
        }

        /// <summary>
        /// Returns all mappings, each holding its maps and issuer as built by setClaimTypeMappings,
        /// or an empty list.
        /// </summary>
        public List<ClaimTypeMapping> GetClaimTypeMappings()
        {
            List<ClaimTypeMapping> returnObj = new List<ClaimTypeMapping>();

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetClaimTypeMappings]";

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            returnObj = setClaimTypeMappings(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return returnObj;
        }

        /// <summary>
        /// Returns the mappings for one security label across all issuers.
        /// </summary>
        public List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName)
        {
            List<ClaimTypeMapping> returnObj = new List<ClaimTypeMapping>();

            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[GetClaimTypeMappingsForLabel]";

            // Add the parameters
            dbParameters.Add("@SecurityLabel", securityLabelName);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure))
                    {
                        using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                        {
                            returnObj = setClaimTypeMappings(sqldr);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return returnObj;
        }

        /// <summary>
        /// Writes the ID onto the caller's mapping object before delegating.
        /// </summary>
        public void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping)
        {
            claimTypeMapping.ID = id;
            UpdateClaimTypeMapping(claimTypeMapping);
        }

        /// <summary>
        /// Merges the mapping and then updates each of its maps through UpdateClaimTypeMap, which
        /// passes -1 as the parent ID and refreshes once per map; one more refresh runs at the end.
        /// Issuer must be set, because MergeClaimTypeMapping reads Issuer.ID.
        /// </summary>
        public void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            int id = MergeClaimTypeMapping(claimTypeMapping);

            if (id != -1)
            {
                foreach (var ctm in claimTypeMapping.ClaimTypeMaps)
                {
                    UpdateClaimTypeMap(ctm);
                }
            }

            RefreshClaimsConfig(true);
        }

        /// <summary>
        /// Deletes a mapping by its ID and then reloads and broadcasts the configuration.
        /// </summary>
        public void RemoveClaimTypeMapping(int claimTypeMappingID)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteClaimTypeMapping]";

            // Add the parameters
            dbParameters.Add("@ID", claimTypeMappingID);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            RefreshClaimsConfig(true);
        }

        /// <summary>
        /// Deletes the mapping identified by issuer, security label and ClaimTypeInfo flag rather
        /// than by ID, then refreshes.
        /// </summary>
        public void RemoveClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
        {
            Dictionary<string, object> dbParameters = new Dictionary<string, object>();
            string sql = "[Identity].[DeleteClaimTypeMappingForIssuer]";

            // Add the parameters
            dbParameters.Add("@IssuerID", issuerID);
            dbParameters.Add("@SecurityLabel", securityLabelName);
            dbParameters.Add("@ClaimTypeInfo", claimTypeInfo);

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    SqlDal.ExecuteWithNonQuery(_sqlConnection, sql, dbParameters, CommandType.StoredProcedure);
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            RefreshClaimsConfig(true);
        }

        public int MergeClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            int id = -1;

            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Identity].[MergeClaimTypeMapping]";
                        cmd.Parameters.Clear();
                        SqlParameter idParam = cmd.Parameters.Add("@ID", SqlDbType.Int);
                        idParam.Direction = ParameterDirection.InputOutput;
                        idParam.Value = claimTypeMapping.ID;
                        // Issuer must be non-null here; AddClaimTypeMapping checks this before
                        // calling.
                        cmd.Parameters.AddWithValue("@IssuerID", claimTypeMapping.Issuer.ID);
                        cmd.Parameters.AddWithValue("@SecurityLabel", claimTypeMapping.SecurityLabel);
                        cmd.Parameters.AddWithValue("@ClaimTypeInfo", claimTypeMapping.ClaimTypeInfo);
                        cmd.Parameters.AddWithValue("@Nii", claimTypeMapping.NameIdentityIssuer);
                        cmd.Parameters.AddWithValue("@GroupSPSTSRSTR", claimTypeMapping.GroupSPStsRstr);
                        cmd.Parameters.AddWithValue("@UserSPSTSRSTR", claimTypeMapping.UserSPStsRstr);
                        cmd.ExecuteNonQuery();

                        id = (int)idParam.Value;
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return id;
        }

        /// <summary>
        /// DataRow counterpart of the reader-based builder: it takes the issuer and maps from the
        /// caller and copies the maps into ClaimTypeMaps.
        /// </summary>
        private ClaimTypeMapping setClaimTypeMapping(DataRow dr, Issuer issuer, List<ClaimTypeMap> ctms)
        {
            var returnObj = new ClaimTypeMapping
            {
                ID = (int)dr["ClaimTypeMappingID"],
                SecurityLabel = dr["SecurityLabel"].ToString(),
                ClaimTypeInfo = (bool)dr["ClaimTypeInfo"],
                Issuer = issuer
            };
            returnObj.NameIdentityIssuer = dr["NameIdentityIssuer"] != DBNull.Value ? dr["NameIdentityIssuer"].ToString() : null;
            returnObj.GroupSPStsRstr = dr["GroupSPSTSRSTR"] != DBNull.Value ? dr["GroupSPSTSRSTR"].ToString() : null;
            returnObj.UserSPStsRstr = dr["UserSPSTSRSTR"] != DBNull.Value ? dr["UserSPSTSRSTR"].ToString() : null;

            returnObj.ClaimTypeMaps.AddRange(ctms);

            return returnObj;
        }

        /// <summary>
        /// Turns joined mapping and map rows into mappings. Rows without a map contribute a bare
        /// mapping at once, while map rows are collected and grouped by mapping ID afterwards, so
        /// bare mappings come first in the result.
        /// </summary>
        private List<ClaimTypeMapping> setClaimTypeMappings(SqlDataReader sqldr)
        {
            var returnObj = new List<ClaimTypeMapping>();
            var claimTypeMaps = new List<ClaimTypeMap>();
            while (sqldr.Read())
            {
                // A row with no map still adds its mapping if it has a mapping ID; rows with
                // neither are dropped.
                if (string.IsNullOrEmpty(sqldr["ClaimTypeMapID"].ToString()))
                {
                    if (!string.IsNullOrEmpty(sqldr["ClaimTypeMappingID"].ToString()))
                    {
                        returnObj.Add(setClaimTypeMapping(sqldr));
                    }
                    continue;
                }

                // Each map row builds its own ClaimTypeMapping, with its own Issuer, through
                // setClaimTypeMapping; the grouping below merges them.
                claimTypeMaps.Add(new ClaimTypeMap
                {
                    ID = (int)sqldr["ClaimTypeMapID"],
                    ClaimMappingType = sqldr["ClaimMappingType"].ToString(),
                    OriginalIssuer = sqldr["OriginalIssuer"].ToString(),
                    ClaimType = sqldr["ClaimType"].ToString(),
                    ClaimValue = sqldr["ClaimValue"].ToString(),
                    ClaimTypeMapping = setClaimTypeMapping(sqldr)
                });
            }

            // Groups by mapping ID and keeps the first map's mapping object as the group's
            // representative, adding every map in the group to it. Rows (mapping 5, map 10),
            // (mapping 5, map 11) and (mapping 7, no map) give [7 with no maps, 5 with maps 10 and
            // 11], and map 11 still points to its own separate mapping-5 object.
            foreach (var ctmssGroup in claimTypeMaps.GroupBy(ctm => ctm.ClaimTypeMapping.ID).ToList())
            {
                ClaimTypeMapping ctm = null;
                foreach (var ctms in ctmssGroup)
                {
                    if (ctm == null)
                    {
                        ctm = ctms.ClaimTypeMapping;
                    }
                    ctm.ClaimTypeMaps.Add(ctms);
                }

                returnObj.Add(ctm);
            }

            return returnObj;
        }

        /// <summary>
        /// Builds a mapping together with a fresh Issuer from the same joined row; that Issuer has
        /// no MetadataUrl because SetIssuer is not used.
        /// </summary>
        private ClaimTypeMapping setClaimTypeMapping(SqlDataReader sqldr)
        {
            var returnObj = new ClaimTypeMapping();

            returnObj.ID = (int)sqldr["ClaimTypeMappingID"];
            returnObj.SecurityLabel = sqldr["SecurityLabel"].ToString();
            returnObj.ClaimTypeInfo = (bool)sqldr["ClaimTypeInfo"];
            returnObj.NameIdentityIssuer = sqldr["NameIdentityIssuer"] != DBNull.Value ? sqldr["NameIdentityIssuer"].ToString() : null;
            returnObj.GroupSPStsRstr = sqldr["GroupSPSTSRSTR"] != DBNull.Value ? sqldr["GroupSPSTSRSTR"].ToString() : null;
            returnObj.UserSPStsRstr = sqldr["UserSPSTSRSTR"] != DBNull.Value ? sqldr["UserSPSTSRSTR"].ToString() : null;
            returnObj.Issuer = new Issuer
            {
                ID = (int)sqldr["IssuerID"],
                Name = sqldr["Name"].ToString(),
                IssuerName = sqldr["Issuer"].ToString(),
                Thumbprints = sqldr["Thumbprint"].ToString().Split('|').ToList(),
                Description = sqldr["Description"].ToString(),
                Uri = sqldr["Uri"].ToString(),
                UseForLogin = (bool)sqldr["UseForLogin"]
            };

            return returnObj;
        }

        #region ICoreRuntimeService members

        /// <summary>
		/// Called when the Service Conductors loads up.
		/// </summary>
		/// <param name="serviceMarshalling">The service marshalling object.</param>
		/// <param name="serverMarshaling">The server marshaling object.</param>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Session fields start cleared here and are set by RegisterSession.
            _sessionCookie = "";
            _runningInSession = false;

            // If the Logger service is available, then we can use it
            if (serviceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
            {
                // The logger is optional; if the host does not offer one, _logger stays null and
                // logging below is skipped.
                _logger = (Logger)serviceMarshalling.GetHostedService(typeof(Logger).ToString());
            }

            // RefreshClaimsConfig needs both managers, so Init must run before any method that
            // refreshes.
            _securityManager = serverMarshaling.GetSecurityManagerContext();

            _loadBalancedServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();

            // Log
            if (_logger != null)
            {
                // Logs the load with the host's message number and this type's name as the
                // argument.
                _logger.LogMessage(GetType() + "[Init]", 1006, new[] { GetType().ToString() });
            }
        }

        /// <summary>
        /// Stores the connection as given; nothing in this class opens or closes it.
        /// </summary>
        public void SetDBConnection(SqlConnection sqlConnection)
        {
            _sqlConnection = sqlConnection;
            // The static SqlHelper is set up only when not already initialised, from the
            // HostserverDB connection string rather than the connection passed in; the
            // session-token methods rely on it alone.
            if (!SqlHelper.IsInitialized)
            {
                // The command timeout comes from the Claims.Data.CommandTimeout app setting and
                // defaults to 300 when the key is absent. A non-numeric value makes int.Parse
                // throw FormatException, and the HostserverDB connection string entry must exist.
                SqlHelper.Initialize(ConfigurationManager.ConnectionStrings["HostserverDB"].ConnectionString, int.Parse(ConfigurationManager.AppSettings["Claims.Data.CommandTimeout"] ?? "300"));
            }
        }

        /// <summary>
        /// Releases nothing; the shared connection is left to whoever supplied it.
        /// </summary>
        public void Unload()
        {
        }

        #endregion

        #region IHostableServer interface members

        private string _sessionCookie = string.Empty;
        private bool _runningInSession;
        /// <summary>
        /// The shared connection that every query method locks on; it stays null until
        /// SetDBConnection runs.
        /// </summary>
        private SqlConnection _sqlConnection;
        private Logger _logger;
        private SqlDal SqlDal;
        /// <summary>
        /// Supplies LoadClaimsConfigFromDB, which RefreshClaimsConfig calls.
        /// </summary>
        private ISecurityManager _securityManager;
        /// <summary>
        /// Supplies BroadcastMessage, which RefreshClaimsConfig uses to reach the other servers.
        /// </summary>
        private ILoadBalancedServerManager _loadBalancedServerManager;

        /// <summary>
        /// Called after the server type is created.
        /// </summary>
        /// <param name="sessionCookie">The session cookie.</param>
        public void RegisterSession(string sessionCookie)
        {
            // Records the host's session cookie and marks the instance as running in a session.
            _sessionCookie = sessionCookie;
            _runningInSession = true;
        }

        /// <summary>
        /// Accepts the key pair and ignores it.
        /// </summary>
        public void RegisterRSAKeyPair(string xmlKeyPair, Int32 keySize)
        {
        }

        /// <summary>
        /// This method returns true of false to authenticate a server
        /// When false the server will be deemed stateless and will not need
        /// authentication.
        /// </summary>
        /// <returns>Whether or not to authenticate.</returns>
        public bool RequiresAuthenticaton()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Runs SQL text stored in the project resources rather than a stored procedure, and
        /// returns true whenever no exception occurs; no configuration refresh follows.
        /// </summary>
        public bool AddClaimType(string claimType)
        {
            var dbParameters = new Dictionary<string, object>();

            dbParameters.Add("@ClaimType", claimType);

            // No null check comes before this lock, and locking on null throws, so SetDBConnection
            // must already have been called.
            lock (_sqlConnection)
            {
                SqlDal.ExecuteWithNonQuery(_sqlConnection, Properties.Resources.ClaimType_Insert, dbParameters, CommandType.Text);
            }

            return true;
        }

        public List<string> GetClaimTypes()
        {
            // Starts as null and becomes a list only when the reader has rows, so callers get null
            // rather than an empty list when no claim types exist.
            List<string> claimTypes = null;

            lock (_sqlConnection)
            {
                using (SqlCommand dbCommand = SqlDal.GetSqlCommand(_sqlConnection, Properties.Resources.ClaimType_Select, null, CommandType.Text))
                {
                    using (SqlDataReader sqldr = dbCommand.ExecuteReader())
                    {
                        if (sqldr.HasRows)
                        {
                            claimTypes = new List<string>();
                        }
                        while (sqldr.Read())
                        {
                            claimTypes.Add(sqldr["ClaimType"].ToString());
                        }
                    }
                }
            }

            return claimTypes;
        }

        /// <summary>
        /// Reloads this server's claims configuration from the database and then, if asked, tells
        /// the load-balanced servers to invoke this same method.
        /// </summary>
        public void RefreshClaimsConfig(bool broadcast)
        {
            _securityManager.LoadClaimsConfigFromDB();

            // The broadcast passes false as the argument, so a receiving server reloads without
            // broadcasting again and the message does not bounce between servers.
            if (broadcast)
                _loadBalancedServerManager.BroadcastMessage(typeof(ClaimsManagement).FullName, "RefreshClaimsConfig", new Object[] { false }, new Type[] { typeof(Boolean) }, DateTime.Now, 0, false);
        }


        /// <summary>
        /// Sets the session token value associated with the specified key.
        /// </summary>
        /// <param name="key">An identifier used to retrieve the token.</param>
        /// <param name="endpointId">A value representing the endpoint that the token was created for.</param>
        /// <param name="contextId">A value representing the context in which the session token will be used.</param>
        /// <param name="keyGeneration">A <see cref="String"/> representing the key used to encrypt the actual value of the session.</param>
        /// <param name="value">The <see cref="Byte"/> array representing the security token to be saved.</param>
        /// <param name="expiryTime">The time the session token will become invalid.</param>
        public void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, DateTime expiryTime)
        {
            // Converting to UTC first makes the past-time check and the stored value independent
            // of the caller's DateTimeKind; ToUniversalTime treats Unspecified values as local
            // time.
            DateTime expirationTimeUtc = expiryTime.ToUniversalTime();

            // keyGeneration is the only argument that is not validated and may be null or empty.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "key"));

            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "endpointId"));

            if (string.IsNullOrEmpty(contextId))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "contextId"));

            if (value == null || value.Length == 0)
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "value"));

            // An expiry already in the past is rejected, while one equal to the current instant
            // passes.
            if (expirationTimeUtc < DateTime.UtcNow)
                throw new ArgumentOutOfRangeException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentOutOfRange, "expiryTime"));

            // SqlHelper takes parameters as alternating name and value entries in one object
            // array; no lock is taken because the shared connection is not used.
            SqlHelper.ExecuteNonQuery("[Identity].[SetSessionToken]", new object[] { "@Key", key, "@EndpointId", endpointId, "@ContextId", contextId, "@KeyGeneration", keyGeneration, "@Value", value, "@Expires", expirationTimeUtc });
        }

        /// <summary>
        /// Gets the token data for the given session key.
        /// </summary>
        /// <param name="key">The key value associated with the session token.</param>
        /// <returns>A byte array representing the session token.</returns>
        public byte[] GetSessionToken(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "key"));

            // The scalar is cast straight to byte[], so the procedure must return the token's
            // binary value.
            return (byte[])SqlHelper.ExecuteScalar("[Identity].[GetSessionToken]", new object[] { "@Key", key });
        }

        /// <summary>
        /// Gets the list of session tokens for the given endpoint and context id.
        /// </summary>
        /// <param name="endpointId">The id of the endpoint that the token was issued for.</param>
        /// <param name="contextId">The id of the context that the token was issued for.</param>
        /// <returns>The byte arrays representing the session tokens.</returns>
        public IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId)
        {
            // Returns an empty list, not null, when no tokens match; unlike the other token
            // methods, endpointId and contextId are not checked here.
            var tokens = new List<byte[]>();

            using (SqlDataReader reader = SqlHelper.ExecuteReader("[Identity].[GetSessionTokens]", new object[] { "@EndpointID", endpointId, "@ContextID", contextId }))
            {
                // The ordinal is looked up once before the loop, and rows whose Value is NULL are
                // skipped instead of being returned as null entries.
                int valueOrdinal = reader.GetOrdinal("Value");
                while (reader.Read())
                {
                    if (!reader.IsDBNull(valueOrdinal))
                    {
                        byte[] token = (byte[])reader[valueOrdinal];
                        tokens.Add(token);
                    }
                }
            }

            return tokens;
        }

        /// <summary>
        /// Remove the session token associated with the specified key.
        /// </summary>
        /// <param name="key">An key value used to retrieve the token.</param>
        public void RemoveSessionToken(string key)
        {
            // An empty key is rejected before any database call.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "key"));

            SqlHelper.ExecuteNonQuery("[Identity].[RemoveSessionToken]", new object[] { "@Key", key });
        }

        /// <summary>
        /// Removes every token for the endpoint across all contexts; the overload below narrows
        /// this to one context through the same procedure.
        /// </summary>
        public void RemoveSessionTokens(string endpointId)
        {
            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "endpointId"));

            SqlHelper.ExecuteNonQuery("[Identity].[RemoveSessionTokens]", new object[] { "@EndpointID", endpointId });
        }

        /// <summary>
        /// Both identifiers must be non-empty; only tokens matching the endpoint and the context
        /// are removed.
        /// </summary>
        public void RemoveSessionTokens(string endpointId, string contextId)
        {
            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "endpointId"));

            if (string.IsNullOrEmpty(contextId))
                throw new ArgumentException(string.Format(SourceCode.Security.Claims.Properties.Resources.ErrorArgumentNullOrEmpty, "contextId"));

            SqlHelper.ExecuteNonQuery("[Identity].[RemoveSessionTokens]", new object[] { "@EndpointID", endpointId, "@ContextID", contextId });
        }
    }
}
