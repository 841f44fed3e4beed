/*
 * Finds, validates and counts product licenses during an install by calling a separately shipped
 * licensing assembly through reflection and by reading the [LicenseKeys] table of a host server
 * database. Each instance loads that assembly and gets the current machine key in its constructor.
 * The validation methods then read LicenseKey, User, Password or MachineKey, call a non-public
 * static method on the validator type, and copy the returned license object's properties into the
 * Licensed* properties and expiry fields. The static helpers read rows from the database, build a
 * fresh instance for each row, fill in the row's keys and read the results back.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.IO;
using SourceCode.Install.Logging;
using System.Data;
using System.Collections.Generic;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Licensing
{
	/// <summary>
	/// Holds one license key together with the machine key and credentials it is checked against,
	/// plus the details of the last license the validator returned.
	/// </summary>
	public class Licensing
	{
		
		//---------------------------------------------------------------------------
		public Licensing(string sPath)
		{
			// Load throws when the licensing assembly or its validator cannot be loaded or called,
			// so construction fails rather than leaving an instance without an assembly.
			Load(sPath);
		}

		//---------------------------------------------------------------------------
		static string _machineId;
		/// <summary>
		/// Computed once and cached in _machineId; because the check is IsNullOrEmpty, an empty key
		/// from the validator causes the lookup to be repeated on the next read.
		/// </summary>
		public static string MachineID
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(_machineId))
					{
						// Builds a throwaway instance only to read the key that the constructor's
						// Load call produced for this path.
						_machineId = new Licensing("DORVEREN").MachineKey;
					}
				}
				catch (Exception)
				{
                    // On any failure a random GUID is cached in its place, so every later read in
                    // this process returns that same GUID and the lookup is not retried.
                    _machineId = Guid.NewGuid().ToString();
				}

				return _machineId;
			}
		}

		/// <summary>
		/// Set by Load to the current machine's key; the static helpers overwrite it with a
		/// database row's key before validating.
		/// </summary>
		public string MachineKey {get;set;}
		/// <summary>
		/// Not set by Load; callers must assign it before calling any of the validation methods.
		/// </summary>
		public string LicenseKey {get;set;}
		public string User {get;set;}
		public string Password {get;set;}
		public int Seats {get;set;}
		public string Path {get;set;}

		bool _expires;
		/// <summary>
		/// Only filled in by the validation methods; it stays false until one of them succeeds.
		/// </summary>
		public bool Expires 
		{
			get { return _expires; }
		}

		/// <summary>
		/// Stays DateTime.MinValue until a validation succeeds, and is only meaningful when Expires
		/// is true.
		/// </summary>
		public DateTime ExpiryDate { get; private set; }

		public string LicensedMode { get; private set; }

		public int LicensedProcessors { get; private set; }

		public string LicensedProduct { get; private set; }

		public string LicensedTo { get; private set; }

		public string LicensedType { get; private set; }

		public int LicensedUsers { get; private set; }

		/// <summary>
		/// Set once by Load and reused by every instance method, which is why none of them can be
		/// called before construction has finished.
		/// </summary>
		Assembly _assembly;

		//---------------------------------------------------------------------------
		internal static string GetMachineKey(string connectionString, string licenseKey, string port)
		{
			// Returns the machine code stored for a license key and port, or an empty string when
			// no row matches or the query fails, because GetValue swallows errors.
			Log.Write("Get machine key for license key: {0} port: {1}", licenseKey, port);
			
			// UPPER on both sides makes the key match case-insensitive, while the port must match
			// exactly.
			string script = "SELECT [MachineCode] FROM [LicenseKeys] WHERE UPPER([LicenseKey]) = UPPER(@licenseKey) AND [HostPort] = @port";

			return GetValue(connectionString, script,
				new SqlParameter("@licenseKey", licenseKey ?? string.Empty),
				new SqlParameter("@port", port ?? string.Empty));
		}

		//---------------------------------------------------------------------------
		public static string GetLicenseKey(string connectionstring, string machinekey, string port)
		{
			// Looks up by machine code first and, only when that returns empty, by this computer's
			// name; either lookup returns the first matching row.
			Log.Write("Get license key for machine key: {0} port: {1}", machinekey, port);
            
			string query = "SELECT [LicenseKey] FROM [LicenseKeys] WHERE UPPER([MachineCode]) = UPPER(@machineKey) AND [HostPort] = @port";
            
			string result = GetValue(connectionstring, query,
				new SqlParameter("@machineKey", machinekey ?? string.Empty),
				new SqlParameter("@port", port ?? string.Empty));

			// An empty result may mean either no matching row or a database error, and both lead
			// to the host-name lookup.
			if (string.IsNullOrEmpty(result))
			{
				Log.Write("Could not get valid key, attempt to get key by machine name");

				// Environment.MachineName is compared through UPPER, so a HostName stored in any
				// case matches.
				query = "SELECT [LicenseKey] FROM [LicenseKeys] WHERE UPPER([HostName]) = UPPER(@hostName) AND [HostPort] = @port";

				result = GetValue(connectionstring, query,
					new SqlParameter("@hostName", Environment.MachineName),
					new SqlParameter("@port", port ?? string.Empty));
			}

			return result;
		}

		//---------------------------------------------------------------------------
		private static string GetValue(string connectionstring, string script, params SqlParameter[] parameters)
		{
			// Runs a parameterised query and returns the first column of the first row as text; it
			// returns string.Empty when there are no rows or when any exception occurs.
			Log.WriteIndent("Start get license value");
			string licenseKey = string.Empty;
			
			Log.Write("Connection string: {0}", MaskConnectionString(connectionstring));
			Log.Write("Script: {0}", script);

			try
			{
				using (SqlConnection connection = new SqlConnection(connectionstring))
				{
					connection.Open();
					
					SqlCommand command = connection.CreateCommand();
					
					command.Connection = connection;
					
					command.CommandText = script;

					command.Parameters.AddRange(parameters);
					
					SqlDataReader reader = command.ExecuteReader();
					
					// Only the first row is read; the break ignores any further rows, so
					// duplicates in the table are not detected.
					while (reader.Read())
					{
						// A NULL column reads as DBNull, and DBNull.ToString() gives an empty
						// string.
						licenseKey = reader[0].ToString();
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is only logged, so callers see the same empty string they would
				// get for a missing row.
				Log.Write("Could not get license: {0}", ex.ToString());
			}

			Log.WriteUnindent("End get licnse value: {0}", licenseKey);
			return licenseKey;
		}

		//---------------------------------------------------------------------------
		private static string MaskConnectionString(string connectionString)
		{
			try
			{
				// A null connection string is treated as empty so that the builder does not
				// receive null.
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString ?? string.Empty);
				if (!string.IsNullOrEmpty(builder.Password))
				{
					builder.Password = "*****";
				}
				return builder.ToString();
			}
			catch
			{
				// A connection string that the builder cannot parse is logged as empty rather than
				// verbatim, so a password in it is not written out.
				return string.Empty;
			}
		}

		//---------------------------------------------------------------------------
		void Load(string sPath)
		{
			// Path is stored first because it is read back as the argument for the validator call
			// below.
			Path = sPath;

			// Throws from Assembly.LoadFrom if either file is missing, which makes the constructor
			// fail.
			_assembly = GetLicenseAssembly();

			// GetTypes throws ReflectionTypeLoadException when any type in the assembly cannot be
			// loaded, so a broken dependency shows up here rather than at a later lookup.
			_assembly.GetTypes();

			Type obj = _assembly.GetType("SourceCode.Licensing.K2LicenseValidator");

            // The parameter-type array selects the GetServerKey overload that takes a single
            // string; a null result here makes the Invoke call below throw NullReferenceException.
            MethodInfo method = obj.GetMethod("GetServerKey", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);

			object KV = Activator.CreateInstance(obj);
			object[] args = { Path };

			// The method is static, so the instance argument is ignored; exceptions from the call
			// arrive wrapped in TargetInvocationException and are not caught here.
			object objKey = method.Invoke(KV, args);

			try
			{
				// ToString throws when the validator returns null, and that failure is rethrown
				// with the original as inner exception.
				MachineKey = objKey.ToString();
			}
			catch (Exception e)
			{
				throw new Exception("Failed to get License key:", e);
			}
		}

		//---------------------------------------------------------------------------
		public bool ValidPointLicense()
		{
			_assembly.GetTypes();

			Type obj = _assembly.GetType("SourceCode.Licensing.K2LicenseValidator");

			object KV = Activator.CreateInstance(obj);
			
			// Looked up by name only, so GetMethod throws AmbiguousMatchException if the validator
			// has more than one overload with this name; the lookup is outside the try, so that
			// error reaches the caller.
			MethodInfo mi = obj.GetMethod("ValidateUserLicenseKey",
				BindingFlags.Static | BindingFlags.NonPublic);

			// The argument order must match the validator's parameter order: key, user, then
			// password.
			object[] args = { LicenseKey, User, Password };

			try
			{
				// Any failure from here on, including a missing property on the returned object,
				// makes the method return false, and the properties set before the failure keep
				// their new values.
				object objLicense = mi.Invoke(KV, args);

				_expires = Convert.ToBoolean(GetPropertyValue(objLicense, "Expires"));
				ExpiryDate = Convert.ToDateTime(GetPropertyValue(objLicense, "ExpiryDate"));
				LicensedMode = Convert.ToString(GetPropertyValue(objLicense, "LicensedMode"));
				LicensedProcessors = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedProcessors"));
				LicensedProduct = Convert.ToString(GetPropertyValue(objLicense, "LicensedProduct"));
				LicensedTo = Convert.ToString(GetPropertyValue(objLicense, "LicensedTo"));
				LicensedType = Convert.ToString(GetPropertyValue(objLicense, "LicensedType"));
				LicensedUsers = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedUsers"));

				return true;
			}
			catch
			{
				// A false result does not tell the caller whether the key was rejected or the call
				// itself failed.
				return false;
			}
		}

		//---------------------------------------------------------------------------
		public bool ValidSavedPointLicense()
		{
			_assembly.GetTypes();

			Type obj = _assembly.GetType("SourceCode.Licensing.K2LicenseValidator");

			object KV = Activator.CreateInstance(obj);

			// Checks a license in two calls: first it derives a key from User and Password, then
			// it validates LicenseKey against that derived key, just as ValidPearlLicense
			// validates against MachineKey.
			MethodInfo mi = obj.GetMethod("GetUserKey2", BindingFlags.Static | BindingFlags.NonPublic);

			object[] args = { User, Password };

			try
			{
				object key = mi.Invoke(KV, args);

				// This lookup names the two-string overload explicitly, unlike the lookup of
				// GetUserKey2 above.
				mi = obj.GetMethod("ValidateLicenseKey",
					BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(string) }, null);

				// The two-element args array is reused because both validator calls take exactly
				// two arguments.
				args[0] = LicenseKey;
				args[1] = key.ToString();

				try
				{
					// The inner catch covers failures of the validation call itself, and the outer
					// catch covers failures while deriving the user key or looking up the method.
					object objLicense = mi.Invoke(KV, args);

					_expires = Convert.ToBoolean(GetPropertyValue(objLicense, "Expires"));
					ExpiryDate = Convert.ToDateTime(GetPropertyValue(objLicense, "ExpiryDate"));
					LicensedMode = Convert.ToString(GetPropertyValue(objLicense, "LicensedMode"));
					LicensedProcessors = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedProcessors"));
					LicensedProduct = Convert.ToString(GetPropertyValue(objLicense, "LicensedProduct"));
					LicensedTo = Convert.ToString(GetPropertyValue(objLicense, "LicensedTo"));
					LicensedType = Convert.ToString(GetPropertyValue(objLicense, "LicensedType"));
					LicensedUsers = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedUsers"));

					return true;
				}
				catch
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		public string GetFixedKey(string sKey)
		{
			_assembly.GetTypes();

			Type obj = _assembly.GetType("SourceCode.Licensing.K2LicenseValidator");

			object KV = Activator.CreateInstance(obj);

			// Unlike the validation methods, this one rethrows instead of returning a fallback
			// value, so callers must handle the exception.
			MethodInfo mi = obj.GetMethod("GetFixedKey", BindingFlags.Static | BindingFlags.NonPublic);

			object[] args = { sKey };

			try
			{
				object result = mi.Invoke(KV, args);

				return result.ToString();
			}
			catch (Exception e)
			{
				// The wrapper's message names only the operation; the cause is in InnerException,
				// usually a TargetInvocationException from the validator.
				throw new Exception("GetFixedKey", e);
			}
		}

		//---------------------------------------------------------------------------
		object GetPropertyValue(object KL, string sProperty)
		{ 
			// GetProperty returns null for a missing property, which throws NullReferenceException
			// here; every caller runs inside a try that turns this into a false result.
			return KL.GetType().GetProperty(sProperty).GetValue(KL,null);
		}

        /// <summary>
        /// What a license key gives for the products asked for.
        /// </summary>
        public enum LicenseState
        {
            /// <summary>
            /// Returned only when an exception escapes the validation calls, for example when the
            /// validator type cannot be found.
            /// </summary>
            Unknown,
            Valid,
            Invalid,
            Expired
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Valid when the licensing library validates the key for one of the products and it has not
        /// expired; Unknown when the library cannot be used.
        /// </summary>
        public LicenseState GetLicenseState(params string[] productTypes)
        {
            // Anything ValidPearlLicense throws before its own try block, such as a missing
            // validator type, is caught here and reported as Unknown.
            try
            {
                // Products are tried in the order given and the first one that validates decides
                // the result; an empty list gives Invalid, and a null array throws and gives
                // Unknown.
                foreach (string productType in productTypes)
                {
                    // The expiry check reads the fields this call has just filled in, so the two
                    // steps must stay in this order.
                    if (ValidPearlLicense(productType))
                        return _expires && ExpiryDate < DateTime.Now ? LicenseState.Expired : LicenseState.Valid;
                }
                // Reached only when no product matched, for example when the key is valid but was
                // issued for a different product.
                return LicenseState.Invalid;
            }
            catch (Exception ex)
            {
                Log.Write("Could not determine the license state: {0}", ex.Message);
                return LicenseState.Unknown;
            }
        }

        //---------------------------------------------------------------------------
        public bool ValidPearlLicense(string productType)
        {
            _assembly.GetTypes();

            Type obj = _assembly.GetType("SourceCode.Licensing.K2LicenseValidator");

			// Validates LicenseKey against MachineKey, so both must already be set; the static
			// helpers reuse the constructor's MachineKey or replace it with a row's value.
			MethodInfo mi = obj.GetMethod("ValidateLicenseKey", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(string) }, null);

            object KV = Activator.CreateInstance(obj);

            // Argument order matters: license key first, then machine key.
            object[] args = { LicenseKey, MachineKey };

            try
            {
                // The call is the same for every product type; only the comparison below depends
                // on productType.
                object objLicense = mi.Invoke(KV, args);

                // These properties are filled in before the product comparison, so they describe
                // the key even when the method returns false because the product differs.
                _expires = Convert.ToBoolean(GetPropertyValue(objLicense, "Expires"));
                ExpiryDate = Convert.ToDateTime(GetPropertyValue(objLicense, "ExpiryDate"));
                LicensedMode = Convert.ToString(GetPropertyValue(objLicense, "LicensedMode"));
                LicensedProcessors = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedProcessors"));
                LicensedProduct = Convert.ToString(GetPropertyValue(objLicense, "LicensedProduct"));
                LicensedTo = Convert.ToString(GetPropertyValue(objLicense, "LicensedTo"));
                LicensedType = Convert.ToString(GetPropertyValue(objLicense, "LicensedType"));
                LicensedUsers = Convert.ToInt32(GetPropertyValue(objLicense, "LicensedUsers"));

                // The expected product has its spaces removed and is compared ignoring case. For
                // example, "CALRELIO belbera" matches a licensed product of "CALRELIOBELBERA".
                if (this.LicensedProduct.Equals(productType.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        //---------------------------------------------------------------------------
        public static bool ValidNumberOfSubscriptionLicenses(int subscriptionLicenseLimit, string licenseFolderPath, string productType, string hostServerConnectionString)
        {
            // Counts valid subscription licenses held by other machines and returns false as soon
            // as that count reaches the limit; for example, with a limit of 2 and rows for
            // machines A, B and this machine in that order, the count reaches 2 at B and the
            // result is false.
            Log.WriteIndent("Validating number of subscription licenses. Subscription license limit: {0}", subscriptionLicenseLimit.ToString());
            bool licensesValid = true;
            // Without an ORDER BY the rows can come back in any order, so whether this machine's
            // row is reached before the limit decides the outcome.
            int subscriptionLicenseCount = 0;
            string query = "SELECT [LicenseKey], [MachineCode] FROM [LicenseKeys]";
            using (SqlConnection connection = new SqlConnection(hostServerConnectionString))
            {
                try
                {
                    Log.Write("Opening DB connection with string: {0}", MaskConnectionString(hostServerConnectionString));
                    connection.Open();
                    Log.Write("Creating SQL Command: {0}", query);
                    SqlCommand cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    Log.Write("Executing SQL Reader.");
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string machineKey = reader["MachineCode"].ToString();
                        string licenseKey = reader["LicenseKey"].ToString();
                        Log.Write("MachineKey: {0}", machineKey);
                        Log.Write("LicenseKey: {0}", licenseKey);
                        // A new instance per row reloads the validator and gives the current
                        // machine's key, which is saved before it is overwritten below.
                        Licensing licensing = new Licensing(licenseFolderPath);
                        string currentMachineKey = licensing.MachineKey;
                        Log.Write("Current MachineKey: {0}", currentMachineKey);
                        // Validation uses the row's machine key, so each license is checked
                        // against the machine it was issued for.
                        licensing.MachineKey = machineKey;
                        licensing.LicenseKey = licenseKey;
                        // Short-circuit evaluation means LicensedType is read only after a
                        // successful validation, so it always comes from this row's key.
                        if (licensing.ValidPearlLicense(productType) && licensing.LicensedType == "SUBSCRIPTION")
                        {
                            Log.Write("LicenseKey is a valid subscription license.");
                            // This is an exact ordinal comparison, unlike the UPPER-based lookups
                            // in the queries above; a difference in case counts as another
                            // machine.
                            if (currentMachineKey == licensing.MachineKey)
                            {
                                Log.Write("Current machine key equals this entry's machine key. No need to validate further.");
                                break; //no need to check other rows, because the current machine already counts towards the subscription license count.
                            }
                            subscriptionLicenseCount++;
                            Log.Write("Current number of subcription licenses: {0}", subscriptionLicenseCount.ToString());
                            // The comparison is >=, so a limit of 0 fails on the first other
                            // subscription found, and a limit of 1 allows no other machine besides
                            // this one.
                            if (subscriptionLicenseCount >= subscriptionLicenseLimit)
                            {
                                Log.Write("The maximum number of allowed subscription licenses has been exceeded.");
                                licensesValid = false;
                                break; //no need to check other rows, because the subscription license has already been exceeded
                            }
                        }
                    }
                    reader.Dispose();
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    // On an exception licensesValid keeps its value, which is true unless the
                    // limit had already been reached.
                    Log.WriteUnindent("Could not validate the number of subscription licenses. Exception: {0}", ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            Log.WriteUnindent("Validation of the number of subscription licenses done. Result: {0}", licensesValid.ToString());
            return licensesValid;
        }

        //---------------------------------------------------------------------------
        public static string GetPearlLicenseTypeFromDB(string licenseFolderPathPearl, string hostserverConnectionString)
        {
            // Returns the LicensedType of a valid license stored for this machine's key, or an
            // empty string when no such row exists or anything fails.
            Log.WriteIndent("Start to get the license type from DB");
            string licenseType = string.Empty;
            try
            {
                Log.Write("Query DB with script: {0}", "SELECT [LicenseKey], [MachineCode] FROM [LicenseKeys]");
                // Every row is fetched, and the rows for this machine are picked out below by
                // comparing machine codes in code, not in SQL.
                List<DBQueryResultRow> tables = DBQuery.RunQuery("SELECT [LicenseKey], [MachineCode] FROM [LicenseKeys]", hostserverConnectionString);
                foreach (DBQueryResultRow table in tables)
                {   
                    string machineKey = table["MachineCode"];
                    string licenseKey = table["LicenseKey"];
                    Log.Write("MachineKey: {0}", machineKey);
                    Log.Write("LicenseKey: {0}", licenseKey);
                    Licensing licensing = new Licensing(licenseFolderPathPearl);
                    string currentMachineKey = licensing.MachineKey;
                    Log.Write("Current MachineKey: {0}", currentMachineKey);
                    // This is an exact, case-sensitive comparison; no break follows, so if several
                    // rows match, the last valid one decides the returned type.
                    if (currentMachineKey == machineKey)//verify license is for current machine
                    {
                        licensing.LicenseKey = licenseKey;

                        Log.Write("Validating license.");
                        if (licensing.ValidPearlLicense("CALRELIO belbera"))
                        {
                            // Only a key that validates for the named product sets the type; a row
                            // that fails to validate leaves the previous value unchanged.
                            licenseType = licensing.LicensedType;
                        }
                        else
                        {
                            Log.Write("License not valid.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("License type could not be retrieved from DB. Exception: {0}", ex.Message);
            }
            Log.WriteUnindent("Done. License type returned: '{0}'", licenseType);
            return licenseType;
        }

        /// <summary>
        /// Returns true when any row holds a key that validates against this machine's own key as a
        /// subscription license whose HostName equals this computer's name, ignoring case.
        /// </summary>
        public static bool CanFormsInstallOnSubscriptionLicense(string licenseFolderPathPearl, string hostserverConnectionString)
        {
            Log.WriteIndent("Start to check if SmartForms can be installed on this machine.");
            // Once set to true the result is never reset, and the loop does not break, so later
            // rows cannot turn it back to false.
            bool result = false;
            try
            {
                Log.Write("Query DB with script: {0}", "SELECT [LicenseKey], [HostName] FROM [LicenseKeys]");
                List<DBQueryResultRow> tables = DBQuery.RunQuery("SELECT [LicenseKey], [HostName] FROM [LicenseKeys]", hostserverConnectionString);
                foreach (DBQueryResultRow table in tables)
                {   
                    string licenseKey = table["LicenseKey"];
                    string licensedForHostName = table["HostName"];
                    Log.Write("LicenseKey: {0}", licenseKey);
                    Log.Write("HostName: {0}", licensedForHostName);
                    // The instance keeps the current machine's key from Load, so each row's
                    // license key is validated against this machine, not against the machine in
                    // the row.
                    Licensing licensing = new Licensing(licenseFolderPathPearl);
                    licensing.LicenseKey = licenseKey;

                    Log.Write("Validating license.");
                    if (licensing.ValidPearlLicense("CALRELIO belbera"))
                    {
                        Log.Write("Valid pearl license.");
                        if (licensing.LicensedType == "SUBSCRIPTION")
                        {
                            Log.Write("Valid subscription license.");
                            // The HostName column is the only per-row check; a matching key on a
                            // row with another host name is ignored.
                            if (Environment.MachineName.Equals(licensedForHostName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        Log.Write("License not valid.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Cannot determine if SmartForms can be installed on this machine. Exception: {0}", ex.Message);
            }
            Log.WriteUnindent("Done. determining if SmartForms can be installed on this machine. Result: '{0}'", result);
            return result;
        }

        //---------------------------------------------------------------------------
        public static bool IsValidPearlSubscriptionLicense(string licenseFolderPathPearl, string hostserverConnectionString)
        {
            Log.WriteIndent("Start to get valid subscription license from DB");
            // Returns true when any stored key validates against this machine's key as a
            // subscription license; unlike the method above, the host name is not checked.
            bool validType = false;
            try
            {
                Log.Write("Query DB with script: {0}", "SELECT [LicenseKey] FROM [LicenseKeys]");
                List<DBQueryResultRow> tables = DBQuery.RunQuery("SELECT [LicenseKey] FROM [LicenseKeys]", hostserverConnectionString);
                foreach (DBQueryResultRow table in tables)
                {   
                    string licenseKey = table["LicenseKey"];
                    Log.Write("LicenseKey: {0}", licenseKey);
                    Licensing licensing = new Licensing(licenseFolderPathPearl);
                    licensing.LicenseKey = licenseKey;

                    Log.Write("Validating license.");
                    if (licensing.ValidPearlLicense("CALRELIO belbera"))
                    {
                        Log.Write("Valid license.");
                        if (licensing.LicensedType == "SUBSCRIPTION")
                        {
                            Log.Write("Valid subscription license found");
                            validType = true;
                            // The first qualifying row is enough, so the remaining rows are
                            // skipped.
                            break;
                        }
                    }
                    else
                    {
                        Log.Write("License not valid.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("License could not be retrieved from DB. Exception: {0}", ex.Message);
            }
            Log.WriteUnindent("Done. Valid pearl subscription license found: '{0}'", validType);
            return validType;
        }

        //---------------------------------------------------------------------------
        public static bool CurrentMachineLicenseValid(string licenseFolderPathPearl, string hostserverConnectionString, bool forms)
        {
            Log.WriteIndent("Start check if current machine license is still valid");
            bool licenseValid = false;
            // Constructed outside the try, so a failure to load the licensing assembly reaches the
            // caller as an exception instead of a false result.
            Licensing licensing = new Licensing(licenseFolderPathPearl);
            // Single quotes in the machine key are doubled before it is placed inside the quoted
            // SQL literal; a null key becomes an empty literal.
            string query = string.Format("SELECT [LicenseKey] FROM [LicenseKeys] WHERE [MachineCode] = '{0}'", (licensing.MachineKey ?? string.Empty).Replace("'", "''"));
            try
            {
                Log.Write("Query DB with script: {0}", query);
                List<DBQueryResultRow> tables = DBQuery.RunQuery(query, hostserverConnectionString);
                foreach (DBQueryResultRow table in tables)
                {   
                    string licenseKey = table["LicenseKey"];
                    Log.Write("LicenseKey: {0}", licenseKey);
                    licensing.LicenseKey = licenseKey;

                    bool validLicense = false;
                    // The flag only switches which product name the key must match; the expiry
                    // check below applies in both cases.
                    if (forms)
                    {
                        validLicense = licensing.ValidPearlLicense("K2BLACKJAX");
                    }
                    else
                    {
                        validLicense = licensing.ValidPearlLicense("CALRELIO belbera");
                    }
                    
                    if(validLicense)
                    {
                        licenseValid = true;
                        Log.Write("License is valid for {0}.", forms ? "CALRELIO smartforms" : "CALRELIO belbera");
                    }
                    else
                    {
                        Log.Write("License not valid for {0}.", forms ? "CALRELIO smartforms" : "CALRELIO belbera");
                    }

                    Log.Write("License.Expires: {0}", licensing.Expires);
                    Log.Write("License.ExpiryDate: {0}", licensing.ExpiryDate);
                    // An expired license overrides a successful validation, so a key that matches
                    // the product but whose ExpiryDate has passed counts as invalid.
                    if (licensing.Expires && licensing.ExpiryDate < DateTime.Now)
                    {
                        Log.Write("License expired");
                        licenseValid = false;
                    }
                    // The loop stops at the first row that is valid and not expired; otherwise the
                    // next row is tried and the result is decided again from scratch.
                    if (licenseValid)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("License could not be retrieved from DB. Exception: {0}", ex.Message);
            }
            Log.WriteUnindent("End check if current machine license is still valid: Result '{0}'", licenseValid);
            return licenseValid;
        }
        //---------------------------------------------------------------------------
        private static Assembly GetLicenseAssembly()
        {
            Log.WriteIndent("Loading license assemblies...");

            Assembly licensing = null;
            // IntPtr.Size is 8 in a 64-bit process, so the bitness of the running process decides
            // which folder is used.
            if (IntPtr.Size == 8)
            {
                //64bit
                Assembly.LoadFrom(System.IO.Path.Combine(Environment.CurrentDirectory, "Licensing\\x64\\SourceCode.HostServerInterfaces.dll"));
                // Paths are built from Environment.CurrentDirectory, so loading succeeds only when
                // the working directory contains the Licensing folder; the interfaces assembly is
                // loaded first and its result is not kept, but it stays loaded in the LoadFrom
                // context, where the licensing assembly's references can bind to it.
                licensing = Assembly.LoadFrom(System.IO.Path.Combine(Environment.CurrentDirectory, "Licensing\\x64\\K2Licensing.dll"));
            }
            else
            {
                Assembly.LoadFrom(System.IO.Path.Combine(Environment.CurrentDirectory, "Licensing\\x86\\SourceCode.HostServerInterfaces.dll"));
                licensing = Assembly.LoadFrom(System.IO.Path.Combine(Environment.CurrentDirectory, "Licensing\\x86\\K2Licensing.dll"));
            }
            
            Log.WriteUnindent("Finished loading license assemblies.");

            return licensing;
        }

    }
}
