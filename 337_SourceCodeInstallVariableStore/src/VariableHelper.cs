/*
 * Sorts installer variables into secret and non-secret, and registers secret values with
 * RedactionStore, each with a replacement label. It also evaluates bracketed "smart variable"
 * expressions by calling public static members tagged AvailableAsVariable, and builds variable
 * collections from the process environment and from XML files. For redaction, ShouldRedact matches
 * the bracket-stripped name against the combined pattern dictionary and caches the verdict per
 * token. CheckVariableForRedaction then pulls out the secret according to that verdict. For smart
 * variables, GetSmartVariable first lets the store substitute plain variables, then looks the
 * expression up in the property and method tables that Load fills on first access, resolves each
 * argument recursively and invokes the member. The reflection tables, the combined redaction
 * dictionary, the redaction cache and the environment collection are all static fields shared by
 * every caller.
 */
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SourceCode.Install.Reflection;
using SourceCode.Install.Security;
using System.Xml;
using SourceCode.Install.Windows;
using System.Security.Principal;

namespace SourceCode.Install.VariableStore
{

    /// <summary>
    /// All members are static, so the redaction dictionaries, reflection tables, redaction cache
    /// and environment collection are held once per process and seen by every caller.
    /// </summary>
    public static class VariableHelper
    {
        /// <summary>
        /// Tells CheckVariableForRedaction what to register: Normal registers the value itself,
        /// Password its decrypted form, ConnectionString and Arguments only the password pulled out
        /// of the value, and None nothing.
        /// </summary>
        public enum VariableRedactionType
        {
            Normal = 0,
            Password = 1,
            ConnectionString = 2,
            Arguments = 3,
            None = 4
        }

        #region Redacted Variables

        /// <summary>
        /// Dictionary of regex patterns for variable names and instructions on how to hide the matching variables
        /// </summary>
        private static Dictionary<string, VariableRedactionType> _redactedVariables = new Dictionary<string, VariableRedactionType>
        {
            {".*PASS$", VariableRedactionType.Password},
            {".*PASSWORD", VariableRedactionType.Password},
            {".*CONNECTIONSTRING$", VariableRedactionType.ConnectionString},
            {".*CONNECTIONSTRING", VariableRedactionType.ConnectionString},
            {".*ARGS$", VariableRedactionType.Arguments},
            {".*ARGS", VariableRedactionType.Arguments}
        };

        /// <summary>
        /// These variables will always be hidden.
        /// </summary>
        public static readonly List<string> EncryptedVariables = new List<string>
        {
            "[EXCHANGEPASS]",
            "[K2_SIGNING_CERTIFICATE_PRIVATE]",
            "[K2_SIGNING_PASSWORD]",
            "[K2_SIGNING_CERTIFICATE_PUBLIC]",
            "[K2_SIGNING_CERTIFICATE_PUBLIC_PASSWORD]",
            "[SYSTEM_PWD]",
            "[KEY_SOURCE]"
        };

        /// <summary>
        /// The combined dictionary of all the redaction rules and more importantly match the variable provided to determine how it should be redacted
        /// </summary>
        public static Dictionary<string, VariableRedactionType> RedactedVariables
        {
            // Built once on first read from the pattern dictionary plus each EncryptedVariables
            // name, added as a Normal pattern unless that exact key is already present. These
            // names become unanchored regular expressions, so "KEY_SOURCE" can also match a longer
            // name such as "OLD_KEY_SOURCE".
            get
            {
                // A null field is the signal to rebuild; the setter nulls it so the next read
                // merges the new patterns with EncryptedVariables again.
                if (_combinedRedactedVariables == null)
                {
                    Log.Write("Build redaction dictionary.");
                    _combinedRedactedVariables = _redactedVariables;
                    foreach (string variable in EncryptedVariables)
                    {
                        //Stripping the brackets is needed in order to make a match later. 
                        var strippedToken = StripBrackets(variable);
                        if (!_combinedRedactedVariables.ContainsKey(strippedToken))
                        {
                            _combinedRedactedVariables.Add(strippedToken, VariableRedactionType.Normal);
                        }
                    }
                }
                return _combinedRedactedVariables;
            }
            // Replacing the patterns does not clear RedactionCache, so tokens already classified
            // keep their earlier verdict.
            set
            {
                _redactedVariables = value;
                _combinedRedactedVariables = null;
            }
        }

        /// <summary>
        /// In-memory combined redaction dictionary
        /// </summary>
        private static Dictionary<string, VariableRedactionType> _combinedRedactedVariables;

        /// <summary>
        /// A list of all splatted variables that belong to the Xml State Machine
        /// </summary>
        public static readonly List<string> XmlVariables = new List<string>
        {
            "[FORMS_LICENSEDATA]",
            "[FORMS_LICENSETEXT]",
            "[FORMS_EXPIRES]",
            "[FORMS_LICENSEKEY]",
            "[FORMS_LICENSETYPE]",
            "[FORMS_WFENAME]",
            "[FORMS_EXPIREDATE]",
            "[FORMS_MACHINEKEY]",
            "[FORMS_LICENSEDPRODUCT]",
            "[RUNTIMESID]",
            "[PREVK2SITENAME]",
            "[RUNTIME_PROCESSORS]",
            "[SFSID]",
            "[FORMS_PROCESSORS]",
            "[FORMS_USERS]",
            "[DESIGNER_LEGACY_AUTH]",
            "[RUNTIME_LEGACY_AUTH]",
            "[TRUSTFOUND_RUNTIME]",
            "[DE_FIELDNAME]",
            "[DE_FIELDNAME_SSL]",
            "[TRUSTFOUND_DESIGNER]",
            "[SP_CERT_THUMBPRINT_DE]",
            "[SP_GENERATE_CERT_PASS_DE]",
            "[PRIMARY_WORKSPACE]",
            "[PRIMARY_WORKSPACE_HOST]",
            "[PRIMARY_WORKSPACE_SCHEME]",
            "[K2SITENAME]",
            "[K2SITEURL]",
            "[K2SITEURL_SSL]",
            "[WORKSUSER]",
            "[K2APPPOOL_NET4]",
            "[K2APPPOOL]",
            "[K2SITEID]",
            "[K2SITEPORT]",
            "[OLD_K2SITEURL]",
            "[OLD_K2SITEURL_SSL]",
            "[RT_FIELDNAME]",
            "[RT_FIELDNAME_SSL]",
            "[USERSNAME]" 
        };


