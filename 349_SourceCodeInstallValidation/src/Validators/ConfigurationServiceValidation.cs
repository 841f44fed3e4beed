/*
 * Checks during install that the configuration service's SQL Server connection string can open a
 * connection. If a connection only opens after adding TrustServerCertificate and/or Encrypt, it
 * records those keywords in the shared AdditionalConnectionStringParameters setting. Tokenize must
 * run first, because it loads the string into _connectionString from the variable store or from
 * the host server config file. Validate reads which of the two keywords the string already turns
 * on, tests it through TestConnectionStringForConfigService, and on failure adds the missing
 * keywords and retests. Only after a successful retest does it call
 * FixConnectionStringWithAddedParams, passing the original flags so that method knows which
 * keywords were added.
 */
using Microsoft.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using System;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class ConfigurationServiceValidation : IValidator
    {
        #region Constants
        /// <summary>
        /// Exact keyword text written into the additional-parameter setting. It is compared in
        /// lowercase against the lowercased setting to avoid a duplicate, but checked
        /// case-sensitively after being written.
        /// </summary>
        private readonly string trustServerCertAddParam = "TrustServerCertificate=True";
        /// <summary>
        /// Encrypt counterpart of the constant above, handled the same way.
        /// </summary>
        private readonly string encryptAddParam = "Encrypt=True";
        #endregion

        #region Variables
        /// <summary>
        /// Filled by Tokenize and read by Validate. Validate replaces it with the version carrying
        /// the added keywords, so the change stays on the instance even when the retest then fails.
        /// </summary>
        string _connectionString { get; set; }
        #endregion

        #region Properties
        #region Label
        public string Label { get; set; } = "Configuration Service Validation";
        #endregion
        #region MessageOnly
        public bool MessageOnly { get; set; } = true;
        #endregion
        #region Condition
        public string Condition { get; set; }
        #endregion
        #region ExtraMessage
        public string ExtraMessage { get; set; }
        #endregion
        #region InputType
        public ValidatorType InputType { get; set; }
        #endregion
        #region Message
        public string Message { get; set; }
        #endregion
        #region OutputVariable
        public string OutputVariable { get; set; }
        #endregion
        #endregion
        /// <summary>
        ///		Validation constructor
        /// </summary>
        public ConfigurationServiceValidation()
        {
            // Sets the validator up as message-type with MessageOnly on. Message holds text
            // describing a failed validation.
            InputType = ValidatorType.Message;
            MessageOnly = true;
            Message = "Unable to validate connectionstring for configuration service.  Use the SQLExrtaParameterTest utility to determine what parameters additionally must be added in the product.config.";
        }
        #region Public Methods
        #region Commit
        /// <summary>
        ///		Commit method
        /// </summary>
        public void Commit()
        {
        }
        #endregion
        #region Tokenize
        /// <summary>
        ///     Convert atoms into real values.
        /// </summary>
        public void Tokenize()
        {
            // The store variable takes precedence. The config file is read only when the variable
            // is null or empty and the configuration config file exists.
            _connectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            if (string.IsNullOrEmpty(_connectionString) && Windows.DefaultFolderPaths.ConfigurationConfigExists())
            {
                _connectionString = Windows.DefaultFolderPaths.GetHostServerConnectionString();
            }
            // Fails early so Validate never parses a missing string. The exception names the
            // field, not the store variable.
            if (String.IsNullOrEmpty(_connectionString))
            {
                throw new ArgumentException(String.Format("Required parameter not set: {0}", nameof(_connectionString)));
            }
        }
        #endregion
        #region Validate
        /// <summary>
        /// Attempts to read SQL version from database.
        /// 
        /// Configuration Service connection string can possibly require Encrypt and TrustServerCertificate parameters.
        /// Validation attemps to test connection and find out wherere it requires these parameters and adds them to 
        /// product.config if needed
        /// </summary>
        public bool Validate()
        {
            // The flags come from the builder's parsed values, so they reflect what each keyword
            // evaluates to, not just whether it is spelled out. For example, a string with
            // Encrypt=False leaves containsEncryptParam false and is handled as if Encrypt were
            // missing.
            SqlConnectionStringBuilder selfMadeBuilder = new SqlConnectionStringBuilder(_connectionString);
            bool containsTrustServerCertificateParam = false;
            bool containsEncryptParam = false;
            bool currentDBExists = false;
            bool customTestSuccess = false;
            
            Log.Write("Start.");

            if (selfMadeBuilder.TrustServerCertificate)
            {
                Log.Write("Connection String contains TrustServerCertificate parameter");
                containsTrustServerCertificateParam = true;
            }
            if (selfMadeBuilder.Encrypt)
            {
                Log.Write("Connection String contains Encrypt parameter");
                containsEncryptParam = true;
            }

            // currentDBExists decides where TestConnectionStringForConfigService starts. With true
            // it first tries the string as given; with false it starts from the version without
            // Initial Catalog.
            if (DBQuery.TestConnection(_connectionString, false))
            {
                Log.Write("Current Database exists");
                currentDBExists = true;
            }

            customTestSuccess = TestConnectionStringForConfigService(_connectionString, currentDBExists);

            // Each of the four flag combinations passes when the first test succeeded. The flags
            // only choose the log line, and nothing is written to the additional-parameter setting
            // on these paths.
            if (containsTrustServerCertificateParam && containsEncryptParam && customTestSuccess)
            {
                Log.Write("Configuration Service Validation succeeded with connection string containing the needed additional parameters");
                return true;
            }
            else if (!containsTrustServerCertificateParam && containsEncryptParam && customTestSuccess)
            {
                Log.Write("Configuration Service Validation succeeded with connection string containing the Encrypt parameter");
                return true;
            }
            else if (containsTrustServerCertificateParam && !containsEncryptParam && customTestSuccess)
            {
                Log.Write("Configuration Service Validation succeeded with connection string containing the TrustServerCertificate parameter");
                return true;
            }
            else if (!containsTrustServerCertificateParam && !containsEncryptParam && customTestSuccess)
            {
                Log.Write("Configuration Service Validation succeeded without additional parameters");
                return true;
            }
            else if (!customTestSuccess)
            {
                if (!containsTrustServerCertificateParam && containsEncryptParam)
                {
                    Log.Write("Connection String testing failed without needed TrustServerCertificate parameter and containing the Encrypt parameter, fixing connection string and retrying");
                    // Only TrustServerCertificate is added because Encrypt is already on. From
                    // here on _connectionString keeps the modified value.
                    _connectionString = DBQuery.GetConnectionStringWithTrustServerCertificate(_connectionString);
                    bool IsConnectionStringSuccessful = TestConnectionStringForConfigService(_connectionString, currentDBExists);
                    if (IsConnectionStringSuccessful)
                    {
                        // The original flags are passed, not updated ones, so the method can tell
                        // which keyword was added. Validate returns true whether or not the
                        // setting could be updated, because the retest already succeeded.
                        if (FixConnectionStringWithAddedParams(containsTrustServerCertificateParam, containsEncryptParam))
                        {
                            Log.Write("Configuration Service Validation succeeded with both added additional parameters");
                            return true;
                        }
                        else
                        {
                            Log.Write("Configuration Service Validation succeeded without additional parameters");
                            return true;
                        }
                    }
                    else if (!IsConnectionStringSuccessful)
                    {
                        // The retest with the added keyword failed, so validation fails while
                        // _connectionString still holds the modified string.
                        Log.Write("Connection string was unsuccessful for configuration service test with both additional parameter");
                        return false;
                    }
                }
                else if (containsTrustServerCertificateParam && !containsEncryptParam)
                {
                    Log.Write("Connection String testing failed without needed Encrypt parameter and containing the TrustServerCertificate parameter, fixing connection string and retrying");
                    // Mirrors the branch above with the roles swapped: Encrypt is added because
                    // TrustServerCertificate was already on.
                    _connectionString = DBQuery.GetConnectionStringWithEncrypt(_connectionString);
                    bool IsConnectionStringSuccessful = TestConnectionStringForConfigService(_connectionString, currentDBExists);
                    if (IsConnectionStringSuccessful)
                    {
                        if (FixConnectionStringWithAddedParams(containsTrustServerCertificateParam, containsEncryptParam))
                        {
                            Log.Write("Configuration Service Validation succeeded with both added additional parameters");
                            return true;
                        }
                        else
                        {
                            Log.Write("Configuration Service Validation succeeded without additional parameters");
                            return true;
                        }
                    }
                    else if (!IsConnectionStringSuccessful)
                    {
                        Log.Write("Connection string was unsuccessful for configuration service test with both additional parameter");
                        return false;
                    }
                }
                else if (!containsTrustServerCertificateParam && !containsEncryptParam)
                {
                    Log.Write("Connection String testing failed without needed additional parameters, fixing connection string and retrying");
                    // Both keywords are added before a single retest, so a server that needed only
                    // one of them still gets both recorded.
                    _connectionString = DBQuery.GetConnectionStringWithTrustServerCertificate(_connectionString);
                    _connectionString = DBQuery.GetConnectionStringWithEncrypt(_connectionString);
                    bool IsConnectionStringSuccessful = TestConnectionStringForConfigService(_connectionString, currentDBExists);
                    if (IsConnectionStringSuccessful)
                    {
                        if (FixConnectionStringWithAddedParams(containsTrustServerCertificateParam, containsEncryptParam))
                        {
                            Log.Write("Configuration Service Validation succeeded with both added additional parameters");
                            return true;
                        }
                        else
                        {
                            Log.Write("Configuration Service Validation succeeded without additional parameters");
                            return true;
                        }
                    }
                    else if (!IsConnectionStringSuccessful)
                    {
                        Log.Write("Connection string was unsuccessful for configuration service test with both additional parameter");
                        return false;
                    }
                }
            }
            // Reached when the first test failed and no retry branch applied, which is when both
            // keywords were already on.
            Log.Write("Connection string was unsuccessful for configuration service test");
            return false;
        }
        #endregion
        #endregion
        #region Private methods
        /// <summary>
        /// Tests that connection is successful to databse when using the configuration service connection string
        /// </summary>
        private bool TestConnectionStringForConfigService(string connString, bool currentDBExists)
        {
            // Tries up to three connection strings, each derived from the one before. The first is
            // the string as given (only when currentDBExists), the second drops Initial Catalog,
            // and the third is the master-database string built from the catalog-less one. The
            // first that opens returns true. connString is a local variable, so these rewritten
            // strings never reach _connectionString.
            if (currentDBExists)
            {
                try
                {
                    using (var conn = new SqlConnection(connString))
                    {
                        // Opening the connection is the whole test, and no query runs. The using
                        // block disposes the connection even though Close is also called.
                        conn.Open();
                        Log.Write("Connection was successful with current connectionstring for configuration service");
                        conn.Close();
                        return true;
                    }
                }
                catch
                {
                    // The earlier exception is discarded without logging, so a later success hides
                    // why the full string failed.
                    try
                    {
                        // Drops the named catalog so that a failure tied to that catalog does not
                        // fail the whole test.
                        connString = DBQuery.GetConnectionStringWithNoCatalog(connString);
                        Log.Write("Testing connection without Initial Catalog");
                        using (var conn = new SqlConnection(connString))
                        {
                            conn.Open();
                            Log.Write("Connection was successful with no Intial Catalog for configuration service");
                            conn.Close();
                            return true;
                        }
                    }
                    catch
                    {
                        try
                        {
                            // Built from the catalog-less string produced just above, not from the
                            // caller's original string.
                            connString = DBQuery.GetMasterConnectionString(connString);
                            
                            Log.Write("Testing connection with master database");
                            using (var conn = new SqlConnection(connString))
                            {
                                conn.Open();
                                Log.Write("Connection was successful with master database for configuration service");
                                conn.Close();
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this last attempt's exception message reaches the log; the
                            // earlier failures leave no trace.
                            Log.Write("Configuration Service connection string test expception: " + ex.Message);
                            return false;
                        }
                    }
                }
            }
            else if (!currentDBExists)
            {
                try
                {
                    // When currentDBExists is false the named catalog is skipped from the start,
                    // so this path makes at most two attempts.
                    connString = DBQuery.GetConnectionStringWithNoCatalog(connString);
                    Log.Write("Testing connection without Initial Catalog");
                    using (var conn = new SqlConnection(connString))
                    {
                        conn.Open();
                        Log.Write("Connection was successful with no Intial Catalog for configuration service");
                        conn.Close();
                        return true;
                    }
                }
                catch
                {
                    try
                    {
                        connString = DBQuery.GetMasterConnectionString(connString);
                        
                        Log.Write("Testing connection with master database");
                        using (var conn = new SqlConnection(connString))
                        {
                            conn.Open();
                            Log.Write("Connection was successful with master database for configuration service");
                            conn.Close();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Configuration Service connection string test expception: " + ex.Message);
                        return false;
                    }
                }
            }
            Log.Write("No testing for configuration service connection string was done");
            return false;
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Records the added keywords in the static
        /// AdditionalConnectionStringParameters.additionalConnectionStringParameters value. The
        /// flags are Validate's original ones, so a false flag means that keyword was added to the
        /// connection string. In the handled cases it returns true when the needed keywords are in
        /// the setting afterwards.
        /// </summary>
        internal bool FixConnectionStringWithAddedParams(bool ContainsTrustServerCertificateParam, bool ContainsEncryptParam)
        {
            bool IsEmpty = false;
            string addParams = string.Empty;
            // A null or empty setting is left untouched and returns false. Validate still reports
            // success in that case.
            if (!string.IsNullOrEmpty(AdditionalConnectionStringParameters.additionalConnectionStringParameters))
            {
                addParams = AdditionalConnectionStringParameters.additionalConnectionStringParameters.ToLower();
                // A value containing the word empty in any case, such as Empty, counts as a
                // placeholder and is replaced whole rather than appended to. The lowercase copy is
                // used only for comparisons; appends build on the original text.
                IsEmpty = addParams.Contains("empty");
            }
            else 
            {
                Log.Write("AdditionalConnectionStringParameters from product.config is either set to null or empty string");
                return false;
            }

            // Nothing was added to the connection string, so the placeholder is left as it is.
            if (ContainsTrustServerCertificateParam && ContainsEncryptParam && IsEmpty)
            {
                Log.Write("ConnectionString already contains needed TrustServerCertificate parameter");
                return true;
            }
            else if (!ContainsTrustServerCertificateParam && ContainsEncryptParam && IsEmpty)
            {
                // The placeholder is replaced, not joined, so the setting becomes exactly
                // TrustServerCertificate=True.
                AdditionalConnectionStringParameters.additionalConnectionStringParameters = trustServerCertAddParam;
                if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(trustServerCertAddParam))
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed TrustServerCertificate parameter added succesfully");
                    return true;
                }
                else
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed TrustServerCertificate parameter added unsuccesfully");
                    return false;
                }
            }
            else if (!ContainsTrustServerCertificateParam && ContainsEncryptParam && !IsEmpty)
            {
                // Case-insensitive duplicate check: a setting holding trustservercertificate=true
                // already counts. In that case nothing is written and the method ends at the final
                // return false.
                bool trustServerCertificateParamAlreadyExists = addParams.Contains(trustServerCertAddParam.ToLower());
                if (trustServerCertificateParamAlreadyExists)
                {
                    Log.Write("AdditionalConnectionStringParameters from product.config already contains needed TrustServerCertificate parameter");
                }
                else if (!trustServerCertificateParamAlreadyExists)
                {
                    // Appended with a semicolon separator. For example, Connect Timeout=30 becomes
                    // Connect Timeout=30;TrustServerCertificate=True.
                    AdditionalConnectionStringParameters.additionalConnectionStringParameters = AdditionalConnectionStringParameters.additionalConnectionStringParameters + ";" + trustServerCertAddParam;
                    if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(trustServerCertAddParam))
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Needed TrustServerCertificate parameter added succesfully");
                        return true;
                    }
                    else
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Needed TrustServerCertificate parameter added unsuccesfully");
                        return false;
                    }
                }
            }
            else if (ContainsTrustServerCertificateParam && !ContainsEncryptParam && IsEmpty)
            {
                // The placeholder is replaced, so the setting becomes exactly Encrypt=True.
                AdditionalConnectionStringParameters.additionalConnectionStringParameters = encryptAddParam;
                if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(encryptAddParam))
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed Encrypt parameter added succesfully");
                    return true;
                }
                else
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed Encrypt parameter added unsuccesfully");
                    return false;
                }
            }
            else if (ContainsTrustServerCertificateParam && !ContainsEncryptParam && !IsEmpty)
            {
                // Same case-insensitive duplicate check for Encrypt; when it is already listed
                // nothing is written and the method returns false at the end.
                bool EncryptParamAlreadyExists = addParams.Contains(encryptAddParam.ToLower());
                if (EncryptParamAlreadyExists)
                {
                    Log.Write("AdditionalConnectionStringParameters from product.config already contains needed Encrypt parameter");
                }
                else if (!EncryptParamAlreadyExists)
                {
                    // For example, Connect Timeout=30 becomes Connect Timeout=30;Encrypt=True.
                    AdditionalConnectionStringParameters.additionalConnectionStringParameters = AdditionalConnectionStringParameters.additionalConnectionStringParameters + ";" + encryptAddParam;
                    if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(encryptAddParam))
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Needed Encrypt parameter added succesfully");
                        return true;
                    }
                    else
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Needed Encrypt parameter added unsuccesfully");
                        return false;
                    }
                }
            }
            else if (!ContainsTrustServerCertificateParam && !ContainsEncryptParam && IsEmpty)
            {
                // Both keywords replace the placeholder, giving
                // TrustServerCertificate=True;Encrypt=True.
                AdditionalConnectionStringParameters.additionalConnectionStringParameters = trustServerCertAddParam + ";" + encryptAddParam;
                if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(trustServerCertAddParam) && AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(encryptAddParam))
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed additional parameters added succesfully");
                    return true;
                }
                else
                {
                    Log.Write("Additional Parameters was empty");
                    Log.Write("Needed additional parameters added succesfully");
                    return false;
                }
            }
            else if (!ContainsTrustServerCertificateParam && !ContainsEncryptParam && !IsEmpty)
            {
                // Each keyword is checked on its own. When exactly one is already listed, neither
                // inner branch matches, nothing is written and the method returns false at the
                // end.
                bool trustServerCertificateParamAlreadyExists = addParams.Contains(trustServerCertAddParam.ToLower());
                bool EncryptParamAlreadyExists = addParams.Contains(encryptAddParam.ToLower());
                if (trustServerCertificateParamAlreadyExists && EncryptParamAlreadyExists)
                {
                    Log.Write("AdditionalConnectionStringParameters from product.config already contains needed additional parameters");
                    return true;
                }
                else if (!trustServerCertificateParamAlreadyExists && !EncryptParamAlreadyExists)
                {
                    // Both are appended in one step. For example, Connect Timeout=30 becomes
                    // Connect Timeout=30;TrustServerCertificate=True;Encrypt=True.
                    AdditionalConnectionStringParameters.additionalConnectionStringParameters = AdditionalConnectionStringParameters.additionalConnectionStringParameters + ";" + trustServerCertAddParam + ";" + encryptAddParam;
                    if (AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(trustServerCertAddParam) && AdditionalConnectionStringParameters.additionalConnectionStringParameters.Contains(encryptAddParam))
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Additional Parameters added succesfully");
                        return true;
                    }
                    else
                    {
                        Log.Write("Additional Parameters was not empty");
                        Log.Write("Additional Parameters added unsuccesfully");
                        return false;
                    }
                }
            }
            // Reached in three cases: a single needed keyword was already listed, exactly one of
            // two needed keywords was listed, or both flags were true without the placeholder.
            return false;
        }
        #endregion
    }
}
