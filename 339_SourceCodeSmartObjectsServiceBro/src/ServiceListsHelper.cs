using System;
using System.Text;

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// Formats result, table and property names for the SQL that joins and filters service results.
    /// </summary>
    internal static class ServiceListsHelper
    {
        /// <summary>
        /// Puts a name in square brackets; a name already in brackets is returned as it is.
        /// </summary>
        internal static string InsertBrackets(string name)
        {
            if (string.IsNullOrEmpty(name) || (name.StartsWith("[", StringComparison.Ordinal) && name.EndsWith("]", StringComparison.Ordinal)))
                return name;

            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Names a column: the same bracketing as InsertBrackets.
        /// </summary>
        internal static string FormatProperty(string property)
        {
            return InsertBrackets(property);
        }

        /// <summary>
        /// Gives the bare name used inside brackets as an alias: outer brackets and the characters
        /// that would end an identifier or split an alias.property pair are removed.
        /// </summary>
        internal static string FormatSQLName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            var builder = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (c != '[' && c != ']' && c != '.')
                    builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The FROM clause of a service join: the anchor table, then each joined table with its
        /// join kind and its ON/AND conditions.
        /// </summary>
        internal static string BuildSQLQuery(string fromStatement, JoinTableCollection joinTables)
        {
            var builder = new StringBuilder(fromStatement);
            foreach (JoinTable table in joinTables)
            {
                builder.AppendLine();
                builder.Append(GetJoinKeyword(table.JoinType)).Append(' ').AppendLine(table.ToTableName);
                foreach (string condition in table.Conditions)
                    builder.AppendLine(condition);
            }
            return builder.ToString();
        }

        private static string GetJoinKeyword(JoinType joinType)
        {
            switch (joinType)
            {
                case JoinType.InnerJoin:
                    return "INNER JOIN";
                case JoinType.LeftOuterJoin:
                    return "LEFT OUTER JOIN";
                case JoinType.RightOuterJoin:
                    return "RIGHT OUTER JOIN";
                case JoinType.FullOuterJoin:
                    return "FULL OUTER JOIN";
                default:
                    return "CROSS JOIN";
            }
        }
    }
}
