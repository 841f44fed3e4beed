/*
 * Extension helpers for the service: case-insensitive string comparison and trimming,
 * null-tolerant string conversion, SQL Server login impersonation with a revert cookie, typed
 * reads of service configuration with fallbacks, and bool and int conversion of XML attributes.
 * ExecuteSqlSessionAs and RevertSqlSession work as a pair on the same Dac: the cookie from the
 * first is what the second needs to undo the switch, and each does nothing when given an empty
 * user name or cookie.
 */
using System;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data.DacClient;
using SourceCode.Data;
using System.Text;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Contains all internal use extension methods for this Service Package
    /// </summary>
    static class ExtensionMethods
    {

        /// <summary>
        /// Evaluates if the strings are the same with an OrdinalIgnoreCase comparison.
        /// </summary>
        public static bool EqualsOrdinalIgnoreCase(this string value1, string value)
        {
            // Throws NullReferenceException when value1 is null, since it is the call target.
            return value1.Equals(value, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Trims off a trailing token/string from the end of a string builder.
        /// </summary>
        public static void TrimTrailingToken(this StringBuilder sb, string token)
        {
            // Length must strictly exceed the token's, so a builder holding only the token is left
            // as is; for example "a, b, " with token ", " becomes "a, b".
            if (sb != null && !string.IsNullOrEmpty(token) && sb.Length > token.Length && sb.ToString().EndsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                sb.Remove(sb.Length - token.Length, token.Length);
            }
        }
        /// <summary>
        /// Attempts to turn an object to a string
        /// </summary>
        /// <param name="inputObject">Input Object</param>
        /// <returns>String representation of Input Object, or an empty string</returns>
        public static string FormatString(this object inputObject)
        {
            // Gives an empty string for null so callers can concatenate without checks.
            if (inputObject == null)
            {
                return "";
            }
            else
            {

                return inputObject.ToString();
            }
        }

        #region SourceCode.Utilities.ExtensionMethods attempt

        //Executes an sql command with a different username
        public static byte[] ExecuteSqlSessionAs(this Dac dac, string impersonatedUsername)
        {
            if (dac == null)
            {
                throw new ArgumentNullException("dac");
            }

            if (string.IsNullOrEmpty(impersonatedUsername))
            {
                // Returning null here pairs with RevertSqlSession, which ignores a null cookie.
                return null;
            }

            // QUOTENAME with a single-quote delimiter makes a SQL string literal, doubling inner
            // quotes, so abc'd becomes 'abc''d'; it returns NULL for input over 128 characters.
            const string QuoteUsernameSqlText = @"SELECT QUOTENAME(@username, N'''') AS [username];";

            using (DacCommand quoteUsernameSqlCommand = dac.CreateCommand(QuoteUsernameSqlText, CommandType.Text))
            {
                quoteUsernameSqlCommand.Parameters.AddWithValue("username", impersonatedUsername);
                impersonatedUsername = quoteUsernameSqlCommand.ExecuteScalar<string>();
                if (string.IsNullOrEmpty(impersonatedUsername))
                {
                    // A null or empty result means the name could not be quoted, so the EXECUTE AS
                    // below is never built.
                    throw new ArgumentNullException("impersonatedUsername");
                }
            }

            // The already-quoted literal is placed directly into the text as the login name.
            string sqlText = string.Format(@"
                    DECLARE @cookie VARBINARY(100); 
                    EXECUTE AS LOGIN = {0} WITH COOKIE INTO @cookie; 
                    SELECT @cookie;",
                impersonatedUsername);

            using (DacCommand command = dac.CreateCommand(sqlText, CommandType.Text))
            {
                // The cookie is the only value RevertSqlSession needs later; the impersonation
                // stays in force on that connection until it is reverted.
                return command.ExecuteScalar<byte[]>();
            }
        }

        //Reverts the sql session to the original login
        public static void RevertSqlSession(this Dac dac, byte[] cookie)
        {
            if (dac == null)
            {
                throw new ArgumentNullException("dac");
            }

            // Matches the null returned by ExecuteSqlSessionAs for an empty user name, so callers
            // can always revert.
            if (cookie == null || cookie.Length == 0)
            {
                return;
            }

            string sqlText = @"REVERT WITH COOKIE = @cookie;";
            using (DacCommand command = dac.CreateCommand(sqlText, CommandType.Text))
            {
                command.Parameters.AddWithValue("cookie", cookie);
                command.ExecuteNonQuery();
            }
        }
        #endregion // SourceCode.Utilities.ExtensionMethods attempt

        public static bool TryGetConfigBool(this ServiceConfiguration sc, string key, bool valueIfNotFound)
        {
            bool retVal;
            // A present but unparseable value, such as "yes", falls back to valueIfNotFound just
            // like a missing key.
            if (sc.Contains(key) && bool.TryParse(sc[key].ToString(), out retVal))
            {
                return retVal;
            }
            else
            {
                return valueIfNotFound;
            }
        }
        public static int TryGetConfigInt(this ServiceConfiguration sc, string key, int valueIfNotFound)
        {
            int retVal;
            // A value outside the int range or with non-digit text also falls back to
            // valueIfNotFound.
            if (sc.Contains(key) && int.TryParse(sc[key].ToString(), out retVal))
            {
                return retVal;
            }
            else
            {
                return valueIfNotFound;
            }
        }
        #region Xml Helper
        /// <summary>
        /// bool.TryParse ignores case, so "true" and "True" both count; anything else, including an
        /// empty value, is false.
        /// </summary>
        public static bool IsTrue(this XmlAttribute attr)
        {
            bool retVal;
            if (bool.TryParse(attr.Value, out retVal))
            {
                return retVal;
            }
            else
            {
                return false;
            }
        }

        public static int ToInt32(this XmlAttribute attr)
        {
            // Unlike IsTrue there is no fallback: a non-numeric value throws FormatException.
            return int.Parse(attr.Value);
        }

        public static void SetAttributeBool(this XmlElement node, string name, bool value)
        {
            // Writes "True" or "False", which IsTrue reads back correctly.
            node.SetAttribute(name, value.ToString());
        }
        
        public static void SetAttributeInt32(this XmlElement node, string name, int value)
        {
            // Uses the current culture's ToString, which ToInt32 parses back with int.Parse.
            node.SetAttribute(name, value.ToString());
        }
        #endregion
    }
}
