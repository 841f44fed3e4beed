/*
 * Turns one XML element into a T-SQL script that inserts or updates a row in a table of the
 * Identity schema, with an optional condition that gates it. The constructor takes the element
 * name as the kind of row and splits the attributes into a Condition string and a set of column
 * values. ReplaceToken should run before ConditionValid or GetScript is read, because both use the
 * stored strings as they stand. GetScript fills the chosen template with the values by position
 * and then rewrites quoted NULL literals as real SQL NULLs.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SourceCode.Install.Logging;

    internal class ClaimsConfig
    {
        #region Fields
        /// <summary>
        /// Element name, such as ClaimIssuer or ClaimRealm, that selects the SQL template in
        /// GetScript.
        /// </summary>
        private readonly string _type;
        /// <summary>
        /// Attribute values other than Condition, keyed by attribute name; GetScript uses only the
        /// values, by position.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new();
        #endregion

        #region Constructors
        public ClaimsConfig(System.Xml.XmlNode configNode)
        {
            Log.Write($"Load claims config node: {configNode.InnerXml}");
            _type = configNode.Name;
            Condition = string.Empty;
            foreach (System.Xml.XmlAttribute property in configNode.Attributes)
            {
                if (property.Name == "Condition")
                {
                    Condition = property.Value;
                }
                else
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key, but XML does not
                    // allow repeated attribute names on one element, so that case cannot come from
                    // parsed input.
                    _properties.Add(property.Name, property.Value);
                }
            }
        }
        #endregion

        #region Properties
        public string Condition { get; set; }

        /// <summary>
        /// An empty Condition always passes. For "A=A|A=B", the first test passes and the OR result
        /// is true at once; for "A=A&amp;A=B", the second test fails and the AND result is false.
        /// </summary>
        public bool ConditionValid
        {
            get
            {
                if (string.IsNullOrEmpty(Condition))
                {
                    return true;
                }

                Log.Write($"Check condition: {Condition}");
                // Only one kind of separator is used: any '|' makes the whole string an OR list,
                // otherwise it is split on '&'. A mixed string such as "a=b&c=d|e=f" is split only
                // on '|'.
                var separator = Condition.Contains("|") ? '|' : '&';
                // AND starts true and waits for a failure; OR starts false and waits for a pass.
                var overallResult = separator.Equals('&');
                foreach (var expression in Condition.Split(separator))
                {
                    // Each term must contain '='; without it cond[1] is out of range and the
                    // getter throws.
                    var cond = expression.Split('=');
                    Log.Write($"Check if {cond[0]} == {cond[1]}");
                    // Leading '!' marks are stripped from both sides before the case-insensitive
                    // compare, so "!X=x" compares X with x and then inverts the result.
                    var result = cond[0].TrimStart('!').Equals(cond[1].TrimStart('!'), StringComparison.OrdinalIgnoreCase);
                    // A '!' on either side, or on both, inverts the result only once.
                    if (cond[0].StartsWith("!") || cond[1].StartsWith("!"))
                    {
                        result = !result;
                    }

                    if (result)
                    {
                        Log.Write("Condition passed");
                        if (separator == '|')
                        {
                            overallResult = true;
                            break;
                        }
                    }
                    else
                    {
                        Log.Write("Condition failed");
                        if (separator == '&')
                        {
                            overallResult = false;
                            break;
                        }
                    }

                    // Logged only when the loop keeps going, because the deciding term ends it
                    // with a break.
                    Log.Write($"Condition valid: {overallResult}");
                }

                return overallResult;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// allowUpdate is read only for ClaimIssuer. ClaimTypeMapping and ClaimRealm always get an
        /// ELSE UPDATE, and the other kinds only ever insert when no matching row exists.
        /// </summary>
        public string GetScript(bool allowUpdate)
        {
            Log.Write($"Get script, AllowUpdate scripts: {allowUpdate}");
            var sql = string.Empty;
            // An element name not listed here leaves sql empty, so the method returns an empty
            // string.
            switch (_type)
            {
                case "ClaimIssuer":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimIssuer] WHERE [Issuer] = '{1}' ) ";
                    sql += "BEGIN ";
                    // [GETID:...] uses square brackets, not braces, so string.Format passes it
                    // through unchanged.
                    sql += GetIdentityInsertString(_type, "INSERT [Identity].[ClaimIssuer] ([ID], [Name], [Issuer], [Thumbprint], [Description], [Uri], [UseForLogin]) VALUES ([GETID:Identity|ClaimIssuer], N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', {5}) ");
                    sql += "END ";
                    if (allowUpdate)
                    {
                        Log.Write("Do not skip update section of script");
                        sql += "ELSE ";
                        sql += "UPDATE [Identity].[ClaimIssuer] SET [Name] = N'{0}', [Description] = N'{3}', [Issuer] = N'{1}', [Thumbprint] = N'{2}', [Uri] = N'{4}', [UseForLogin]={5}  WHERE [Name] = '{0}' ";
                    }

                    break;
                case "ClaimTypeMapping":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimTypeMapping] WHERE [IssuerID]= '{0}' AND [SecurityLabel] = '{1}' AND [NameIdentityIssuer] = '{3}' ) ";
                    sql += "BEGIN ";
                    sql += GetIdentityInsertString(_type, "INSERT [Identity].[ClaimTypeMapping] ([ID], [IssuerID], [SecurityLabel], [ClaimTypeInfo], [NameIdentityIssuer], [GroupSPSTSRSTR], [UserSPSTSRSTR]) VALUES ([GETID:Identity|ClaimTypeMapping], {0}, N'{1}', '{2}', '{3}', '{4}', '{5}') ");
                    sql += "END ";
                    sql += "ELSE ";
                    sql += "UPDATE [Identity].[ClaimTypeMapping] SET [IssuerID] = N'{0}', [SecurityLabel] = N'{1}', [ClaimTypeInfo] = N'{2}', [NameIdentityIssuer] = N'{3}', [GroupSPSTSRSTR]='{4}', [UserSPSTSRSTR]='{5}' WHERE [SecurityLabel] = '{1}' AND [NameIdentityIssuer] = '{3}' ";
                    break;
                case "ClaimTypeMap":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimTypeMap] WHERE [ClaimMappingType] = '{1}' AND [OriginalIssuer] = '{2}' AND [ClaimTypeMappingID] = '{0}' ) BEGIN ";
                    sql += GetIdentityInsertString(_type, "INSERT [Identity].[ClaimTypeMap] ([ID], [ClaimTypeMappingID], [ClaimMappingType], [OriginalIssuer], [ClaimType], [ClaimValue]) VALUES ([GETID:Identity|ClaimTypeMap], {0}, N'{1}', N'{2}', N'{3}', '{4}') ");
                    sql += "END ";
                    break;
                case "ClaimType":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimType] WHERE [ClaimType] = '{0}' ) ";
                    // ClaimType and ClaimRealmIssuer supply no ID column, so they are not wrapped
                    // in IDENTITY_INSERT.
                    sql += "INSERT [Identity].[ClaimType] ([ClaimType]) VALUES (N'{0}') ";
                    break;
                case "ClaimRealm":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimRealm] WHERE [RealmUri] = '{0}' ) ";
                    sql += "BEGIN ";
                    sql += GetIdentityInsertString(_type, "INSERT [Identity].[ClaimRealm] ([ID], [RealmUri], [HomeRealm], [Freshness], [SignOutReplyUri], [ReplyUri], [PersistentCookiesOnPassiveRedirects]) VALUES ([GETID:Identity|ClaimRealm], N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', {5}) ");
                    sql += "END ";
                    sql += "ELSE ";
                    sql += "UPDATE [Identity].[ClaimRealm] SET [RealmUri] = N'{0}', [Freshness] = N'{2}', [SignOutReplyUri] = N'{3}', [ReplyUri] = N'{4}', [PersistentCookiesOnPassiveRedirects]={5}  WHERE [RealmUri] = '{0}' ";
                    break;
                case "ClaimRealmIssuer":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimRealmIssuer] WHERE [IssuerID] = '{0}' AND [RealmID] = '{1}' ) ";
                    sql += "INSERT [Identity].[ClaimRealmIssuer] ([IssuerID], [RealmID]) VALUES ({0}, '{1}') ";
                    break;
                case "ClaimAudience":
                    sql = "IF NOT EXISTS (select 1 from [Identity].[ClaimAudience] WHERE [AudienceUri] = '{1}' ) BEGIN ";
                    sql += GetIdentityInsertString(_type, "INSERT [Identity].[ClaimAudience] ([ID], [RealmID], [AudienceUri]) VALUES ([GETID:Identity|ClaimAudience], {0}, N'{1}') ");
                    sql += "END ";
                    break;
            }

            // Placeholders {0} to {5} are filled by position from the dictionary's values in
            // enumeration order, not by attribute name. Too few values makes string.Format throw
            // FormatException.
            sql = string.Format(sql, _properties.Values.ToArray());
            // N'NULL' is replaced before 'NULL'; in the other order the N prefix would be left
            // behind as NNULL.
            sql = sql.Replace("N'NULL'", "NULL");
            sql = sql.Replace("'NULL'", "NULL");
            // A comparison such as "[Issuer] = 'NULL' )" first becomes "[Issuer] = NULL )" and
            // then "[Issuer] IS NULL )". The trailing space in the search text limits the change
            // to places followed by a space.
            sql = sql.Replace("= NULL ", "IS NULL ");
            return sql;
        }

        public static string GetIdentityInsertString(string table, string surroundString)
        {
            // SQL Server accepts explicit values for an identity column only while IDENTITY_INSERT
            // is ON for that table, so the insert is wrapped in ON and OFF.
            return $" SET IDENTITY_INSERT [Identity].[{table}] ON " + surroundString + $" SET IDENTITY_INSERT [Identity].[{table}] OFF ";
        }

        public void ReplaceToken(string token, string replaceValue)
        {
            Condition = Condition.Replace(token, replaceValue);
            // The keys are copied to a list first, so the loop does not enumerate the same
            // dictionary it writes to.
            foreach (var key in _properties.Keys.ToList())
            {
                _properties[key] = _properties[key].Replace(token, replaceValue);
            }
        }
        #endregion
    }
}
