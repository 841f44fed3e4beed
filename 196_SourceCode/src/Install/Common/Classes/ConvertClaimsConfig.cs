/*
 * Reads claims settings from XML config files and writes them into the [Identity] claim tables of
 * a SQL Server database over one open SqlConnection. ConvertHostServerConfigClaims parses issuers
 * and claim type mappings from the sourcecode.security.claims section and attaches each mapping to
 * its matching issuers. It then stores issuers, mappings and their individual maps in that order,
 * because each insert needs the ID returned one level up. ConvertWebConfigClaims parses one realm
 * from the microsoft.identityModel section, finds or adds its first issuer, then adds the realm,
 * its audiences and the realm-issuer link. Most writes are "select existing ID, else insert and
 * SELECT @@IDENTITY" batches run through ExecuteWithScalar, so a second run reuses rows already
 * present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Xml;
using SourceCode.Security.Claims;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// A class to use for converting old HostServer claims configuration to new configuration in MIM portal database
    /// </summary>
    public class ConvertClaimsConfig
    {
        #region Privates
        /// <summary>
        /// Set by ConvertHostServerConfigClaims from the parsed file and read within that same
        /// call; null when the file had no claimTypeMapping elements.
        /// </summary>
        private static List<Issuer> _issuers;

        /// <summary>
        /// List of accepted issuers. 
        /// Only claim types that maps to one of these issuers will have ClaimTypeInfo=true when creating new claim type mappings from old claim configuration
        /// </summary>
        private static readonly string[] AcceptedIssuers = { "WindowsSTS", "FormsSTS", "SharePoint" };

        /// <summary>
        /// Set by ConvertWebConfigClaims; null when the web.config lacks any one of the
        /// audienceUris, wsFederation or trustedIssuers nodes.
        /// </summary>
        private static Realm _realm;
        #endregion

        #region Public methods
        /// <summary>
        /// Converts old host server claims config to new mim portal claim config
        /// </summary>
        /// <param name="filename">path to old xml config file. Normally host server.exe.config</param>
        /// <param name="connectionString">Connection string to mim portal db</param>
        /// <param name="foundClaims">Set to true if any claims configs was found or false if not</param>
        /// <returns>true if all steps was succesful (except if no claims was found) and false if any steps failed</returns>
        public static bool ConvertHostServerConfigClaims(string filename, string connectionString, out bool foundClaims)
        {
            // Assigned before the try so the out parameter has a value on every path; it stays
            // false if loading or parsing throws.
            foundClaims = false;
            bool result = true;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                List<ClaimTypeMapping> outUnmappedCliams;
                // Null only when the file has no claimTypeMapping elements. Mappings with no
                // issuer elements still give an empty, non-null list, so foundClaims becomes true
                // even though nothing is written.
                _issuers = TryParseClaimsConfig(doc, out outUnmappedCliams);

                if (_issuers != null)
                {
                    foundClaims = true;
                    SC_Trace.Write("Found claims configs, start conversion.");

                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                    {
                        // One connection serves every issuer and mapping; the using block closes
                        // it on success and on exception.
                        sqlConnection.Open();

                        foreach (Issuer issuer in _issuers)
                        {
                            // The returned ID (existing or newly inserted) is stored on the issuer
                            // before the inner loop, because AddClaimTypeMapping writes
                            // mapping.Issuer.ID as the row's IssuerID.
                            issuer.ID = AddClaimIssuer(sqlConnection, issuer);

                            foreach (ClaimTypeMapping mapping in issuer.ClaimTypeMappings)
                            {
                                // TryParseClaimsConfig can attach one mapping to several issuers.
                                // Resetting Issuer here makes each write use the issuer currently
                                // being stored, so the mapping gets one row per issuer.
                                mapping.Issuer = issuer;
                                // A mapping labelled K2 gets ClaimTypeInfo true under any issuer.
                                // Other mappings get true only under WindowsSTS, FormsSTS or
                                // SharePoint. For example, label "Custom" under issuer "ADFS" gets
                                // false. This replaces the value GetClaimTypeMappings set, where
                                // only the first mapping was true.
                                if (mapping.SecurityLabel != "K2" && !AcceptedIssuers.Contains(mapping.Issuer.IssuerName))
                                {
                                    SC_Trace.Write("Issuer: {0} not on list of accepted issuers, ClaimTypeInfo = false", mapping.Issuer.IssuerName);
                                    mapping.ClaimTypeInfo = false;
                                }
                                else
                                {
                                    SC_Trace.Write("Issuer: {0} is on list of accepted issuers, ClaimTypeInfo = true", mapping.Issuer.IssuerName);
                                    mapping.ClaimTypeInfo = true;
                                }

                                // A failed mapping only clears result; the remaining mappings and
                                // issuers are still processed.
                                if (!AddClaimTypeMapping(sqlConnection, mapping))
                                {
                                    SC_Trace.Write("Could not add mapping: {0}", mapping);
                                    result = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    SC_Trace.Write("No claims configs found, skipping.");
                }

            }
            catch (Exception ex)
            {
                // Any exception ends the whole conversion: a missing file, malformed XML, a
                // missing attribute during parsing, or a SQL error. No transaction wraps the
                // inserts, so rows written before the failure remain.
                SC_Trace.Write("Could not convert web config claims files: {0}", ex.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// This method checks for config xml nodes in the host server web.config and injects an realm/issuer to the claim db.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool ConvertWebConfigClaims(string fileName, string connectionString)
        {
            // Paired with WriteUnindent at the end, which runs on success and on failure alike
            // because the catch does not rethrow.
            SC_Trace.WriteIndent("Start do web config conversion for: {0}", fileName);
            
            bool result = true;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                // ParseConfig builds a realm with exactly one issuer, taken from the first
                // trustedIssuers child, so First() below always finds an element.
                _realm = ParseConfig(doc);

                if (_realm is null == false)
                    //Check if there are claims settings in web.config
                    //Add it to claims db! (only first issuer)
                {
                    SC_Trace.Write("Found realm");
                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        SC_Trace.Write("Find issuer");
                        // Looked up by thumbprint alone before the update below. If no row has
                        // this thumbprint, the web.config issuer is added to the table first.
                        Issuer issuer = GetClaimIssuer(sqlConnection, _realm.Issuers.First().Thumbprint);
                        if (issuer is null)
                        {
                            // On a miss, the parsed issuer object itself becomes the one linked to
                            // the realm, and its ID comes from the insert.
                            issuer = _realm.Issuers.First();
                            issuer.ID = AddClaimIssuer(sqlConnection, issuer);
                        }

                        // The update matches on both Thumbprint and the parsed issuer name. A row
                        // found above by thumbprint alone, but stored under a different name, is
                        // left unchanged.
                        UpdateIssuer(sqlConnection, _realm.Issuers.First());

                        SC_Trace.Write("Add realm");
                        // Returns the ID of the existing row with this RealmUri, or of the new
                        // row. The audience and link steps below both need this ID.
                        int realmID = AddClaimRealm(sqlConnection, _realm);
                        SC_Trace.Write("Add audience");
                        AddClaimAudiences(sqlConnection, realmID, _realm.Audiences);
                        SC_Trace.Write("Link realm and issuer");
                        // issuer.ID was either read back by GetClaimIssuer or set from
                        // AddClaimIssuer's result above.
                        ConfigureRealmAndIssuer(sqlConnection, realmID, issuer.ID);
                    }
                }
                else
                {
                    SC_Trace.Write("No preconfigured claims config found to inject");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not convert web config claims files: {0}", ex.ToString());
                result = false;
            }
            SC_Trace.WriteUnindent("End do web config conversion result: {0}", result);
            return result;
        }

        #endregion

        #region Private Methods
        private static void AddClaimAudiences(SqlConnection sqlConnection, int realmID, List<Audience> audienceUris)
        {
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();

            StringBuilder sqlText = new StringBuilder();
            sqlText.AppendLine("DECLARE @AudienceID as INT");
            sqlText.AppendLine("IF EXISTS (SELECT ID FROM [Identity].[ClaimAudience] WHERE AudienceUri = @AudienceUri)");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("SELECT @AudienceID = ID ");
            sqlText.AppendLine("FROM [Identity].[ClaimAudience] ");
            sqlText.AppendLine("WHERE AudienceUri = @AudienceUri");
            sqlText.AppendLine("END");
            sqlText.AppendLine("ELSE");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimAudience] ([RealmID],[AudienceUri]) ");
            sqlText.AppendLine("VALUES (@RealmID, @AudienceUri) ");
            sqlText.AppendLine("SET @AudienceID = @@IDENTITY");
            sqlText.AppendLine("END");

            foreach (Audience audienceUri in audienceUris)
            {
                // The one dictionary is reused for every audience; Clear is required because
                // Dictionary.Add throws on a duplicate key.
                sqlParameters.Clear();
                sqlParameters.Add("@RealmID", realmID);
                sqlParameters.Add("@AudienceUri", audienceUri.AudienceUri);
                ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text);
            }


        }
        /// <summary>
        /// Finds the issuer row with this name and thumbprint or inserts one, and returns its ID in
        /// both cases. UseForLogin is only written on insert; an existing row keeps its value.
        /// </summary>
        private static int AddClaimIssuer(SqlConnection sqlConnection, Issuer issuer)
        {
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            // The constructor text has no trailing line break, so BEGIN follows the closing
            // parenthesis directly; T-SQL still parses this.
            StringBuilder sqlText = new StringBuilder("IF EXISTS (SELECT ID FROM [Identity].[ClaimIssuer] WHERE Issuer = @Issuer and Thumbprint = @Thumbprint)");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("SELECT ID ");
            sqlText.AppendLine("FROM [Identity].[ClaimIssuer] ");
            sqlText.AppendLine("WHERE Issuer = @Issuer AND Thumbprint = @Thumbprint ");
            sqlText.AppendLine("END");
            sqlText.AppendLine("ELSE");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimIssuer] (");
            sqlText.AppendLine("[Name], ");
            sqlText.AppendLine("[Issuer], ");
            sqlText.AppendLine("[Thumbprint], ");
            sqlText.AppendLine("[UseForLogin]) ");
            sqlText.AppendLine("VALUES (");
            sqlText.AppendLine("@Name, ");
            sqlText.AppendLine("@Issuer, ");
            sqlText.AppendLine("@Thumbprint, ");
            sqlText.AppendLine("@UseForLogin) ");
            sqlText.AppendLine("SELECT @@IDENTITY");
            sqlText.AppendLine("END");

            sqlParameters.Add("@Name", issuer.Name);
            sqlParameters.Add("@Issuer", issuer.IssuerName);
            sqlParameters.Add("@Thumbprint", issuer.Thumbprint);
            sqlParameters.Add("@UseForLogin", issuer.UseForLogin);

            // Both branches yield one value: the existing int ID, or @@IDENTITY, which SQL Server
            // returns as a decimal. Going through ToString handles both, e.g. 7 gives "7" and then
            // 7.
            return Int32.Parse(ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text).ToString());
        }

        private static int AddClaimRealm(SqlConnection sqlConnection, Realm realm)
        {
            // HomeRealm is empty unless ParseConfig found a homeRealm attribute on wsFederation.
            // When absent, the column is left out of the insert entirely instead of being sent as
            // NULL.
            bool hasHomeRealm = !String.IsNullOrEmpty(realm.HomeRealm);
            SC_Trace.Write("HomeRealm present: {0}", hasHomeRealm);
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            StringBuilder sqlText = new StringBuilder();
            sqlText.AppendLine("IF EXISTS (SELECT ID FROM [Identity].[ClaimRealm] WHERE RealmUri = @RealmUri)");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("SELECT ID ");
            sqlText.AppendLine("FROM [Identity].[ClaimRealm] ");
            sqlText.AppendLine("WHERE RealmUri = @RealmUri");
            sqlText.AppendLine("END");
            sqlText.AppendLine("ELSE");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimRealm] (");
            sqlText.AppendLine("[RealmUri], ");
            // The column list, the VALUES list and the parameter set must all gain or lose
            // HomeRealm together, or the counts no longer match.
            if (hasHomeRealm)
            {
                sqlText.AppendLine("[HomeRealm], ");
            }
            sqlText.AppendLine("[ReplyUri]) ");
            sqlText.AppendLine("VALUES (");
            sqlText.AppendLine("@RealmUri, ");
            if (hasHomeRealm)
            {
                sqlText.AppendLine("@HomeRealm, ");
            }
            sqlText.AppendLine("@ReplyUri) ");
            sqlText.AppendLine("SELECT @@IDENTITY");
            sqlText.AppendLine("END");

            sqlParameters.Add("@RealmUri", realm.RealmUri);
            if (hasHomeRealm)
            {
                sqlParameters.Add("@HomeRealm", realm.HomeRealm);
                SC_Trace.Write("Home realm: {0}", realm.HomeRealm);
            }
            sqlParameters.Add("@ReplyUri", realm.ReplyUri);
            return Int32.Parse(ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text).ToString());
        }

        private static int AddClaimTypeMap(SqlConnection sqlConnection, int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            StringBuilder sqlText = new StringBuilder("IF EXISTS (SELECT ID FROM [Identity].[ClaimTypeMap] WHERE ClaimTypeMappingID = @ClaimTypeMappingID AND ClaimMappingType = @ClaimMappingType AND (ClaimValue IS NULL OR ClaimValue = @ClaimValue)) ");
            sqlText.AppendLine("BEGIN");
            sqlText.AppendLine("SELECT ID FROM [Identity].[ClaimTypeMap] WHERE ClaimMappingType = @ClaimMappingType");
            sqlText.AppendLine("END");
            sqlText.AppendLine("ELSE");
            sqlText.AppendLine("BEGIN");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimTypeMap] (");
            sqlText.AppendLine("[ClaimTypeMappingID], ");
            sqlText.AppendLine("[ClaimMappingType], ");
            sqlText.AppendLine("[OriginalIssuer], ");
            sqlText.AppendLine("[ClaimType], ");
            sqlText.AppendLine("[ClaimValue]) ");
            sqlText.AppendLine("VALUES (");
            sqlText.AppendLine("@ClaimTypeMappingID, ");
            sqlText.AppendLine("@ClaimMappingType, ");
            sqlText.AppendLine("@OriginalIssuer, ");
            sqlText.AppendLine("@ClaimType, ");
            sqlText.AppendLine("@ClaimValue)");
            sqlText.AppendLine("SELECT @@IDENTITY");
            sqlText.AppendLine("END");

            sqlParameters.Add("@ClaimTypeMappingID", claimTypeMappingID);
            sqlParameters.Add("@ClaimMappingType", claimTypeMap.ClaimMappingType);
            // Empty or missing attributes become DBNull so the columns store NULL. A parameter
            // whose value is a C# null is treated by SqlClient as not supplied.
            sqlParameters.Add("@OriginalIssuer", !String.IsNullOrEmpty(claimTypeMap.OriginalIssuer) ? claimTypeMap.OriginalIssuer : (object)DBNull.Value);

            sqlParameters.Add("@ClaimType", !String.IsNullOrEmpty(claimTypeMap.ClaimType) ? claimTypeMap.ClaimType : (object)DBNull.Value);
            sqlParameters.Add("@ClaimValue", !String.IsNullOrEmpty(claimTypeMap.ClaimValue) ? claimTypeMap.ClaimValue : (object)DBNull.Value);

            return Int32.Parse(ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text).ToString());
        }

        /// <summary>
        /// Finds or inserts the mapping row keyed by issuer, security label and ClaimTypeInfo, then
        /// stores each of its claim type maps under that row's ID. claimTypeMapping.Issuer.ID must
        /// already hold the database ID.
        /// </summary>
        private static bool AddClaimTypeMapping(SqlConnection sqlConnection, ClaimTypeMapping claimTypeMapping)
        {
            bool result = true;
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            StringBuilder sqlText = new StringBuilder("IF EXISTS (SELECT ID FROM [Identity].[ClaimTypeMapping] WHERE IssuerID = @IssuerID AND SecurityLabel = @SecurityLabel AND ClaimTypeInfo = @ClaimTypeInfo) ");
            sqlText.AppendLine("BEGIN");
            sqlText.AppendLine("SELECT ID FROM [Identity].[ClaimTypeMapping] WHERE IssuerID = @IssuerID AND SecurityLabel = @SecurityLabel AND ClaimTypeInfo = @ClaimTypeInfo");
            sqlText.AppendLine("END");
            sqlText.AppendLine("ELSE");
            sqlText.AppendLine("BEGIN");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimTypeMapping] (");
            sqlText.AppendLine("[SecurityLabel], ");
            sqlText.AppendLine("[ClaimTypeInfo], ");
            sqlText.AppendLine("[IssuerID]) ");
            sqlText.AppendLine("VALUES (");
            sqlText.AppendLine("@SecurityLabel, ");
            sqlText.AppendLine("@ClaimTypeInfo, ");
            sqlText.AppendLine("@IssuerID) ");
            sqlText.AppendLine("SELECT @@IDENTITY");
            sqlText.AppendLine("END");

            sqlParameters.Add("@SecurityLabel", claimTypeMapping.SecurityLabel);
            sqlParameters.Add("@ClaimTypeInfo", claimTypeMapping.ClaimTypeInfo);
            sqlParameters.Add("@IssuerID", claimTypeMapping.Issuer.ID);


            // The existing or new mapping ID, as int or decimal; it is re-parsed for each map
            // below, and a mapping with no maps writes only this row.
            var scalar = ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text);

            foreach (ClaimTypeMap map in claimTypeMapping.ClaimTypeMaps)
            {
                AddClaimTypeMap(sqlConnection, Int32.Parse(scalar.ToString()), map);
            }
            return result;
        }

        /// <summary>
        /// Inserts the realm-issuer pair only when it is not already there, so repeated runs add no
        /// duplicate links; no result is read.
        /// </summary>
        private static void ConfigureRealmAndIssuer(SqlConnection sqlConnection, int realmID, int issuerID)
        {
            StringBuilder sqlText = new StringBuilder();
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();

            sqlText.AppendLine("IF NOT EXISTS (SELECT IssuerID FROM [Identity].[ClaimRealmIssuer] WHERE IssuerID = @IssuerID AND RealmID = @RealmID)");
            sqlText.AppendLine("BEGIN ");
            sqlText.AppendLine("INSERT INTO [Identity].[ClaimRealmIssuer] (");
            sqlText.AppendLine("[IssuerID], ");
            sqlText.AppendLine("[RealmID]) ");
            sqlText.AppendLine("VALUES (");
            sqlText.AppendLine("@IssuerID, ");
            sqlText.AppendLine("@RealmID) ");
            sqlText.AppendLine("END");

            sqlParameters.Add("@IssuerID", issuerID);
            sqlParameters.Add("@RealmID", realmID);
            ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text);
        }

        /// <summary>
        /// Runs the batch and returns the first column of the first row, or null when the batch
        /// produces no result set. The lock serialises commands on the shared connection within
        /// this process. AddWithValue infers each SQL type from the CLR value, e.g. bool becomes
        /// bit and DBNull becomes NULL.
        /// </summary>
        private static object ExecuteWithScalar(SqlConnection sqlConn, string sqlCommandText, Dictionary<string, object> parameters, CommandType cmdType = CommandType.Text)
        {
            object result;
            if (sqlConn is null == false)
            {
                lock (sqlConn)
                {
                    string sqlText = sqlCommandText;

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = sqlConn;
                        cmd.CommandType = cmdType;
                        cmd.CommandText = sqlText;
                        cmd.Parameters.Clear();
                        if (parameters is null == false)
                        {
                            foreach (var parameter in parameters)
                            {
                                cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }
                        result = cmd.ExecuteScalar();
                    } // dispose SqlCommand
                } // dispose Monitor ( sqlConn ) --> unlock
            }
            else
            {
                // Every database helper here goes through this check or GetSqlCommand's, so a null
                // connection surfaces as this exception in the caller's catch.
                throw new Exception("HostServer DB not connected..");
            }
            return result;
        }

        /// <summary>
        /// Matches on thumbprint only and returns the first row read, or null when none matches.
        /// The UseForLogin column must not be NULL, because unboxing DBNull to bool throws
        /// InvalidCastException.
        /// </summary>
        private static Issuer GetClaimIssuer(SqlConnection sqlConnection, string thumbprint)
        {
            StringBuilder sqlText = new StringBuilder();
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            Issuer issuer = null;

            sqlText.AppendLine("SELECT ID, Name, Issuer, Thumbprint, Uri, UseForLogin FROM [Identity].[ClaimIssuer] WHERE Thumbprint = @Thumbprint");

            sqlParameters.Add("@Thumbprint", thumbprint);

            // GetSqlCommand attaches the connection and the @Thumbprint parameter to the command.
            using (SqlCommand cmd = GetSqlCommand(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text))
            {
                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        issuer = new Issuer();
                        issuer.ID = Int32.Parse(rdr["ID"].ToString());
                        issuer.Name = rdr["Name"].ToString();
                        issuer.IssuerName = rdr["Issuer"].ToString();
                        issuer.Thumbprint = rdr["Thumbprint"].ToString();
                        issuer.Uri = rdr["Uri"].ToString();
                        issuer.UseForLogin = (bool)rdr["UseForLogin"];
                    }
                }
            } 

            return issuer;
        }

        /// <summary>
        /// Builds one ClaimTypeMapping per claimTypeMapping element in document order, each with
        /// one ClaimTypeMap per child node. A claimTypeMapping element without a securityLabel
        /// attribute throws NullReferenceException.
        /// </summary>
        private static List<ClaimTypeMapping> GetClaimTypeMappings(XmlDocument doc)
        {
            List<ClaimTypeMapping> collectionMappings = new List<ClaimTypeMapping>();
            XmlNodeList mappingNodes = doc.SelectNodes("//sourcecode.security.claims/claimTypeMappings/claimTypeMapping");
            // Starts true and is cleared after the first element, so only the first mapping in the
            // file gets ClaimTypeInfo true here.
            bool claimTypeInfo = true;
            foreach (XmlNode mappingNode in mappingNodes)
            {
                ClaimTypeMapping mapping = new ClaimTypeMapping();
                mapping.SecurityLabel = mappingNode.Attributes["securityLabel"].Value;
                mapping.ClaimTypeInfo = claimTypeInfo;
                foreach (XmlNode childNode in mappingNode.ChildNodes)
                {
                    // Only comment nodes are skipped; any other child node, including text,
                    // becomes a map.
                    if (childNode.NodeType != XmlNodeType.Comment)
                    {
                        ClaimTypeMap typeMap = new ClaimTypeMap();
                        // Upper-cases the first letter of the element name, e.g.
                        // identityProviderClaim becomes IdentityProviderClaim, the form
                        // TryParseClaimsConfig searches for.
                        typeMap.ClaimMappingType = string.Format("{0}{1}",
                            childNode.Name.Substring(0, 1).ToUpper(),
                            childNode.Name.Substring(1, childNode.Name.Length - 1));
                        // Attributes the element does not carry stay null, and AddClaimTypeMap
                        // later sends them as NULL.
                        typeMap.OriginalIssuer = (childNode.Attributes["originalIssuer"] != null ? childNode.Attributes["originalIssuer"].Value : null);
                        typeMap.ClaimType = (childNode.Attributes["claimType"] != null ? childNode.Attributes["claimType"].Value : null);
                        typeMap.ClaimValue = (childNode.Attributes["claimValue"] != null ? childNode.Attributes["claimValue"].Value : null);
                        mapping.AddOrUpdateClaimTypeMap(typeMap);
                    }
                }
                collectionMappings.Add(mapping);
                claimTypeInfo = false;
            }
            return collectionMappings;
        }

        /// <summary>
        /// Reads every issuer element that has both name and thumbprint attributes; a missing one
        /// throws NullReferenceException. Name keeps the full attribute text while IssuerName may
        /// be shortened below, and the two can differ.
        /// </summary>
        private static List<Issuer> GetIssuers(XmlDocument doc)
        {
            List<Issuer> collectionIssuers = new List<Issuer>();
            XmlNodeList issuerNodes = doc.SelectNodes("//sourcecode.security.claims/issuers/issuer");
            if (issuerNodes != null)
            {
                foreach (XmlNode issuerNode in issuerNodes)
                {
                    string issuerValue = issuerNode.Attributes["name"].Value;
                    //Skip encryption certificate
                    if (!issuerNode.Attributes["name"].Value.Contains("Encryption"))
                    {
                        // The full "SharePoint Security Token Service" name becomes "SharePoint",
                        // which matches the accepted-issuer list and the SecurityTokenService
                        // special case in TryParseClaimsConfig.
                        if (issuerValue.Equals("SharePoint Security Token Service"))
                        {
                            issuerValue = "SharePoint";
                        }

                        Issuer iss = new Issuer
                        {
                            Name = issuerNode.Attributes["name"].Value,
                            IssuerName = issuerValue,
                            Thumbprint = issuerNode.Attributes["thumbprint"].Value
                        };

                        collectionIssuers.Add(iss);
                    }
                }
            }


            return collectionIssuers;
        }

        /// <summary>
        /// Builds a command on the given connection with the text, type and parameters supplied,
        /// and throws when the connection is null.
        /// </summary>
        private static SqlCommand GetSqlCommand(SqlConnection sqlConn, string sqlCommandText, Dictionary<string, object> parameters, CommandType cmdType = CommandType.Text)
        {
            SqlCommand result;
            if (sqlConn is null == false)
            {
                lock (sqlConn)
                {
                    string sqlText = sqlCommandText;

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = sqlConn;
                        cmd.CommandType = cmdType;
                        cmd.CommandText = sqlText;
                        if (parameters is null == false)
                        {
                            foreach (var parameter in parameters)
                            {
                                cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }
                        result = cmd;
                    }
                }
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }

            return result;
        }

        /// <summary>
        /// Builds a realm only when all three identityModel nodes exist. RealmUri and ReplyUri both
        /// take the wsFederation realm attribute, and Freshness is fixed at eight hours. The first
        /// child of trustedIssuers must be the issuer element; a comment there has no attributes
        /// and throws. Each audienceUris child needs a value attribute.
        /// </summary>
        private static Realm ParseConfig(XmlDocument doc)
        {
            XmlNode audienceUri = doc.SelectSingleNode("//microsoft.identityModel/service/audienceUris");
            XmlNode fedAuth = doc.SelectSingleNode("//microsoft.identityModel/service/federatedAuthentication/wsFederation");
            XmlNode issuer = doc.SelectSingleNode("//microsoft.identityModel/service/issuerNameRegistry/trustedIssuers");

            if (audienceUri is null == false && fedAuth is null == false && issuer is null == false)
            {
                Issuer realmIssuer = new Issuer
                {
                    Name = issuer.FirstChild.Attributes["name"].InnerText,
                    IssuerName = issuer.FirstChild.Attributes["name"].InnerText,
                    Thumbprint = issuer.FirstChild.Attributes["thumbprint"].InnerText,
                    UseForLogin = true,
                    Uri = fedAuth.Attributes["issuer"].InnerText
                };

                // The single issuer is marked UseForLogin and given the wsFederation issuer
                // attribute as its Uri, which UpdateIssuer later writes.
                Realm realm = new Realm
                {
                    RealmUri = fedAuth.Attributes["realm"].InnerText,
                    ReplyUri = fedAuth.Attributes["realm"].InnerText,
                    Freshness = "08:00:00",
                    PersistentCookiesOnPassiveRedirects = true,
                    Issuers = new List<Issuer>() { realmIssuer }

                };


                XmlAttribute attribute = fedAuth.Attributes["homeRealm"];
                if (attribute is null == false)
                {
                    realm.HomeRealm = attribute.Value;
                }

                foreach (XmlNode aud in audienceUri.ChildNodes)
                {
                    realm.Audiences.Add(new Audience { AudienceUri = aud.Attributes["value"].InnerText });
                }
                return realm;
            }
            else
            {
                SC_Trace.Write("Claims configs nodes not found, skipping");
                return null;
            }



        }

        /// <summary>
        /// Returns null with an empty unmapped list when there are no mappings. Otherwise it
        /// returns every parsed issuer, each holding the mappings whose IdentityProviderClaim
        /// originalIssuer or security label equals its IssuerName. For example, originalIssuer
        /// "SecurityTokenService" goes to the issuer renamed "SharePoint".
        /// </summary>
        private static List<Issuer> TryParseClaimsConfig(XmlDocument doc, out List<ClaimTypeMapping> unmappedClaims)
        {
            XmlNodeList mappingNodes = doc.SelectNodes("//sourcecode.security.claims/claimTypeMappings/claimTypeMapping");
            if (mappingNodes.Count > 0)
            {
                List<Issuer> issuers = GetIssuers(doc);
                List<ClaimTypeMapping> mappings = GetClaimTypeMappings(doc);

                unmappedClaims = new List<ClaimTypeMapping>();

                //Assign claims to mapped claim issuer
                foreach (ClaimTypeMapping mapping in mappings)
                {
                    bool foundIssuer = false;
                    foreach (Issuer issuer in issuers)
                    {
                        // Single throws InvalidOperationException when a mapping has zero or
                        // several IdentityProviderClaim maps. Because it runs inside the issuer
                        // loop, nothing is checked when there are no issuers.
                        var claim = mapping.ClaimTypeMaps.Single(ctm => ctm.ClaimMappingType.Equals("IdentityProviderClaim"));
                        string originalIssuer = claim.OriginalIssuer;
                        // originalIssuer must be present; a claim map without that attribute
                        // leaves it null, and calling Equals on it throws NullReferenceException.
                        if (originalIssuer.Equals(issuer.IssuerName) || (originalIssuer == "SecurityTokenService" && issuer.IssuerName == "SharePoint"))
                        {
                            issuer.ClaimTypeMappings.Add(mapping);
                            mapping.Issuer = issuer;
                            foundIssuer = true;
                        }

                        // This test is independent of the one above. When both the originalIssuer
                        // and the label match the same issuer, that issuer's list holds the
                        // mapping twice, and the second write finds the existing row.
                        if (mapping.SecurityLabel.Equals(issuer.IssuerName))
                        {
                            issuer.ClaimTypeMappings.Add(mapping);
                            mapping.Issuer = issuer;
                            foundIssuer = true;
                        }
                    }

                    // A mapping that matched no issuer is traced and put on the unmapped list; it
                    // is never written to the database.
                    if (!foundIssuer)
                    {
                        SC_Trace.Write("Claim type not mapped: " + mapping.ID + ", Label: " + mapping.SecurityLabel);
                        unmappedClaims.Add(mapping);
                    }
                }
                return issuers;
            }
            else
            {
                unmappedClaims = new List<ClaimTypeMapping>();
                return null;
            }
        }

        /// <summary>
        /// Sets Uri and UseForLogin to true on the row with this thumbprint and issuer name; Issuer
        /// is set to the value it already has. When no row matches, nothing changes and no error is
        /// raised.
        /// </summary>
        private static void UpdateIssuer(SqlConnection sqlConnection, Issuer realmIssuer)
        {
            Dictionary<string, object> sqlParameters= new Dictionary<string, object>();
            StringBuilder sqlText = new StringBuilder();
            SC_Trace.Write("Update issuer: {0}", realmIssuer.IssuerName);
            SC_Trace.Write("Update Uri: {0}", realmIssuer.Uri);
            sqlText.AppendLine("UPDATE [Identity].[ClaimIssuer] ");
            sqlText.AppendLine("SET [Issuer] = @Issuer");
            sqlText.AppendLine(",[Uri] = @Uri");
            sqlText.AppendLine(",[UseForLogin] = @UseForLogin");
            sqlText.AppendLine("WHERE Thumbprint = @Thumbprint");
            sqlText.AppendLine("AND Issuer = @Issuer");

            sqlParameters.Add("@Issuer",realmIssuer.IssuerName);
            sqlParameters.Add("@Uri", realmIssuer.Uri);
            sqlParameters.Add("@UseForLogin", true);
            sqlParameters.Add("@Thumbprint", realmIssuer.Thumbprint);
            ExecuteWithScalar(sqlConnection, sqlText.ToString(), sqlParameters, CommandType.Text);
        }
        #endregion

    }
}
