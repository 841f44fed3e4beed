/*
 * Turns one XML claims-configuration element into a SQL script for a table in the Identity schema,
 * guarded by existence checks. The element name chooses the template, and every attribute except
 * Condition becomes a positional value that fills {0}, {1} and so on in attribute order. Callers
 * can first substitute tokens into the condition and values with ReplaceToken, then use
 * ConditionValid to decide whether the script from GetScript should run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SourceCode.Install.Common.Classes
{
    public class ClaimsConfig
    {
        /// <summary>
        /// Holds the element name, which selects the template in GetScript.
        /// </summary>
        private readonly string _type;
        public string Condition { get; set; }
        /// <summary>
        /// Holds the attribute values in insertion order; their enumeration order is what maps them
        /// onto placeholders.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public ClaimsConfig(XmlNode configNode)
        {
            SC_Trace.Write("Load claims config node: {0}", configNode.InnerXml);

            _type = configNode.Name;
            Condition = string.Empty;

            foreach (XmlAttribute attribute in configNode.Attributes)
            {
                if (attribute.Name == "Condition")
                {
                    Condition = attribute.Value;
                }
                else
                {
                    _properties.Add(attribute.Name, attribute.Value);
                }
            }
        }

        /// <summary>
        /// Each template checks for an existing row before inserting, so running it twice adds no
        /// duplicate. allowUpdate matters only for ClaimIssuer: ClaimTypeMapping and ClaimRealm
        /// always include their ELSE UPDATE, and the other types only insert. An unknown element
        /// name yields an empty string.
        /// </summary>
        public string GetScript(bool allowUpdate)
        {
            SC_Trace.Write("Get script, AllowUpdate scripts: {0}", allowUpdate);

            var result = string.Empty;
            switch (_type)
            {
                case "ClaimIssuer":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimIssuer] WHERE [Issuer] = '{1}' ) ";
                    result = result + "BEGIN ";
                    result = result + GetIdentityInsertString(_type, "INSERT [Identity].[ClaimIssuer] ([ID], [Name], [Issuer], [Thumbprint], [Description], [Uri], [UseForLogin]) VALUES ([GETID:Identity|ClaimIssuer], N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', {5}) ");
                    result = result + "END ";
                    if (allowUpdate)
                    {
                        SC_Trace.Write("Do not skip update section of script");
                        result = result + "ELSE ";
                        result = result + "UPDATE [Identity].[ClaimIssuer] SET [Name] = N'{0}', [Description] = N'{3}', [Issuer] = N'{1}', [Thumbprint] = N'{2}', [Uri] = N'{4}', [UseForLogin]={5}  WHERE [Name] = '{0}' ";
                    }
                    break;

                case "ClaimTypeMapping":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimTypeMapping] WHERE [IssuerID]= '{0}' AND [SecurityLabel] = '{1}' AND [NameIdentityIssuer] = '{3}' ) ";
                    result = result + "BEGIN ";
                    result = result + GetIdentityInsertString(_type, "INSERT [Identity].[ClaimTypeMapping] ([ID], [IssuerID], [SecurityLabel], [ClaimTypeInfo], [NameIdentityIssuer], [GroupSPSTSRSTR], [UserSPSTSRSTR]) VALUES ([GETID:Identity|ClaimTypeMapping], {0}, N'{1}', '{2}', '{3}', '{4}', '{5}') ");
                    result = result + "END ";
                    result = result + "ELSE ";
                    result = result + "UPDATE [Identity].[ClaimTypeMapping] SET [IssuerID] = N'{0}', [SecurityLabel] = N'{1}', [ClaimTypeInfo] = N'{2}', [NameIdentityIssuer] = N'{3}', [GroupSPSTSRSTR]='{4}', [UserSPSTSRSTR]='{5}' WHERE [SecurityLabel] = '{1}' AND [NameIdentityIssuer] = '{3}' ";
                    break;

                case "ClaimTypeMap":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimTypeMap] WHERE [ClaimMappingType] = '{1}' AND [OriginalIssuer] = '{2}' AND [ClaimTypeMappingID] = '{0}' ) BEGIN ";
                    result = result + GetIdentityInsertString(_type, "INSERT [Identity].[ClaimTypeMap] ([ID], [ClaimTypeMappingID], [ClaimMappingType], [OriginalIssuer], [ClaimType], [ClaimValue]) VALUES ([GETID:Identity|ClaimTypeMap], {0}, N'{1}', N'{2}', N'{3}', '{4}') ");
                    result = result + "END ";
                    break;

                case "ClaimType":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimType] WHERE [ClaimType] = '{0}' ) ";
                    result = result + "INSERT [Identity].[ClaimType] ([ClaimType]) VALUES (N'{0}') ";
                    break;

                case "ClaimRealm":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimRealm] WHERE [RealmUri] = '{0}' ) ";
                    result = result + "BEGIN ";
                    result = result + GetIdentityInsertString(_type, "INSERT [Identity].[ClaimRealm] ([ID], [RealmUri], [HomeRealm], [Freshness], [SignOutReplyUri], [ReplyUri], [PersistentCookiesOnPassiveRedirects]) VALUES ([GETID:Identity|ClaimRealm], N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', {5}) ");
                    result = result + "END ";
                    result = result + "ELSE ";
                    result = result + "UPDATE [Identity].[ClaimRealm] SET [RealmUri] = N'{0}', [Freshness] = N'{2}', [SignOutReplyUri] = N'{3}', [ReplyUri] = N'{4}', [PersistentCookiesOnPassiveRedirects]={5}  WHERE [RealmUri] = '{0}' ";
                    break;

                case "ClaimRealmIssuer":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimRealmIssuer] WHERE [IssuerID] = '{0}' AND [RealmID] = '{1}' ) ";
                    result = result + "INSERT [Identity].[ClaimRealmIssuer] ([IssuerID], [RealmID]) VALUES ({0}, '{1}') ";
                    break;

                case "ClaimAudience":
                    result = "IF NOT EXISTS (select 1 from [Identity].[ClaimAudience] WHERE [AudienceUri] = '{1}' ) BEGIN ";
                    result = result + GetIdentityInsertString(_type, "INSERT [Identity].[ClaimAudience] ([ID], [RealmID], [AudienceUri]) VALUES ([GETID:Identity|ClaimAudience], {0}, N'{1}') ");
                    result = result + "END ";
                    break;
            }

            // Format throws when there are fewer values than the highest placeholder needs. For
            // example, ClaimIssuer uses {0} to {5}, so it needs six attributes besides Condition.
            result = string.Format(result, _properties.Values.Select(EscapeSqlLiteral).ToArray());
            // Turns the literal text NULL into SQL NULL. N'NULL' is replaced first, because doing
            // 'NULL' first would leave a stray N. Then a test such as [Issuer] = NULL ) becomes
            // [Issuer] IS NULL ), since = never matches NULL in SQL, while "= NULL," in SET lists
            // has no trailing space and stays.
            result = result.Replace("N'NULL'", "NULL");
            result = result.Replace("'NULL'", "NULL");
            result = result.Replace("= NULL ", "IS NULL ");
            return result;
        }

        /// <summary>
        /// Doubles single quotes so that a value like O'Brien becomes O''Brien inside its quoted
        /// literal.
        /// </summary>
        private static object EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps the insert in IDENTITY_INSERT ON and OFF for the table, so the statement may
        /// supply its own ID value.
        /// </summary>
        private string GetIdentityInsertString(string table, string surroundString)
        {
            return String.Format(" SET IDENTITY_INSERT [Identity].[{0}] {1} ", table, "ON") + surroundString + String.Format(" SET IDENTITY_INSERT [Identity].[{0}] {1} ", table, "OFF");
        }

        /// <summary>
        /// Returns true when Condition is empty. If the text contains '|', parts are OR-ed starting
        /// from false and stop at the first pass; otherwise parts split on '&amp;' are AND-ed
        /// starting from true and stop at the first failure. Each part is left=right, compared
        /// case-insensitively after stripping a leading '!', and a '!' on either side inverts the
        /// result. For example, "Yes=yes&amp;!a=b" passes, then a versus b is unequal and inverted
        /// to a pass, so the result is true. A part without '=' throws IndexOutOfRangeException.
        /// </summary>
        public bool ConditionValid
        {
            get
            {
                if (string.IsNullOrEmpty(Condition)) return true;
                
                SC_Trace.Write("Check condition: {0}", Condition);

                var divider = Condition.Contains("|") ? '|' : '&';
                var result = divider.Equals('&');
                var conditions = Condition.Split(divider);

                foreach (var condition in conditions)
                {
                    var cond = condition.Split('=');
                    SC_Trace.Write("Check if {0} == {1}", cond[0], cond[1]);

                    var pass = cond[0].TrimStart('!').Equals(cond[1].TrimStart('!'), StringComparison.OrdinalIgnoreCase);

                    if (cond[0].StartsWith("!") || cond[1].StartsWith("!")) pass = !pass;

                    if (pass)
                    {
                        SC_Trace.Write("Condition passed");
                        if (divider == '|')
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Condition failed");
                        if (divider == '&')
                        {
                            result = false;
                            break;
                        }
                    }

                    SC_Trace.Write("Condition valid: {0}", result);
                }

                return result;
            }
        }

        public void ReplaceToken(string token, string replaceValue)
        {
            Condition = Condition.Replace(token, replaceValue);
            // Keys are copied to a list because assigning through the indexer while enumerating
            // Keys would throw.
            foreach (var key in _properties.Keys.ToList())
            {
                _properties[key] = _properties[key].Replace(token, replaceValue);
            }
        }
    }
}
