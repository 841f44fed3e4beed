using System;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;

namespace SourceCode.Install.VariableStore
{
    /// <summary>
    /// This class is used to append any additional connection string parameter to existing or built connection string
    /// </summary>
    public static class AdditionalConnectionStringParameters
    {
        /// <summary>
        /// Hold the value of additional connection string parameter
        /// </summary>
        public static string additionalConnectionStringParameters;

        /// <summary>
        /// Method to amend the connection string, with additional connection string parameters
        /// </summary>
        /// <param name="connectionstring">Pass the connection string</param>
        /// <returns>Returns the connection string</returns>
        public static string AmendSQLConnectionString(string connectionstring)
        {
            // Lowered copy used only for name matching, so a setting already present in any letter
            // case counts as present; the returned string keeps the original casing.
            string conn = connectionstring.ToLower();
            Log.Write("Additional connection string parameter value: {0}", MaskPassword(additionalConnectionStringParameters));

            if (!string.IsNullOrEmpty(additionalConnectionStringParameters))
            {
                // The comparison is case-sensitive, so only the exact lowercase marker "empty"
                // skips amendment.
                if (!additionalConnectionStringParameters.Equals("empty"))
                {
                    Log.Write("Connectionstring input value: {0}", MaskPassword(connectionstring));
                    string[] settings = additionalConnectionStringParameters.Split(';');
                    foreach (string setting in settings)
                    {
                        string[] parts = setting.Split('=');
                        // This is a substring test, not a key match: "Timeout=5" is skipped if the
                        // string contains "Connect Timeout". An empty setting, such as one from a
                        // trailing ";", has key "" and is always treated as present, so it is
                        // never appended.
                        if (!conn.Contains(parts[0].ToLower()))
                        {
                            // Each new setting is appended with a leading ";", so "Server=a" plus
                            // "Encrypt=True" gives "Server=a;Encrypt=True".
                            connectionstring += ";" + setting;
                        }
                    }
                    return connectionstring;
                }
                else
                {
                    Log.Write("Additional ConnectionString Parameters has value of empty");
                    return connectionstring;
                }
            }
            else
            {
                Log.Write("Additional ConnectionString Parameters is null or an empty");
                return connectionstring;
            }
        }

        /// <summary>
        /// Hides password values of a connection string before it is written to the log
        /// </summary>
        private static string MaskPassword(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Keeps the key name but replaces everything up to the next ";" with asterisks, in any
            // letter case.
            return Regex.Replace(value, @"(password|pwd)\s*=\s*[^;]*", "$1=*****", RegexOptions.IgnoreCase);
        }
    }
}