        /// <summary>
        /// A cache of redaction cases. If we don't match, then we want to remember that on the way out so we're only iterating the results once.
        /// </summary>
        public static Dictionary<string, VariableRedactionType> RedactionCache = new Dictionary<string, VariableRedactionType>();

        #endregion

        #region Is Redact 

        /// <summary>
        /// Classifies the token with ShouldRedact and registers the matching secret under a label
        /// naming the token. For example "[SQL_PASS]" matches ".*PASS$", so its value is decrypted
        /// and the cleartext is registered with the label "*Redacted: [SQL_PASS]*". The extraction
        /// helpers return an empty string when they find nothing, and that empty string is still
        /// passed to AddRedaction.
        /// </summary>
        public static void CheckVariableForRedaction(string token, string value)
        {
            var variableRedactionType = ShouldRedact(token);
            Log.WriteDebug($"{token} redaction type: {variableRedactionType}");
            switch (variableRedactionType)
            {
                case VariableRedactionType.Normal:
                    RedactionStore.AddRedaction(value, $"*Redacted: {token}*");
                    break;
                case VariableRedactionType.Password:
                    // The stored value goes through Encryption.DecryptAndDecode first, so the
                    // registered text is the decoded form rather than the stored one.
                    RedactionStore.AddRedaction(Encryption.DecryptAndDecode(value), $"*Redacted: {token}*");
                    break;
                case VariableRedactionType.ConnectionString:
                    RedactionStore.AddRedaction(ExtractPasswordFromConnectionString(value), $"*Redacted: {token} - PASSWORD*");
                    break;
                case VariableRedactionType.Arguments:
                    // Unlike the other cases, this label does not include the token name.
                    RedactionStore.AddRedaction(ExtractPasswordFromArgument(value), "*Password Redacted*");
                    break;
                case VariableRedactionType.None:
                    Log.WriteDebug("No need to redact");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Extracts password from an arguments string
        /// </summary>
        /// <param name="argumentsString">/username:installer /password:Password /namespaceName:"SPM.SmartObjects"</param>
        /// <returns></returns>
        public static string ExtractPasswordFromArgument(string argumentsString)
        {
            // Stays empty when no password switch is present, or when matching throws, as it does
            // on a null input.
            string password = string.Empty;
            try
            {

                Log.Write("Start.");
                // Each match is one switch: an optional leading / or -, the switch name in group
                // 2, then optionally ':' or '=' with the value in group 3, either a double-quoted
                // run or a run without spaces or quotes. For "/username:installer
                // /password:Password /namespaceName:"SPM.SmartObjects"" the second match has group
                // 2 "password" and group 3 "Password".
                var regex = new Regex(@"[\/-]?((\w+)(?:[=:](""[^""]+""|[^\s""]+))?)(?:\s+|$)");

                foreach (Match match in regex.Matches(argumentsString))
                {
                    // The switch name is compared case-insensitively, and the first password
                    // switch ends the search.
                    if (match.Groups[2].Value.Equals("password", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // TrimStart and TrimEnd strip every leading and trailing quote, so a
                        // quoted "a b" becomes a b with its inner space kept; a switch without a
                        // value has an empty group 3 and so yields an empty password.
                        password = match.Groups[3].Value.TrimStart('"').TrimEnd('"');
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not extract password from argument. Exception: {ex.Message}");
            }
            return password;
        }

        /// <summary>
        /// Passes a connection string and looks for password attributes as provided by SQL & CALRELIO connection strings
        /// </summary>
        /// <param name="connectionString">CALRELIO - Data Source=localhost;Password={password};Integrated Security=False;User ID=Administrator;Enlist=False;SecurityLabelName=CALRELIO;Authenticate=True;Pooling=True;
        /// SQL - Data Source=dbserver.example;Initial Catalog=CALRELIO;Integrated Security=SSPI;Password={password};User ID=sa</param>
        /// <returns>The password found in the connection string</returns>
        public static string ExtractPasswordFromConnectionString(string connectionString)
        {
            // Chooses the parser by content: strings containing "SecurityLabelName" or
            // "Autodiscover" (a case-sensitive test) are split by hand, and all others go through
            // SqlConnectionStringBuilder. Null or empty input, a missing password and a parse
            // exception all reach the empty-string return at the end.
            try
            {
                Log.WriteDebug("Extract password from connection string");
                if (!string.IsNullOrEmpty(connectionString))
                {
                    if (connectionString.Contains("SecurityLabelName") || connectionString.Contains("Autodiscover"))
                    //CALRELIO Secure String
                    {
                        Log.WriteDebug("CALRELIO Connection");
                        // Takes the first segment that begins with "Password=" in any casing;
                        // "Data Source=x;Password=p=q;User ID=y" yields "Password=p=q".
                        var item = connectionString.Split(';').FirstOrDefault(p => p.StartsWith("Password=", StringComparison.OrdinalIgnoreCase));

                        if (item == null)
                        {
                            Log.WriteDebug("No password found in string.");
                        }
                        else
                        {
                            // Splitting into at most two parts keeps any '=' inside the password,
                            // so "Password=p=q" returns "p=q".
                            return item.Split(new[] { '=' }, 2)[1];
                        }
                    }
                    else
                    //Assume SQL Connection String
                    {
                        Log.WriteDebug("SQL Connection");
                        // SqlConnectionStringBuilder throws ArgumentException on keywords it does
                        // not recognise, and the catch turns that into an empty result.
                        var sqlBuilder = new SqlConnectionStringBuilder(connectionString);
                        // An empty Password property means the string carries no password, so
                        // control falls through to the empty return.
                        if (!string.IsNullOrEmpty(sqlBuilder.Password))
                        {
                            return sqlBuilder.Password;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteDebug($"Connection should redact but we could not isolate a password: {e}");
            }
            Log.WriteDebug("No password found in the connection string.");
            return string.Empty;
        }

        /// <summary>
        /// Converts a wildcard pattern (* and ?) into a regular expression
        /// </summary>
        /// <param name="pattern">wildcard pattern</param>
        /// <returns></returns>
        public static string WildcardToRegex(string pattern)
        {
            // Escaping first makes every character literal, then the escaped * and ? become .* and
            // .; "*.kprx" becomes ".*\.kprx". The result has no anchors, so with Regex.IsMatch it
            // matches anywhere in the input.
            return Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".");
        }

        /// <summary>
        /// Removes the surrounding brackets from a variable token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string StripBrackets(string token)
        {
            // Trim removes every leading and trailing bracket, so "[[NAME]]" and "NAME" both
            // become "NAME"; brackets inside the name stay.
            return token.Trim('[', ']');
        }

        /// <summary>
        /// Determines how the given variable should be redacted, caching the result
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static VariableRedactionType ShouldRedact(string token)
        {
            // The cache is keyed by the token as passed, brackets included, so "[A]" and "A" are
            // classified and stored separately even though both strip to "A".
            if (!RedactionCache.ContainsKey(token))
            {
                var strippedToken = StripBrackets(token);
                bool matched = false;
                // Reading RedactedVariables builds the combined dictionary if needed. Patterns are
                // tried in the dictionary's enumeration order and the first match decides.
                // Matching is case-sensitive, so with the built-in patterns "SQL_PASS" matches
                // ".*PASS$" but "sql_pass" matches nothing.
                foreach (string pattern in RedactedVariables.Keys)
                {
                    if (Regex.IsMatch(strippedToken, pattern))
                    {
                        Log.Write($"Added redaction for: {token}");
                        RedactionCache.Add(token, RedactedVariables[pattern]);
                        matched = true;
                        break;
                    }
                }

                // Caching None means a non-secret token is run against the patterns only once.
                if (!matched)
                {
                    RedactionCache.Add(token, VariableRedactionType.None);
                }
            }
            return RedactionCache[token];
        }

        #endregion

        #region Value Parsed Out Of State Machine

        private static Dictionary<string, PropertyInfo> _accessiblePropertyVars;
        /// <summary>
        /// Reading either table while its field is null runs Load, which fills both. If Load stops
        /// on an exception, the partly filled tables are no longer null, so later reads return them
        /// as they are until ClearSmartVarCache or a setter replaces them.
        /// </summary>
        public static Dictionary<string, PropertyInfo> AccessiblePropertyVars
        {
            get
            {
                if (_accessiblePropertyVars == null)
                {
                    Load();
                }
                return _accessiblePropertyVars;
            }
            set
            {
                _accessiblePropertyVars = value;
            }
        }

        private static Dictionary<string, MethodInfo> _accessibleMethodVars;
        /// <summary>
        /// Same lazy rule as AccessiblePropertyVars; one Load fills both tables, so only the first
        /// read of either one triggers the assembly scan.
        /// </summary>
        public static Dictionary<string, MethodInfo> AccessibleMethodVars
        {
            get
            {
                if (_accessibleMethodVars == null)
                {
                    Load();
                }
                return _accessibleMethodVars;
            }
            set
            {
                _accessibleMethodVars = value;
            }
        }

        /// <summary>
        /// Utility method for converting the current machine's name into a redacted variable
        /// </summary>
        /// <returns></returns>
        public static string MachineVariable => $"[{Environment.MachineName}]";

        #endregion

        #region Environment Variables

        /// <summary>
        /// Filled by the first GetEnvironmentVariables call and returned unchanged after that;
        /// nothing in this class resets it.
        /// </summary>
        private static VariableCollection EnvironmentVariables { get; set; }


        /// <summary>
        /// For test automation purposes. Clears the cases of the property and method vars generated by load
        /// </summary>
        public static void ClearSmartVarCache()
        {
            // Nulling both fields makes the next read of either property run Load again and rescan
            // the folder.
            _accessiblePropertyVars = null;
            _accessibleMethodVars = null;
        }

        /// <summary>
        /// Loads any variable from SmartVars from DLLs in the current folder.
        /// </summary>
        private static void Load()
        {
            // Assigning through the setters replaces any earlier tables, so a reload starts empty
            // rather than merging with old entries.
            AccessiblePropertyVars = new Dictionary<string, PropertyInfo>();
            AccessibleMethodVars = new Dictionary<string, MethodInfo>();

            // Only the top level of the current folder is scanned, for files whose names match
            // either search pattern.
            var directoryPaths = new List<string> { DefaultFolderPaths.CurrentFolder };

            var searchPatterns = "SourceCode.Install*dll|SourceCode.Configuration*dll".Split('|');

            var assemblies = new List<string>();


            foreach (var path in directoryPaths)
            {
                foreach (var pattern in searchPatterns)
                {
                    assemblies.AddRange(Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly));
                }
            }

            // Distinct drops any path listed more than once, so no assembly is loaded and scanned
            // twice.
            assemblies = assemblies.Distinct().ToList();


            // One try covers the whole scan, so an exception from LoadFile or GetTypes stops all
            // remaining assemblies and keeps whatever entries were added before it.
            try
            {
                foreach (var classFile in assemblies)
                {
                    Log.Write($"Loading SmartVars for : {classFile}");
                    Assembly libraryAssembly = Assembly.LoadFile(classFile);

                    var types = libraryAssembly.GetTypes();
                    foreach (Type type in types)
                    {
                        // Only public static members are taken, because they are later read and
                        // invoked with a null target.
                        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (prop.IsDefined(typeof(AvailableAsVariable), false))
                            {
                                // As in the method branch, a name or alias already taken keeps its
                                // first entry.
                                if (!AccessiblePropertyVars.ContainsKey(prop.Name)) AccessiblePropertyVars.Add(prop.Name, prop);
                                Log.Write($"Loaded property type: {prop.Name}");
                                // Aliases come from the last AvailableAsVariable attribute on the
                                // property, and each alias maps to the same PropertyInfo unless
                                // that key is already taken.
                                foreach (var alliase in ((AvailableAsVariable[])prop.GetCustomAttributes(typeof(AvailableAsVariable), false)).Last().Alliases)
                                {
                                    if (!AccessiblePropertyVars.ContainsKey(alliase)) AccessiblePropertyVars.Add(alliase, prop);
                                }
                            }
                        }

                        // Overloads share a name, so only the first overload found is kept under
                        // that name; a later one is reachable only through an alias not yet taken.
                        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (method.IsDefined(typeof(AvailableAsVariable), false))
                            {
                                // Tracks whether the method got at least one key, its name or an
                                // alias, so a method that is fully shadowed is logged as an error
                                // instead of vanishing silently.
                                bool addMethod = false;
                                if (!AccessibleMethodVars.ContainsKey(method.Name))
                                {
                                    AccessibleMethodVars.Add(method.Name, method);
                                    Log.Write($"Loaded method type: {method.Name}");
                                    addMethod = true;
                                }

                                foreach (var alliase in ((AvailableAsVariable[])method.GetCustomAttributes(typeof(AvailableAsVariable), false)).Last().Alliases)
                                {
                                    if (!AccessibleMethodVars.ContainsKey(alliase))
                                    {
                                        AccessibleMethodVars.Add(alliase, method);
                                        Log.Write($"Loaded method alias: {alliase}");
                                        addMethod = true;
                                    }
                                }

                                if(!addMethod)
                                {
                                    Log.WriteError($"SmartVariable method not added, since its name or aliases are not unique. Method name: {method.DeclaringType}.{method.Name}");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write($"Could not finish loading SmartVars. Exception: {e.Message}");
            }
        }
        #endregion

        #region SmartVars

        /// <summary>
        /// Utility method for generating GUIDs for use in variables
        /// </summary>
        /// <example>%@GetGuid%</example>
        /// <example>[@GetGuid]</example>
        /// <returns>GUID string</returns>
        [AvailableAsVariable]
        public static string GetGuid()
        {
            // Each evaluation invokes this again, so every use returns a new GUID in the default
            // hyphenated format.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Utility method for appending one string to another
        /// </summary>
        /// <example>%@Combine(Path%\Web.config)</example>
        /// <example>[@Combine([Path],\Web.config)]</example>
        /// <param name="token1">string to insert in string</param>
        /// <param name="token2">string to append to</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string Combine(string token1, string token2)
        {
            // Plain concatenation with no separator; "C:\App" and "\Web.config" give
            // "C:\App\Web.config".
            return token1 + token2;
        }

        /// <summary>
        /// Compare if two string are equal, case sensitive
        /// </summary>
        /// <example>%@Equals(abc;;abc)%</example>
        /// <example>[@Equals(abc;;abc)]</example>
        /// <param name="token1">first string</param>
        /// <param name="token2">second string</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool Equals(string token1, string token2)
        {
            // Ordinal, case-sensitive comparison; two nulls are equal, and null never equals an
            // empty string.
            return string.Equals(token1, token2);
        }

        /// <summary>
        /// Check if source string contains substring value
        /// </summary>
        /// <example>%@Contains(abc;;abc)%</example>
        /// <example>[@Contains(abc;;abc)]</example>
        /// <param name="input">string to check</param>
        /// <param name="value">string to be checked with</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool Contains(string input, string value)
        {
            // Ordinal, case-sensitive search; an empty value always returns true, and a null
            // argument throws.
            return input.Contains(value);
        }

        /// <summary>
        /// Replace string valueToReplace with string replacementValue in input string.
        /// </summary>
        /// <example>%@Replace(abc;;w;;abc)%</example>
        /// <example>[@Replace(abc;;w;;abc)]</example>
        /// <param name="input"></param>
        /// <param name="valueToReplace"></param>
        /// <param name="replacementValue"></param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string Replace(string input, string valueToReplace, string replacementValue)
        {
            // Replaces every occurrence, ordinal and case-sensitive; an empty valueToReplace
            // throws ArgumentException, and a null replacementValue removes the matches.
            return input.Replace(valueToReplace, replacementValue);
        }


        /// <summary>
        /// Cascade eval of smart variable strings
        /// </summary>
        /// <param name="token"></param>
        /// <example>[@RemoveChars([BaseTfsTemplateFullFileName];;@Equals([BaseTfsTemplateFullFileName],*.kprx);;File.kprx)]</example>
        /// <returns></returns>
        [AvailableAsVariable("GetSmartVar")]
        public static string GetSmartVariable(string token)
        {

            // Null or empty input returns before any store lookup or logging.
            if (String.IsNullOrEmpty(token))
                return string.Empty;

            Log.WriteDebug($"Get smart variable: {token}");

            // The store substitutes known variables first, so the expression below is evaluated
            // with plain variables already expanded.
            string returnValue = Store.Variables.ReplaceVariables(token, false);

            // Only tokens that begin with '[' are evaluated as smart expressions. Anything else,
            // including plain argument text such as "abc", is returned after store substitution
            // alone, which is how the recursive calls below turn plain arguments into values.
            if (token.StartsWith("[")) //is Smart
            {
                //values cannot be retrieved from environment variables
                string tokenName = returnValue.Trim('[', ']');
                Log.WriteDebug($"Variable expression: {tokenName}");
                // A property name needs no parentheses. Its value is read with a null target
                // because only static properties were loaded, and a property returning null throws
                // on ToString.
                if (AccessiblePropertyVars.ContainsKey(tokenName))
                {
                    Log.WriteDebug("Found matching property");
                    returnValue = AccessiblePropertyVars[tokenName].GetValue(null).ToString();
                }
                else
                {
                    // Splitting on the first '(' separates the member name from its argument text:
                    // "Equals(abc;;abc)" gives "Equals" and "abc;;abc)". A token without '('
                    // yields one piece, so First and Last are the same string.
                    var tokenParams = tokenName.Split(new[] { '(' }, 2);
                    tokenName = tokenParams.First();
                    // When neither table knows the name, returnValue keeps the store's result with
                    // its brackets, and only environment expansion is applied below.
                    if (AccessibleMethodVars.ContainsKey(tokenName))
                    {
                        Log.WriteDebug("Found matching method");
                        MethodInfo accessibleMethodVar = AccessibleMethodVars[tokenName];

                        ParameterInfo[] accessibleMethodVarParameters = accessibleMethodVar.GetParameters();

                        // A method with no parameters is invoked without arguments, and any text
                        // between its parentheses is ignored.
                        if (accessibleMethodVarParameters.Length == 0)
                        {
                            Log.WriteDebug("No parameters required invoke.");
                            returnValue = accessibleMethodVar.Invoke(null, null).ToString();
                        }
                        else //method
                        {
                            // Trim strips every ')' at both ends of the argument text, so
                            // "Not([X])" leaves "[X]" as the argument text.
                            var tokenParamsValues = tokenParams.Last().Trim(')');
                            var parameters = new object[] { tokenParamsValues };
                            // If passes its whole argument text as one parameter, and so does a
                            // one-parameter method whose argument text is bracketed. Every other
                            // method splits its arguments on ";;".
                            if (accessibleMethodVar.Name != "If")
                            {
                                // For "[Equals(abc;;abc)]" the argument text "abc;;abc" splits
                                // into "abc" and "abc". A one-parameter method given "[FLAG]"
                                // keeps the whole bracketed text as its single argument, even if
                                // it contains ";;".
                                if (accessibleMethodVarParameters.Length > 1 || !tokenParamsValues.StartsWith("[") || !tokenParamsValues.EndsWith("]"))
                                {
                                    // Exempt [If(1==1;;[Resolve1];;[Resolve2])] from split. [Resolve1] can contain "..;;.."
                                    parameters = tokenParamsValues.Split(new[] { ";;" }, StringSplitOptions.None).ToArray<object>();
                                }
                            }


                            Log.WriteDebug($"Parsing {parameters.Length} params.");
                            // Each argument is resolved by a recursive GetSmartVariable call
                            // before conversion, so bracketed arguments are evaluated innermost
                            // first and plain ones only get store substitution. The index walks
                            // the parameter list, so more pieces than parameters throws
                            // IndexOutOfRangeException and fewer makes Invoke throw; neither is
                            // caught here.
                            for (var i = 0; i < parameters.Length; i++)
                            {
                                parameters[i] = TypeConverter.ConvertToType(accessibleMethodVarParameters[i].ParameterType, GetSmartVariable(parameters[i].ToString()));
                            }
                            Log.WriteDebug($"Invoke method '{accessibleMethodVar.Name}'");
                            // The null-conditional keeps a null return as null instead of
                            // throwing, and a bool result becomes "True" or "False".
                            returnValue = accessibleMethodVar.Invoke(null, parameters)?.ToString();
                        }
                    }
                }
                // Expansion runs after the member, so %NAME% text that a method returns is
                // expanded too; non-smart tokens skip this step.
                returnValue = ReplaceEnvironmentVariable(returnValue);
                Log.Write($"Return {token}: '{returnValue ?? string.Empty}'");
            }
            else
            {
                //Value is already replaced return the just the value
                Log.WriteDebug("Not a variable, return value");
            }

            //Replace variables after calling Smart Method. This is needed for [LoadStaticProperties(className)] method 
            returnValue = Store.Variables.ReplaceVariables(returnValue, false);
            return returnValue;
        }

        public static string ReplaceEnvironmentVariable(string value)
        {
            // Text without '%', including null, is returned untouched without calling the
            // expansion.
            if (string.IsNullOrEmpty(value) || !value.Contains("%"))
                return value;

            try
            {
                // Undefined names are left as written, so "%NOPE%\x" comes back unchanged.
                value = Environment.ExpandEnvironmentVariables(value);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not replace environment variable. Exception: {ex.Message}");
            }

            return value;
        }

        /// <summary>
        /// Utility method for negating a boolean string
        /// </summary>
        /// <example>%@Not(False)%</example>
        /// <example>%@Not(True)%</example>
        /// <example>[@Not(False)]</example>
        /// <example>[@Not(True)]</example>
        /// <param name="input">string of value false or true</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool Not(string input)
        {
            // Convert.ToBoolean accepts "True" or "False" in any casing with surrounding spaces.
            // Null converts to false, so Not(null) is true, and any other text throws
            // FormatException.
            return !Convert.ToBoolean(input);
        }
        #endregion

        #region Helper Methods
        public static VariableCollection GetEnvironmentVariables()
        {
            // Built on the first call and then reused, so user names and folder paths reflect the
            // environment at that moment only.
            if (EnvironmentVariables == null)
            {
                // A missing variable gives an empty path. Otherwise the value is lower-cased and
                // "tools" replaced by "IDE", which turns a path ending in "common7\tools\" into
                // one ending in "common7\IDE\".
                string vs10Path = Environment.GetEnvironmentVariable("VS100COMNTOOLS") != null ? Environment.GetEnvironmentVariable("VS100COMNTOOLS").ToLower().Replace("tools", "IDE") : string.Empty;
                string vs11Path = Environment.GetEnvironmentVariable("VS110COMNTOOLS") != null ? Environment.GetEnvironmentVariable("VS110COMNTOOLS").ToLower().Replace("tools", "IDE") : string.Empty;
                string vs12Path = Environment.GetEnvironmentVariable("VS120COMNTOOLS") != null ? Environment.GetEnvironmentVariable("VS120COMNTOOLS").ToLower().Replace("tools", "IDE") : string.Empty;
                string vs15Path = Environment.GetEnvironmentVariable("VS140COMNTOOLS") != null ? Environment.GetEnvironmentVariable("VS140COMNTOOLS").ToLower().Replace("tools", "IDE") : string.Empty;

                VariableType environment = VariableType.Environment;
                // [Common64] and [Program_Files_64] replace "Program Files (x86)" with "Program
                // Files", which changes the path only when the folder was reported under the x86
                // directory. The framework entries choose the 64-bit path when IntPtr.Size is 8.
                // With an empty VS path, Path.Combine returns the relative part alone and
                // GetFullPath resolves it against the current directory.
                EnvironmentVariables = new VariableCollection
                {
                    new Variable("[GlobalAssemblyCache]", @"![GAC]!", environment),
                    new Variable("[Common]", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), environment),
                    new Variable("[Common64]", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles).Replace("Program Files (x86)", "Program Files"), environment),
                    new Variable("[Program_Files]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), environment),
                    new Variable("[Program_Files_64]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("Program Files (x86)", "Program Files"), environment),
                    new Variable("[StartMenu]", Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), environment),
                    new Variable("[VS10DIR]", vs10Path, environment),
                    new Variable("[VS11DIR]", vs11Path, environment),
                    new Variable("[VS12DIR]", vs12Path, environment),
                    new Variable("[VS15DIR]", vs15Path, environment),
                    new Variable("[VS12ExtensionsFolder]", Path.GetFullPath(Path.Combine(vs12Path, @"..\IDE\Extensions\CALRELIO\")),environment),
                    new Variable("[VS14ExtensionsFolder]", Path.GetFullPath(Path.Combine(vs15Path,@"..\IDE\Extensions\CALRELIO\")), environment),
                    new Variable("[Windows_Install_Dir]", Environment.GetFolderPath(Environment.SpecialFolder.Windows), environment),
                    new Variable("[SYSTEMDRIVE]", $"{Environment.GetEnvironmentVariable("SystemDrive")}\\", environment),
                    new Variable("[PROGRAMDATA]", $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\", environment),
                    new Variable("[ProgramFilesFolder]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), environment),
                    new Variable("[COMMONAPPDATA]", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), environment),
                    new Variable("[SOURCECODECOMMONAPPDATA]", Path.Combine(DefaultFolderPaths.InstallDir, @"Configuration\"), environment),
                    new Variable("[NETBIOSNAME]", Environment.UserDomainName == "User Manager" ? Environment.MachineName : Environment.UserDomainName, environment),
                    new Variable("[HOST]", Environment.MachineName, environment),
                    new Variable("[INSTALLUSER]", WindowsIdentity.GetCurrent().Name, environment),
                    new Variable("[INSTALLUSERNAME]", Environment.UserName, environment),
                    new Variable("[NET4FRAMEWORKARCH]", DefaultFolderPaths.GetFrameworkPath(DefaultFolderPaths.DotNetVersion.Net40, IntPtr.Size == 8), environment),
                    new Variable("[NET2FRAMEWORKARCH]", DefaultFolderPaths.GetFrameworkPath(DefaultFolderPaths.DotNetVersion.Net20, IntPtr.Size == 8), environment),
                    new Variable("[WINDOWSDIRECTORY]", Environment.GetEnvironmentVariable("windir") + "\\", environment)
                };

                // The full collection is logged at debug level once, when it is first built.
                Log.WriteDebug("Current environment variables:");
                foreach (Variable variable in EnvironmentVariables)
                {
                    Log.WriteDebug($"{variable.Name}: {variable.Value}");
                }
            }
            return EnvironmentVariables;
        }
        #endregion

        #region Non-smart Variables

        /// <summary>
        /// Determines if the given variable is listed as a variable which needs to be retrieved from the Xml State Machine.
        /// </summary>
        /// <param name="sToken"></param>
        /// <returns></returns>
        public static bool VariableOnXmlList(string sToken)
        {
            // Exact, case-sensitive match with the brackets included: "[K2SITENAME]" is found, but
            // "K2SITENAME" and "[k2sitename]" are not.
            return XmlVariables.Contains(sToken);
        }

        #endregion

        #region Install Type

        /// <summary>
        /// Returns the current install State from previous install properties
        /// </summary>
        /// <example>%GetCurrentInstallState%</example>
        /// <example>[GetCurrentInstallState]</example>
        /// <returns></returns>

        [AvailableAsVariable]
        public static string GetCurrentInstallState()
        {
            // Every install-type check goes through here, so each of them throws while
            // [CURRENT_INSTALL_STATE] is unset or empty.
            var state = Store.GetVariable("[CURRENT_INSTALL_STATE]");
            if (string.IsNullOrEmpty(state))
                throw new Exception("Unable to determine current install state [CURRENT_INSTALL_STATE] variable not set.");

            return state;
        }

        /// <summary>
        ///  Checks if installer is running in a given mode (install, update, repair, modify, reconfig or remove)
        /// </summary>
        /// <example>%IsInstallType(Install)%</example>
        /// <example>[IsInstallType(Install)]</example>
        /// <param name="typeName"></param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsInstallType(string typeName)
        {
            // Invariant-culture, case-insensitive comparison, so "install" matches a stored
            // "Install".
            return GetCurrentInstallState().Equals(typeName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks if installer is in Update from previous install mode
        /// </summary>
        /// <example>%IsUpdate%</example>
        /// <example>[IsUpdate]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsUpdate()
        {
            return IsInstallType("Update");
        }

        /// <summary>
        /// Checks if installer is in Clean Install Mode
        /// </summary>
        /// <example>%IsCleanInstall%</example>
        /// <example>[IsCleanInstall]</example>
        /// <returns></returns>
        [AvailableAsVariable("IsClean")]
        public static bool IsCleanInstall()
        {
            return IsInstallType("Install");
        }

        /// <summary>
        /// Checks if installer is in Clean Install or Repair Mode
        /// </summary>
        /// <example>%IsCleanInstallOrRepair%</example>
        /// <example>[IsCleanInstallOrRepair]</example>
        /// <returns></returns>
        [AvailableAsVariable("IsCleanOrRepair")]
        public static bool IsCleanInstallOrRepair()
        {
            // Reads the state up to twice; the second read happens only when the first comparison
            // fails.
            return IsInstallType("Install") || IsInstallType("Repair");
        }

        /// <summary>
        /// Checks if installer is in Repair Mode
        /// </summary>
        /// <example>%IsRepair%</example>
        /// <example>[IsRepair]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsRepair()
        {
            return IsInstallType("Repair");
        }

        /// <summary>
        /// Checks if installer is in Modify Mode
        /// </summary>
        /// <example>%IsModify%</example>
        /// <example>[IsModify]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsModify()
        {
            return IsInstallType("Modify");
        }

        /// <summary>
        /// Checks if installer is in Reconfigure Mode
        /// </summary>
        /// <example>%IsReconfigure%</example>
        /// <example>[IsReconfigure]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsReconfigure()
        {
            // The reconfigure mode is compared under the name "Configure", not "Reconfigure".
            return IsInstallType("Configure");
        }

        /// <summary>
        /// Checks if installer is in Remove Mode
        /// </summary>
        /// <example>%IsRemove%</example>
        /// <example>[IsRemove]</example>
        /// <returns></returns>
        [AvailableAsVariable("IsUninstall")]
        public static bool IsRemove()
        {
            return IsInstallType("Remove");
        }

        #endregion

        #region XML



        public static VariableCollection GetVariablesFromOldInputFile(string file)
        {
            // XmlDocument.Load throws on a missing file or malformed XML, and nothing here catches
            // it.
            XmlDocument xmlInputDoc = new XmlDocument();
            xmlInputDoc.Load(file);
            VariableCollection items = new VariableCollection();

            // Only add elements under a VARIABLES child of the root are read. Each becomes a
            // Normal variable, passed to Add in document order, duplicates included.
            foreach (XmlElement element in xmlInputDoc.DocumentElement.SelectNodes("VARIABLES/add"))
            {
                string key = element.GetAttribute("key");
                string value;
                // Keys beginning with "[XML_" take the element's text, including the text of child
                // elements, instead of the value attribute.
                if (key.StartsWith("[XML_"))
                {
                    value = element.InnerText;
                }
                else
                {

                    try
                    {
                        // GetAttribute returns an empty string when the attribute is missing,
                        // which leads into the fallback below.
                        value = element.GetAttribute("value");
                    }
                    catch
                    {
                        value = string.Empty;
                    }

                    if (string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // The inner XML is used only when there is no text, which keeps child
                            // markup. "&quot;" is turned back into a quote character because it
                            // stays escaped inside InnerXml.
                            value = (!string.IsNullOrEmpty(element.InnerText)) ? element.InnerText.Replace("&quot;", "\"") : element.InnerXml.Replace("&quot;", "\"");
                        }
                        catch
                        {
                            value = string.Empty;
                        }
                    }
                }
                items.Add(new Variable(key, value, VariableType.Normal));
            }

            return items;
        }



        #endregion

        #region States

        /// <summary>
        /// Checks if installer was run quietly (silently).
        /// </summary>
        /// <example>%IsSilentInstall%</example>
        /// <example>[IsSilentInstall]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool IsSilentInstall()
        {
            // Passes the process arguments, where element 0 is the program path, so the switches
            // start at element 1.
            return IsSilentInstall(Environment.GetCommandLineArgs().ToList());
        }

        /// <summary>
        /// Returns true when any element contains "/OUTPUT" or "/INSTALL", or when the second
        /// element is "/NOUI" and any element contains "/UPDATE"; all are case-insensitive
        /// substring tests. For "setup.exe /NOUI /UPDATE" the loop reaches "/UPDATE" and returns
        /// true, while "setup.exe /UPDATE" returns false.
        /// </summary>
        public static bool IsSilentInstall(List<string> commandLineArgs)
        {
            bool result = false;

            foreach (string i in commandLineArgs)
            {
                // The count and each argument are logged on every pass, up to the one that ends
                // the loop.
                Log.Write($"CommandLineArgs {commandLineArgs.Count}");
                Log.Write($"CommandLineArgs {i}");

                if (commandLineArgs.Count > 1 && String.Equals(commandLineArgs[1], "/NOUI", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Write("CommandLIneArgs NOUI");
                    if (i.IndexOf("/UPDATE", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Log.Write("CommandLIneArgs UPDATE");
                        result = true;
                        break;
                    }
                }

                // Because these are substring tests, an argument such as "/INSTALLDIR=C:\x" also
                // counts as /INSTALL.
                if (i.IndexOf("/OUTPUT", StringComparison.OrdinalIgnoreCase) >= 0 || i.IndexOf("/INSTALL", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        #endregion

        #region Version/OS

        /// <summary>
        /// Checks if the operating system bitness = 32
        /// </summary>
        /// <example>%Is32Bit%</example>
        /// <example>[Is32Bit]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool Is32Bit()
        {
            // Reports the operating system's bitness, not the process's, so a 32-bit process on
            // 64-bit Windows still gets false.
            return !Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Checks if the operating system bitness = 64
        /// </summary>
        /// <example>%Is64Bit%</example>
        /// <example>[Is64Bit]</example>
        /// <returns></returns>
        [AvailableAsVariable]
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        #endregion

        /// <summary>
        /// Utility method for appending a string to a user name
        /// </summary>
        /// <example>%FullyQualifiedUser(NT AUTHORITY;;SYSTEM)%</example>
        /// <example>[FullyQualifiedUser(NT AUTHORITY;;SYSTEM)]</example>
        /// <param name="label">label to put in sting</param>
        /// <param name="user"> username make sure that this string doesn't contain :</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string FullyQualifiedUser(string label, string user)
        {
            // No escaping is applied: "NT AUTHORITY;;SYSTEM", evaluated as a smart variable,
            // passes "NT AUTHORITY" and "SYSTEM" and gives "NT AUTHORITY:SYSTEM".
            return $"{label}:{user}";
        }

        /// <summary>
        /// Lists store variable names as stored, then every property key in brackets, then each
        /// method key with its parameter signature; aliases appear as separate entries. Reading the
        /// two tables runs Load if it has not run yet.
        /// </summary>
        public static List<string> AllAvailableVariables()
        {
            var returnList = Store.Variables.Select(v => v.Name).ToList();
            returnList.AddRange(AccessiblePropertyVars.Keys.Select(v => $"[{v}]"));

            foreach (var methodVar in AccessibleMethodVars)
            {
                var name = $"[{methodVar.Key}(";
                foreach (var arguments in methodVar.Value.GetParameters())
                {
                    name += $"{arguments.ParameterType.Name} {arguments.Name};;";
                }
                // Replace builds "[Replace(String input;;String valueToReplace;;String
                // replacementValue;;", and the trims drop the trailing ";;" before ")]" is
                // appended; GetGuid gives "[GetGuid()]".
                name = name.Trim().Trim(';').Trim(';') + ")]";
                returnList.Add(name);
            }
            return returnList;
        }

        #region Container

        /// <summary>
        /// Reads [CONTAINER] from the store; a missing variable, or text that bool.TryParse
        /// rejects, yields false, while "True" in any casing yields true.
        /// </summary>
        [AvailableAsVariable]
        public static bool IsContainer()
        {
            bool result = false;
            if (Store.VariableExists("[CONTAINER]"))
            {
                bool.TryParse(Store.GetVariable("[CONTAINER]"), out result);
            }

            return result;
        }


        #endregion

        #region VS Extensions


        /// <summary>
        /// Each data element directly under the root becomes a Normal variable, named by its name
        /// attribute and valued by the text of its value child. A data element lacking either
        /// throws NullReferenceException, and Load throws on a missing or malformed file.
        /// </summary>
        public static VariableCollection GetResourceVariables(string file)
        {
            VariableCollection items = new VariableCollection();

            XmlDocument xmlResourceDoc = new XmlDocument();
            xmlResourceDoc.Load(file);

            foreach (XmlNode element in xmlResourceDoc.DocumentElement.SelectNodes("data"))
            {
                items.Add(new Variable(element.Attributes["name"].Value, element.SelectSingleNode("value").InnerText, VariableType.Normal));
            }

            return items;
        }



        #endregion

    }
}
