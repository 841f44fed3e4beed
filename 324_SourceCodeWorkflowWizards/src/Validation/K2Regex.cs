/*
 * Static validation helpers for wizard input: URL reachability and URL shape, a loose e-mail test,
 * file-extension and type-conversion checks, and character screening by regular expressions or by
 * character lists read from configuration. The methods are static and keep no state between calls,
 * so no instance is needed to use them. Callers must mind the sense of each result:
 * CheckForValidPath and CheckForExpression(string) return true when a listed character is found,
 * while the ValidateSPS methods return false in that case.
 */
using System;
using System.Text.RegularExpressions;
using SourceCode.Configuration;
using SourceCode.Workflow.Common.Authentication;
using System.Net;
using System.IO;

namespace SourceCode.Workflow.Wizards.Validation
{
    /// <summary>
    /// Class to provide regular expression validation for K2 values
    /// </summary>
    public class K2Regex
    { 
        #region Constuctors/Destuctors
        public K2Regex()
        {
        }

        ~K2Regex()
        {
        }
        #endregion

        #region Public Properties
        #endregion

        #region Public Methods

        /// <summary>
        /// Checks the supplied Url and returns a true or false value depending on its
        /// existance
        /// </summary>
        /// <param name="Url">Url You wish to check</param>
        /// <returns>true if valid, false if invalid url</returns>
        public static bool CheckForUrl(string Url, bool PingUrl, CredentialCache credCache)
        {
            // Built before the try so it is ready for the credential fallback below; it is used
            // only when the cache has no Negotiate/NTLM entry for the URI.
            ADCredentials ads = new ADCredentials();

            // The Uri constructor throws on relative or malformed strings, and the outer catch
            // turns that into false, so even with PingUrl off the method checks that the string
            // parses as an absolute URI.
            try
            {
                //Create URI to be able to evaluate SSL
                Uri uri = new Uri(Url);

                // With PingUrl false nothing is requested, and a parseable URL alone gives true.
                if (PingUrl)
                {
                    try
                    {
                        // A cache lacking an entry for this URI under the Negotiate/NTLM scheme is
                        // replaced by the CredentialCache that ADCredentials.GetCredentials
                        // returns for the URL; a null credCache throws here and ends in the outer
                        // catch with false.
                        if (credCache.GetCredential(uri, "Negotiate/NTLM") == null)
                        {
                            credCache = ads.GetCredentials(uri.ToString());
                        }
                        
                        // Any response counts as reachable; its content is not read.
                        WebRequest request = WebRequest.Create(uri);
                        request.Credentials = credCache;
                        // Errors from GetResponse make the ping return false, as does a bad Uri
                        // or an error before the request.
                        try {
                            
                            System.Net.WebResponse response = request.GetResponse();
                        }
                        catch {
                            return false;
                        }
                    }
                    catch (System.Net.WebException wex)
                    {
                        string err = wex.Message;
                        return false;
                    }
                }
                // Reached when parsing succeeded and, if pinging, GetResponse returned without
                // throwing.
                return true;
            }
            catch (Exception ex)
            {
                string Error = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// Check that the email contains enough intellegence for its validation test.
        /// An @ symbol and at least one full stop.
        /// </summary>
        /// <param name="Email">Email address to check</param>
        /// <returns>true or false</returns>
        public static bool CheckForEmail(string Email)
        {
            try
            {
                string[] strings = Email.Split("@.".ToCharArray());

                if(strings.Length > 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch(Exception ex) 
            {
                string Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks the supplied file for a valid file extension given a Mime type
        /// </summary>
        /// <param name="Input">File Path</param>
        /// <param name="Mime">Mimetype</param>
        /// <returns></returns>
        public static bool CheckForMimeType(string Input, MimeType Mime)
        {
            FileInfo f = null;
            // The extension tests upper-case the input, so ".aspx", ".Aspx" and ".ASPX" match
            // alike; a null Input throws here, as nothing in this method catches.
            switch (Mime)
            {
                case MimeType.ASPX:
                    if (Input.ToUpper().EndsWith(".ASPX"))
                        return true;
                    break;
                case MimeType.ASP:
                    // EndsWith(".ASP") is a plain suffix test, so "page.aspx" fails this case and
                    // only names ending in .asp pass.
                    if (Input.ToUpper().EndsWith(".ASP"))
                        return true;
                    break;
                case MimeType.HTML:
                    if (Input.ToUpper().EndsWith(".HTML"))
                        return true;
                    break;
                case MimeType.ANY:
                    // FileInfo.Extension includes the dot and is empty when the name has none, so
                    // "report.txt" passes and "report" fails; the file need not exist.
                    f = new FileInfo(Input);
                    if (f.Extension != string.Empty)
                        return true;
                    break;
                // Reached for values outside the enum, including default(MimeType), which is 0
                // because the members start at 1.
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Converts the object to the intended Type.
        /// </summary>
        /// <param name="Input">The object being checked.</param>
        /// <param name="TypeCode">Typecode of the object</param>
        /// <returns>true or false</returns>
        public static bool CheckForType(object Input, TypeCode TypeCode, out string Error)
        {
            System.Type type = null;
            string err = "An Unknown Error has occurred.";

            // Each case resolves the System type by name and prepares the matching message; values
            // with no case keep type null and the generic message.
            switch (TypeCode)
            {
                case TypeCode.Boolean:
                    type = Type.GetType("System.Boolean");
                    err = "Cannot convert value to System.Boolean.";
                    break;
                case TypeCode.Byte:
                    type = Type.GetType("System.Byte");
                    err = "Cannot convert value to System.Byte.";
                    break;
                case TypeCode.Char:
                    type = Type.GetType("System.Char");
                    err = "Cannot convert value to System.Char.";
                    break;
                case TypeCode.DBNull:
                    type = Type.GetType("System.DBNull");
                    err = "Cannot convert value to System.DBNull.";
                    break;
                case TypeCode.DateTime:
                    type = Type.GetType("System.DateTime");
                    err = "Cannot convert value to System.DateTime.";
                    break;
                case TypeCode.Decimal:
                    type = Type.GetType("System.Decimal");
                    err = "Cannot convert value to System.Decimal.";
                    break;
                case TypeCode.Double:
                    type = Type.GetType("System.Double");
                    err = "Cannot convert value to System.Double.";
                    break;
                // type stays null here, so ChangeType below throws and the method returns false.
                case TypeCode.Empty:
                    err = "Cannot convert value to an Empty Type.";
                    break;
                case TypeCode.Int16:
                    type = Type.GetType("System.Int16");
                    err = "Cannot convert value to System.Int16.";
                    break;
                case TypeCode.Int32:
                    type = Type.GetType("System.Int32");
                    err = "Cannot convert value to System.Int32.";
                    break;
                case TypeCode.Int64:
                    type = Type.GetType("System.Int64");
                    err = "Cannot convert value to System.Int64.";
                    break;
                case TypeCode.Object:
                    type = Type.GetType("System.Object");
                    err = "Cannot convert value to System.Object.";
                    break;
                case TypeCode.SByte:
                    type = Type.GetType("System.SByte");
                    err = "Cannot convert value to System.SByte.";
                    break;
                case TypeCode.Single:
                    type = Type.GetType("System.Single");
                    err = "Cannot convert value to System.Single.";
                    break;
                case TypeCode.String:
                    type = Type.GetType("System.String");
                    err = "Cannot convert value to System.String.";
                    break;
                case TypeCode.UInt16:
                    type = Type.GetType("System.UInt16");
                    err = "Cannot convert value to System.UInt16.";
                    break;
                case TypeCode.UInt32:
                    type = Type.GetType("System.UInt32");
                    err = "Cannot convert value to System.UInt32.";
                    break;
                case TypeCode.UInt64:
                    type = Type.GetType("System.UInt64");
                    err = "Cannot convert value to System.UInt64.";
                    break;
            }
            // Error is set before the conversion and whatever its outcome, so it holds the message
            // for the requested type even when the method returns true; read it only after a false
            // result.
            Error = err;

            try
            {
                // Convert.ChangeType does the real test: "42" with Int32 becomes the int 42 and
                // passes, while "abc" throws FormatException and 300 with Byte throws
                // OverflowException; every exception falls to the empty catch and gives false.
                Input = Convert.ChangeType(Input, type);

                // The result must have exactly the requested runtime type; a null Input converted
                // to a reference type comes back null, so GetType throws and the catch returns
                // false.
                if (Input.GetType().Equals(type))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
            
            }
            return false;
        }

        /// <summary>
        /// Checks the supplied string against a specific regular expression.  
        /// Used for checking for invalid characters and validation of strings.
        /// </summary>
        /// <param name="regex">Regex you wish to check the string against</param>
        /// <param name="expression">The string being checked</param>
        /// <returns>True if string passes test, false if it fails</returns>
        public static bool CheckForExpression(Regex regex, string expression) 
        {
            // Match finds the pattern anywhere in the string unless the Regex itself is anchored
            // with ^ and $.
            return regex.Match(expression).Success;
        }

        public static bool CheckForValidPath(string expression)
        {
            // Each entry is a regex for one character; the escapes make characters such as ? | ^ (
            // ) + match literally.
            string[] invalidChars = new string[] 
            { @"\/", @"\*", @"\?", "<", ">", @"\|", "\"", "#", "{", "}", "%", @"&", ",", "!", "@", "\\^", @"\(", @"\)", @"\+", "=", ";" };

            // Returns true at the first listed character found, so "a/b" or "x&y" gives true and
            // "folder_1" false; an empty string gives false. A new Regex is built for every entry
            // on every call.
            foreach (string c in invalidChars)
            {
                Regex r = new Regex(c, RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                    return true;
            }

            return false;
        
        }

        public static bool CheckForExpression(string expression)
        {
            // Same scan as CheckForValidPath, but this list bans backslash and colon where that
            // one bans forward slash and asterisk; true again means a listed character was found.
            string[] invalidChars = new string[] 
            { @"\\", @":", @"\?", "<", ">", @"\|", "\"","#","{","}","%","&",",","!","@","\\^",@"\(",@"\)",@"\+","=", ";" };

            foreach (string c in invalidChars)
            {
                Regex r = new Regex(c, RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                    return true;
            }

            return false;
        }

        public static bool CheckForExpression(string expression, RegexOptions options) 
        {
            // Unlike the overload above, true here means the input is allowed: _regexPattern is
            // anchored, so every character must lie in its bracketed set, and an empty string
            // fails because the final + needs at least one character. options goes straight to the
            // Regex, for example IgnoreCase.
            Regex r = new Regex(_regexPattern, options);
            return r.Match(expression).Success;
        }
        /// <summary>
        /// Validates a URL string
        /// </summary>
        /// <param name="strURL">URL string to validate</param>
        /// <returns>True if URL is valid; otherwise returns false</returns>
        public static bool IsValidURL(string strURL)
        {
            // The pattern comes from the URLValidationExpression setting, so configuration decides
            // what counts as valid; it is matched case-insensitively.
            string pattern = ConfigurationManager.Settings["URLValidationExpression"].Value;
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            return r.Match(strURL).Success;
        }

        public static bool ValidateSPSSiteForInvalidChars(string s)
        {
            string pattern = ConfigurationManager.Settings["SPSSiteCharacterValidation"].Value;
      
            // The setting is used as a plain list of forbidden characters, not as a regex: each of
            // its characters is looked for in s.
            return validateInvalidChars(pattern.ToCharArray(), s);
        }
        public static bool ValidateSPSFolderForInvalidChars(string s)
        {
            string pattern = ConfigurationManager.Settings["SPSFolderCharacterValidation"].Value;

            return validateInvalidChars(pattern.ToCharArray(), s);
        }
        public static bool ValidateSPSFileNameForInvalidChars(string s)
        {
            string pattern = ConfigurationManager.Settings["SPSFileCharacterValidation"].Value;
            return validateInvalidChars(pattern.ToCharArray(), s);
        }

        /// <summary>
        /// Returns false as soon as any character in chars occurs in s, and true otherwise; with
        /// the setting ",;" the input "a;b" fails and "ab" passes, and an empty chars array lets
        /// everything pass.
        /// </summary>
        private static bool validateInvalidChars(char[] chars, string s)
        {
            bool passTest = true;

            foreach (char p in chars)
            {
                if (s.IndexOf(p) > -1)
                {
                    return false;
                }
            }
            return passTest;

        }

        public static bool IsNumeric(string value)
        {
            // Anchored at both ends, so only a non-empty run of digits passes: "123" is true,
            // while "", "-1", "1.5" and " 12" are false.
            Regex regexNumeric = new Regex(@"^\d+$");
            Match matchNumeric = regexNumeric.Match(value);
            return matchNumeric.Success;
        }
        #endregion

        #region Private Properties

        private string[] _regexPatternCollection = new string[] { @"\\", @":", @"\*", @"\?", @"<", @">", @"\|", "\"","#","{","}","%","&",",","!","@","\\^",@"\(",@"\)",@"\+","=", ";" };

        /// <summary>
        /// Selects the extension rule in CheckForMimeType; ANY accepts a name with any extension at
        /// all.
        /// </summary>
        public enum MimeType
        {
            ASPX = 1, ASP = 2, HTML = 3, ANY = 4
        }

        /// <summary>
        /// Allowed characters for CheckForExpression(string, RegexOptions): letters, digits,
        /// whitespace and the listed punctuation, applied to the whole input by the ^ and $
        /// anchors.
        /// </summary>
        private const string _regexPattern =
            @"^[a-zA-Z0-9]*[a-zA-Z0-9\s\\;,@`~!#$%^&amp;()_-{}'.]+$";

        #endregion
    }


}
