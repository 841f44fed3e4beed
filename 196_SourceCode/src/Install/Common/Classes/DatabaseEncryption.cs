/*
 * Decrypts or re-encrypts every stored secret in five tables (OAuth app-only tokens, OAuth access
 * tokens, OAuth refresh tokens, cached credential passwords and claims XML, and service instance
 * passwords) inside a transaction the caller owns. GetEncryptionInfo must run first on the same
 * instance. It reads the certificate thumbprint, the IKM and the per-context salts from the
 * database, and fills _protectors with one symmetric protector per context GUID. Encrypt64 and
 * Decrypt64 look up those protectors. Each table routine reads all rows under a table lock into
 * memory and then writes each transformed value back. Any encrypt or decrypt failure is logged and
 * rethrown, so the caller's transaction can be rolled back as a whole.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography.X509Certificates;


namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Provides methods to encrypt and decrypt sensitive values stored in the database.
    /// </summary>
    public class DatabaseEncryption
    {
        /// <summary>
        /// Turns every stored secret back into plain text, one table at a time on the caller's
        /// transaction; GetEncryptionInfo must already have filled _protectors, or the first
        /// Decrypt64 call throws KeyNotFoundException.
        /// </summary>
        public void DecryptData(SqlTransaction sqlTxn)
        {
            // The table order matches EncryptData, so a partial failure in either direction stops
            // at the same table for the caller to roll back.
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, true);
            Do_Authorization_OAuthToken(sqlTxn, true);
            Do_Authorization_OAuthIdentity(sqlTxn, true);
            Do_HostServer_SecurityCredentialCache(sqlTxn, true);
            Do_SmartBroker_ServiceInstance(sqlTxn, true);
        }

        /// <summary>
        /// Mirror of DecryptData: each table routine is called with decrypt = false, so every
        /// non-empty value is replaced by a salted base64 ciphertext from Encrypt64.
        /// </summary>
        public void EncryptData(SqlTransaction sqlTxn)
        {
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, false);
            Do_Authorization_OAuthToken(sqlTxn, false);
            Do_Authorization_OAuthIdentity(sqlTxn, false);
            Do_HostServer_SecurityCredentialCache(sqlTxn, false);
            Do_SmartBroker_ServiceInstance(sqlTxn, false);
        }

        /// <summary>
        /// Loads key material through a stored procedure that must return two result sets: first
        /// one row with Thumbprint and IKM, then rows of Context and Salt. For each context it
        /// derives a SymmetricProtector and stores it in _protectors.
        /// </summary>
        public void GetEncryptionInfo(SqlTransaction sqlTxn)
        {
            // The command joins the caller's transaction, because SqlClient requires every command
            // on a connection with an open transaction to be enlisted in it.
            using (SqlCommand cmd = new SqlCommand("[HostServer].[GetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.StoredProcedure
            })
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // An empty first result set means no certificate has been registered, so
                    // nothing could ever be derived.
                    if (!dr.HasRows || !dr.Read())
                    {
                        throw new InvalidOperationException("Database is not configured for asymmetric encryption");
                    }

                    // Columns are looked up by name, so the stored procedure may return them in
                    // any order.
                    SqlString thumbprint = dr.GetSqlString(dr.GetOrdinal("Thumbprint"));
                    SqlBytes ikm = dr.GetSqlBytes(dr.GetOrdinal("IKM"));
                    // Both values feed every key derivation, so a null in either makes all
                    // protectors impossible and the method stops before touching _protectors.
                    if (thumbprint.IsNull || ikm.IsNull)
                    {
                        throw new InvalidOperationException("Database has invalid Thumbprint or IKM");
                    }

                    // NextResult moves to the second result set; its absence means no salts exist
                    // for any context.
                    if (!dr.NextResult())
                    {
                        throw new InvalidOperationException("Database is not configured for symmetric encryption");
                    }
                    
                    // The decryptor comes from the LocalMachine\My certificate store using the
                    // thumbprint the database recorded; the certificate must be installed there,
                    // and it is disposed once all contexts are derived.
                    using (var decryptor = AsymmetricProtector.CreateDecryptor(thumbprint.Value, StoreName.My, StoreLocation.LocalMachine))
                    {
                        int ordContext = dr.GetOrdinal("Context");
                        int ordSalt = dr.GetOrdinal("Salt");
                        // Rows with a null Context or Salt are skipped, so that context gets no
                        // protector and any later Encrypt64 or Decrypt64 call for it throws
                        // KeyNotFoundException.
                        while (dr.Read())
                        {
                            SqlGuid guid = dr.GetSqlGuid(ordContext);
                            SqlBytes salt = dr.GetSqlBytes(ordSalt);
                            if (!guid.IsNull &&
                                !salt.IsNull)
                            {
                                // The derivation takes the shared IKM, the certificate decryptor,
                                // the context GUID's 16 bytes and the row's salt, so each context
                                // gets its own key. A repeated Context overwrites the earlier
                                // entry.
                                _protectors[guid.Value] = SymmetricProtector.Derive(ikm.Value, decryptor, guid.Value.ToByteArray(), salt.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new random master key, encrypts it with the certificate's public key and
        /// stores it with the thumbprint through a stored procedure. _protectors is left unchanged,
        /// so GetEncryptionInfo has to run afterwards before any values can be encrypted with the
        /// new key.
        /// </summary>
        public void SetEncryptionInfo(SqlTransaction sqlTxn, string thumbPrint)
        {
            // The generated password characters are serialized to raw bytes, and that byte form is
            // what gets encrypted. Each intermediate buffer is held in a BufferCleaner that is
            // disposed when the using block ends.
            using (var password = new BufferCleaner<char>(CryptoFactory.GeneratePasswordChars(30, 50, true, true, true, new[] { "!?+-_#@^.*" })))
            using (var rawmasterKey = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(password.Buffer)))
            using (var encryptor = AsymmetricProtector.CreateDecryptor(thumbPrint, StoreName.My, StoreLocation.LocalMachine))
            using (var encryptedMasterKey = new BufferCleaner<byte>(((IAsymmetricEncryptor)encryptor).Encrypt(rawmasterKey.Buffer)))
            using (SqlCommand cmd = new SqlCommand("[HostServer].[SetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.StoredProcedure
            })
            {
                cmd.Parameters.AddWithValue("Thumbprint", thumbPrint);
                // Only the encrypted form of the master key leaves this method; the raw bytes stay
                // in the disposed buffers.
                cmd.Parameters.AddWithValue("EncryptedMaster", encryptedMasterKey.Buffer);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keyed by encryption context GUID (OAuth, SingleSignOn, SmartObject). It is filled only
        /// by GetEncryptionInfo and read by Encrypt64 and Decrypt64.
        /// </summary>
        private readonly Dictionary<Guid, SymmetricProtector> _protectors = new Dictionary<Guid, SymmetricProtector>();
        /// <summary>
        /// Number of random salt bytes generated by Encrypt64 for each value, so two encryptions of
        /// the same text give different ciphertexts.
        /// </summary>
        const int SaltSize = 16;

        /// <summary>
        /// Reverses Encrypt64: parses the base64 SaltedItem into salt and ciphertext, verifies and
        /// decrypts with the context's protector, then deserializes the bytes back into characters.
        /// </summary>
        private string Decrypt64(string base64, Guid context)
        {
            // Throws KeyNotFoundException if GetEncryptionInfo did not derive a protector for this
            // context.
            var protector = _protectors[context];
            var item = SaltedItem.FromBase64(base64);
            // DecryptThenMac is expected to reject data whose MAC does not match; the table
            // routines log that exception and rethrow it.
            using (var raw = new BufferCleaner<byte>(protector.DecryptThenMac(item.Data, item.Salt)))
            using (var text = new BufferCleaner<char>(CryptoFactory.DeserializeCharsFromRaw(raw.Buffer)))
                return new string(text.Buffer);
        }

        /// <summary>
        /// Both directions use the same routine: read every ResourceID/AccessToken pair, transform
        /// non-empty tokens in the OAuth context, and write each row back by ResourceID.
        /// </summary>
        private void Do_Authorization_OAuthAppOnlyToken(SqlTransaction sqlTxn, bool decrypt)
        {
            SC_Trace.Write("Loading {0}", "[Authorization].[OAuthAppOnlyToken]");
            var values = new Dictionary<Guid, string>();
            // TABLOCK with UPDLOCK holds an update lock on the whole table for the rest of the
            // transaction, so no other session can change these rows between the read and the
            // updates below.
            using (SqlCommand cmd = new SqlCommand("SELECT [ResourceID], [AccessToken] FROM [Authorization].[OAuthAppOnlyToken] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.Text
            })
            {
                // All rows are buffered before any UPDATE runs, because a SqlConnection without
                // MARS cannot run a second command while this reader is open.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    int ordResourceID = dr.GetOrdinal("ResourceID");
                    int ordAccessToken = dr.GetOrdinal("AccessToken");
                    while (dr.Read())
                    {
                        SqlGuid guid = dr.GetSqlGuid(ordResourceID);
                        SqlString token = dr.GetSqlString(ordAccessToken);
                        if (!guid.IsNull &&
                            !token.IsNull)
                        {
                            // Rows with a null key or token are not collected and so are never
                            // updated; a repeated ResourceID keeps the last token read.
                            values[guid.Value] = token.Value;
                        }
                    }
                }
            }
            SC_Trace.Write("Found {0} rows", values.Count);
            if (values.Count > 0)
            {
                SC_Trace.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthAppOnlyToken]");
                foreach (var item in values)
                {
                    string token = item.Value;
                    // Empty tokens skip the transform but still reach the UPDATE below, which
                    // writes the same empty value back.
                    if (!string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            token = decrypt ? Decrypt64(token, context) : Encrypt64(token, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            // Rethrowing stops the whole run on the first bad value, leaving rows
                            // already updated in this transaction for the caller to commit or roll
                            // back.
                            throw;
                        }
                    }
                    // One UPDATE per row, parameterized on the ResourceID collected above.
                    using (SqlCommand cmd = new SqlCommand("UPDATE [Authorization].[OAuthAppOnlyToken] SET [AccessToken] = @token WHERE [ResourceID] = @rid;", sqlTxn.Connection, sqlTxn)
                    {
                        CommandType = CommandType.Text
                    })
                    {
                        cmd.Parameters.AddWithValue("@rid", item.Key);
                        cmd.Parameters.AddWithValue("@token", token);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Same read, transform and write pattern as the other table routines, for refresh tokens
        /// keyed by the pair (ResourceID, PrimaryCredentialID).
        /// </summary>
        private void Do_Authorization_OAuthIdentity(SqlTransaction sqlTxn, bool decrypt)
        {
            SC_Trace.Write("Loading {0}", "[Authorization].[OAuthIdentity]");
            // The dictionary key is the pair of GUIDs, so both parts must match in the UPDATE's
            // WHERE clause.
            var values = new Dictionary<KeyValuePair<Guid, Guid>, string>();
            using (SqlCommand cmd = new SqlCommand("SELECT [ResourceID], [PrimaryCredentialID], [RefreshToken] FROM [Authorization].[OAuthIdentity] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.Text
            })
            {
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    int ordResourceID = dr.GetOrdinal("ResourceID");
                    int ordPrimaryCredentialID = dr.GetOrdinal("PrimaryCredentialID");
                    int ordRefreshToken = dr.GetOrdinal("RefreshToken");
                    while (dr.Read())
                    {
                        SqlGuid resourceID = dr.GetSqlGuid(ordResourceID);
                        SqlGuid credentialID = dr.GetSqlGuid(ordPrimaryCredentialID);
                        SqlString refreshToken = dr.GetSqlString(ordRefreshToken);
                        if (!resourceID.IsNull &&
                            !credentialID.IsNull &&
                            !refreshToken.IsNull)
                        {
                            var id = new KeyValuePair<Guid, Guid>(resourceID.Value, credentialID.Value);
                            values[id] = refreshToken.Value;
                        }
                    }
                }
            }

            SC_Trace.Write("Found {0} rows", values.Count);
            if (values.Count > 0)
            {
                SC_Trace.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthIdentity]");
                foreach (var item in values)
                {
                    string token = item.Value;
                    // Unlike the app-only token table, rows with an empty token are not updated at
                    // all here.
                    if (!string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            token = decrypt ? Decrypt64(token, context) : Encrypt64(token, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                        // Key is ResourceID and Value is PrimaryCredentialID, matching @rid and
                        // @pid.
                        using (SqlCommand cmd = new SqlCommand("UPDATE [Authorization].[OAuthIdentity] SET [RefreshToken] = @token WHERE [ResourceID] = @rid AND [PrimaryCredentialID] = @pid;", sqlTxn.Connection, sqlTxn)
                        {
                            CommandType = CommandType.Text
                        })
                        {
                            cmd.Parameters.AddWithValue("@rid", item.Key.Key);
                            cmd.Parameters.AddWithValue("@pid", item.Key.Value);
                            cmd.Parameters.AddWithValue("@token", token);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Access tokens here are identified by the integer OAuthIdentityID together with the
        /// ResourceAudience string; both must be non-null for a row to be processed.
        /// </summary>
        private void Do_Authorization_OAuthToken(SqlTransaction sqlTxn, bool decrypt)
        {
            SC_Trace.Write("Loading {0}", "[Authorization].[OAuthToken]");
            var values = new Dictionary<KeyValuePair<int, string>, string>();
            using (SqlCommand cmd = new SqlCommand("SELECT [OAuthIdentityID], [ResourceAudience], [AccessToken] FROM [Authorization].[OAuthToken] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.Text
            })
            {
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    int ordOAuthIdentityID = dr.GetOrdinal("OAuthIdentityID");
                    int ordResourceAudience = dr.GetOrdinal("ResourceAudience");
                    int ordAccessToken = dr.GetOrdinal("AccessToken");
                    while (dr.Read())
                    {
                        SqlInt32 ID = dr.GetSqlInt32(ordOAuthIdentityID);
                        SqlString aud = dr.GetSqlString(ordResourceAudience);
                        SqlString token = dr.GetSqlString(ordAccessToken);
                        if (!ID.IsNull &&
                            !aud.IsNull &&
                            !token.IsNull)
                        {
                            // For example, identity 7 with audience "api" becomes the key (7,
                            // "api"), which is later bound to @oid and @aid.
                            var id = new KeyValuePair<int, string>(ID.Value, aud.Value);
                            values[id] = token.Value;
                        }
                    }
                }
            }
            SC_Trace.Write("Found {0} rows", values.Count);
            if (values.Count > 0)
            {
                SC_Trace.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthToken]");
                foreach (var item in values)
                {
                    string token = item.Value;
                    // Empty tokens are left untouched and produce no UPDATE.
                    if (!string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            token = decrypt ? Decrypt64(token, context) : Encrypt64(token, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                        using (SqlCommand cmd = new SqlCommand("UPDATE [Authorization].[OAuthToken] SET [AccessToken] = @token WHERE [OAuthIdentityID] = @oid AND [ResourceAudience] = @aid;", sqlTxn.Connection, sqlTxn)
                        {
                            CommandType = CommandType.Text
                        })
                        {
                            cmd.Parameters.AddWithValue("@oid", item.Key.Key);
                            cmd.Parameters.AddWithValue("@aid", item.Key.Value);
                            cmd.Parameters.AddWithValue("@token", token);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles two secret columns per cached credential, Password and ClaimsTokenXml, both in
        /// the SingleSignOn context, and writes both back in one UPDATE per CredentialID.
        /// </summary>
        private void Do_HostServer_SecurityCredentialCache(SqlTransaction sqlTxn, bool decrypt)
        {
            SC_Trace.Write("Loading {0}", "[HostServer].[SecurityCredentialCache]");
            // The value pairs Password (Key) with ClaimsTokenXml (Value, possibly null).
            var values = new Dictionary<Guid, KeyValuePair<string, string>>();
            using (SqlCommand cmd = new SqlCommand("SELECT [CredentialID], [Password], [ClaimsTokenXml] FROM [HostServer].[SecurityCredentialCache] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.Text
            })
            {
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    int ordCredentialID = dr.GetOrdinal("CredentialID");
                    int ordPassword = dr.GetOrdinal("Password");
                    int ordClaimsTokenXml = dr.GetOrdinal("ClaimsTokenXml");
                    while (dr.Read())
                    {
                        SqlGuid cid = dr.GetSqlGuid(ordCredentialID);
                        SqlString pass = dr.GetSqlString(ordPassword);
                        SqlString token = dr.GetSqlString(ordClaimsTokenXml);
                        // Rows whose Password is "0" and whose ClaimsTokenXml is null carry no
                        // secret, so they are not collected. A row with Password "0" but a claims
                        // token is still collected so that the token can be transformed.
                        if (!cid.IsNull &&
                            !(pass.Value == "0" && token.IsNull)) //OAuth-only is "Password" = "0" and "ClaimsTokenXml" is null
                        {
                            values[cid.Value] = new KeyValuePair<string, string>(pass.Value, token.IsNull ? null : token.Value);
                        }
                    }
                }
            }
            SC_Trace.Write("Found {0} rows", values.Count);
            if (values.Count > 0)
            {
                SC_Trace.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[HostServer].[SecurityCredentialCache]");
                foreach (var item in values)
                {
                    // One context covers both columns, so a single SingleSignOn protector must
                    // exist even when only one column holds data.
                    Guid context = EncryptionContextType.SingleSignOn;
                    string pass = item.Value.Key;
                    // The "0" marker is written back as it is, so it stays recognizable as an
                    // OAuth-only entry after encrypting or decrypting.
                    if (!string.IsNullOrEmpty(pass) &&
                        pass != "0") //OAuth only. Don't touch.
                    {
                        try
                        {
                            pass = decrypt ? Decrypt64(pass, context) : Encrypt64(pass, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                    }
                    string token = item.Value.Value;
                    // The claims token is transformed independently of the password; a null token
                    // stays null.
                    if (!string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            token = decrypt ? Decrypt64(token, context) : Encrypt64(token, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand("UPDATE [HostServer].[SecurityCredentialCache] SET [Password] = @password, [ClaimsTokenXml] = @token WHERE [CredentialID] = @cid;", sqlTxn.Connection, sqlTxn)
                    {
                        CommandType = CommandType.Text
                    })
                    {
                        cmd.Parameters.AddWithValue("@cid", item.Key);
                        cmd.Parameters.AddWithValue("@password", pass);
                        // A null passed to AddWithValue leaves the parameter without a value, and
                        // SQL Server then reports it as not supplied; DBNull.Value writes a real
                        // NULL instead.
                        cmd.Parameters.AddWithValue("@token", token ?? (object)DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Transforms the AuthenticationPassword of each service instance, keyed by its bigint ID,
        /// in the SmartObject context.
        /// </summary>
        private void Do_SmartBroker_ServiceInstance(SqlTransaction sqlTxn, bool decrypt)
        {
            SC_Trace.Write("Loading {0}", "[SmartBroker].[ServiceInstance]");
            var values = new Dictionary<long, string>();
            using (SqlCommand cmd = new SqlCommand("SELECT [ID], [AuthenticationPassword] FROM [SmartBroker].[ServiceInstance] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.Text
            })
            {
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    int ordID = dr.GetOrdinal("ID");
                    int ordAuthenticationPassword = dr.GetOrdinal("AuthenticationPassword");
                    while (dr.Read())
                    {
                        // The ID column is read as SqlInt64, so it must be a bigint column;
                        // GetSqlInt64 throws on another type.
                        SqlInt64 id = dr.GetSqlInt64(ordID);
                        SqlString pass = dr.GetSqlString(ordAuthenticationPassword);
                        if (!id.IsNull &&
                            !pass.IsNull)
                        {
                            values[id.Value] = pass.Value;
                        }
                    }
                }
            }
            SC_Trace.Write("Found {0} rows", values.Count);
            if (values.Count > 0)
            {
                SC_Trace.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[SmartBroker].[ServiceInstance]");
                foreach (var item in values)
                {
                    string pass = item.Value;
                    // Empty passwords are skipped entirely and produce no UPDATE.
                    if (!string.IsNullOrEmpty(pass))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.SmartObject;
                            pass = decrypt ? Decrypt64(pass, context) : Encrypt64(pass, context);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                        using (SqlCommand cmd = new SqlCommand("UPDATE [SmartBroker].[ServiceInstance] SET [AuthenticationPassword] = @password WHERE [ID] = @rid;", sqlTxn.Connection, sqlTxn)
                        {
                            CommandType = CommandType.Text
                        })
                        {
                            cmd.Parameters.AddWithValue("@rid", item.Key);
                            cmd.Parameters.AddWithValue("@password", pass);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the text to bytes, encrypts and MACs it with the context's protector under a
        /// fresh 16-byte random salt, and wraps ciphertext and salt in a "Version1" SaltedItem
        /// encoded as base64. Decrypt64 reads exactly this format.
        /// </summary>
        private string Encrypt64(string clear, Guid context)
        {
            var protector = _protectors[context];
            // CryptoRandom draws a new salt for every call; the salt is stored inside the
            // SaltedItem, so Decrypt64 needs nothing beyond the output string and the context.
            using (var raw = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(clear)))
            using (var salt = new BufferCleaner<byte>(CryptoRandom.Default.NextBytes(SaltSize)))
            using (var raw2 = new BufferCleaner<byte>(protector.EncryptThenMac(raw.Buffer, salt.Buffer)))
                return new SaltedItem("Version1", raw2.Buffer, salt.Buffer).ToBase64();
        }
    }
}
