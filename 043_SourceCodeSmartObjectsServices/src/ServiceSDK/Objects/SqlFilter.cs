/*
 * Turns a filter expression into a SQL WHERE-clause fragment by filling the FilterBase format
 * strings and providers and overriding visit steps to escape values. Values get single quotes
 * doubled; for Contains, StartsWith and EndsWith, LIKE wildcards in text values are also bracketed
 * before the base visit and put back afterwards. The static escape helpers are shared with the
 * Sql* formatter classes, and column names go through SqlProperty or a caller-supplied provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Service.Filters;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlFilter : FilterBase
    {
        #region constructors

        /// <summary>
        /// Sets no format strings; only the constructors that take a whereclause fill them in.
        /// </summary>
        public SqlFilter()
        {
        }

        public SqlFilter(FilterExp filter)
            : base(filter)
        {
        }

        /// <summary>
        /// In each format string, {0} and {1} are the operands, so ContainsFormat with Name and abc
        /// gives Name like '%abc%'.
        /// </summary>
        public SqlFilter(string whereclause)
            : base(whereclause)
        {
            this.FilterFormat = "{0}";
            this.EqualFormat = "{0} = {1}";
            this.ContainsFormat = "{0} like '%{1}%'";
            this.GreaterThanFormat = "{0} > {1}";
            this.LessThanFormat = "{0} < {1}";
            this.OrFormat = "({0} or {1})";
            this.OrFilterCollectionFilterFormat = "{0}";
            this.OrFilterCollectionPrefix = "(";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = " or ";
            this.NotFormat = "(NOT ({0}))";
            this.AndFormat = "({0} and {1})";
            this.AndFilterCollectionFilterFormat = "{0}";
            this.AndFilterCollectionPrefix = "(";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = " and ";
            this.StartsWithFormat = "{0} like '{1}%'";
            this.PropertyFormat = "{0}";
            // Column names are formatted by SqlProperty, which brackets reserved words and names
            // with non-word characters.
            this.PropertyFormatProvider = new SqlProperty();
            this.IsNullFormat = "{0} IS NULL";
            this.ValueFormat = "{0}";
            this.EndsWithFormat = "{0} like '%{1}'";
            this.TextFormat = "'{0}'";
            this.MemoFormat = "'{0}'";
            this.NumberFormat = "{0}";
            this.DecimalFormat = "{0}";
            this.AutonumberFormat = "{0}";
            this.YesNoFormat = "{0}";
            // Each typed value gets its own provider: booleans become 1/0, date-times sortable
            // timestamps, dates yyyy-MM-dd and times the TimeSpan constant form; the quoted
            // formats then wrap these in single quotes.
            this.YesNoFormatProvider = new SqlBoolean();
            this.DateTimeFormat = "'{0}'";
            this.DateTimeFormatProvider = new SqlDate();
            this.DateFormat = "'{0}'";
            this.DateFormatProvider = new SqlDatePart();
            this.TimeFormat = "'{0}'";
            this.TimeFormatProvider = new SqlTimePart();
            this.ImageFormat = "'{0}'";
            this.FileFormat = "'{0}'";
            this.MultiValueFormat = "'{0}'";
            this.AutoGuidFormat = "'{0}'";
            this.GuidFormat = "'{0}'";
        }

        /// <summary>
        /// Same settings as the one-argument constructor, except that column names use the given
        /// provider and IsNullFormat is written in lower case.
        /// </summary>
        public SqlFilter(string whereclause, IFormatProvider propertyFormatProvider)
            : base(whereclause)
        {
            this.FilterFormat = "{0}";
            this.EqualFormat = "{0} = {1}";
            this.ContainsFormat = "{0} like '%{1}%'";
            this.GreaterThanFormat = "{0} > {1}";
            this.LessThanFormat = "{0} < {1}";
            this.OrFormat = "({0} or {1})";
            this.OrFilterCollectionFilterFormat = "{0}";
            this.OrFilterCollectionPrefix = "(";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = " or ";
            this.NotFormat = "(NOT ({0}))";
            this.AndFormat = "({0} and {1})";
            this.AndFilterCollectionFilterFormat = "{0}";
            this.AndFilterCollectionPrefix = "(";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = " and ";
            this.StartsWithFormat = "{0} like '{1}%'";
            this.PropertyFormat = "{0}";
            this.PropertyFormatProvider = propertyFormatProvider;
            this.IsNullFormat = "{0} is null";
            this.ValueFormat = "{0}";
            this.EndsWithFormat = "{0} like '%{1}'";
            this.TextFormat = "'{0}'";
            this.MemoFormat = "'{0}'";
            this.NumberFormat = "{0}";
            this.DecimalFormat = "{0}";
            this.AutonumberFormat = "{0}";
            this.YesNoFormat = "{0}";
            this.YesNoFormatProvider = new SqlBoolean();
            this.DateTimeFormat = "'{0}'";
            this.DateTimeFormatProvider = new SqlDate();
            this.DateFormat = "'{0}'";
            this.DateFormatProvider = new SqlDatePart();
            this.TimeFormat = "'{0}'";
            this.TimeFormatProvider = new SqlTimePart();
            this.ImageFormat = "'{0}'";
            this.FileFormat = "'{0}'";
            this.MultiValueFormat = "'{0}'";
            this.AutoGuidFormat = "'{0}'";
            this.GuidFormat = "'{0}'";
        }

        #endregion constructors

        #region methods

        public override string visit(ValueExp value)
        {
            // Quotes are doubled for non-null values of every type except Xml and Default. The
            // escaped text replaces Value on the expression itself, so it stays escaped after this
            // call.
            if (value.SoType != SoType.Xml && value.SoType != SoType.Default && value.Value != null)
            {
                value.Value = EscapeStringValue(value.Value.ToString());
            }

            return base.visit(value);
        } // public override string visit(ValueExp value)

        /// <summary>
        /// Unlike visit(ValueExp), this escapes any non-null value whatever its SoType before
        /// calling the base Default.
        /// </summary>
        public override string Default(ValueExp value)
        {
            if (value.Value != null)
                value.Value = EscapeStringValue(value.Value.ToString());

            return base.Default(value);
        } // public virtual string Default(ValueExp value)

        public override string visit(Contains contains)
        {
            string oldValue;
            // The as cast gives null when the right side is not a plain value, and in that case
            // the escape call does nothing.
            ValueExp valueExp = contains.Right as ValueExp;

            EscapeLikeWildCardCharacters(valueExp, out oldValue);

            string filterExp = base.visit(contains);

            // oldValue is non-null only when a Text or Memo value was rewritten, so only then is
            // the earlier text put back, leaving the expression tree as it was.
            if (oldValue != null && valueExp != null)
            {
                valueExp.Value = oldValue;
            }

            return filterExp;
        } // public override string visit(Contains contains)

        /// <summary>
        /// Uses the same escape, visit and restore sequence as visit(Contains).
        /// </summary>
        public override string visit(StartsWith startswith)
        {
            string oldValue;
            ValueExp valueExp = startswith.Right as ValueExp;

            EscapeLikeWildCardCharacters(valueExp, out oldValue);

            string filterExp = base.visit(startswith);

            if (oldValue != null && valueExp != null)
            {
                valueExp.Value = oldValue;
            }

            return filterExp;
        } // public override string visit(StartsWith startswith)

        /// <summary>
        /// Uses the same escape, visit and restore sequence as visit(Contains).
        /// </summary>
        public override string visit(EndsWith endswith)
        {
            string oldValue;
            ValueExp valueExp = endswith.Right as ValueExp;

            EscapeLikeWildCardCharacters(valueExp, out oldValue);

            string filterExp = base.visit(endswith);

            if (oldValue != null && valueExp != null)
            {
                valueExp.Value = oldValue;
            }

            return filterExp;
        } // public override string visit(EndsWith endswith)

        /// <summary>
        /// Rewrites a Text or Memo value in place and returns its earlier text through oldValue;
        /// other types, a null expression or a null value leave oldValue null. For example
        /// 50%_a$[$0-9] becomes 50[%][_]a[0-9], and [%]x% becomes [%]x[%].
        /// </summary>
        public static void EscapeLikeWildCardCharacters(ValueExp valueExp, out string oldValue)
        {
            oldValue = null;
            if (valueExp == null)
            {
                return;
            }

            if (valueExp.SoType == SoType.Text || valueExp.SoType == SoType.Memo)
            {
                oldValue = (valueExp.Value != null) ? valueExp.Value.ToString() : null;
                if (oldValue == null)
                {
                    return;
                }

                string[] oldValues = new string[LikeWildcardCharacters.Length];
                string[] newValues = new string[LikeWildcardCharacters.Length];

                StringBuilder value = new StringBuilder(oldValue);

                // $[$ is set aside as a placeholder first, so its [ is not escaped and comes back
                // as a bare [ that starts a LIKE range.
                value.Replace(RangeCharacter, RangePlaceholder);
                for (int i = 0; i < LikeWildcardCharacters.Length; i++)
                {
                    var c = LikeWildcardCharacters[i];
                    oldValues[i] = "[" + c + "]";
                    newValues[i] = "(000" + (i + 1) + ")";
                    value.Replace(oldValues[i], newValues[i]);
                }

                // Bare wildcards are bracketed here; [ is first in the array, so the brackets
                // added later for % and _ are not escaped again.
                for (int i = 0; i < LikeWildcardCharacters.Length; i++)
                {
                    value.Replace(LikeWildcardCharacters[i], oldValues[i]);
                }

                value.Replace(RangePlaceholder, "[");
                for (int i = 0; i < LikeWildcardCharacters.Length; i++)
                {
                    value.Replace(newValues[i], oldValues[i]);
                }

                valueExp.Value = value.ToString();
            }
        } // public static void EscapeLikeWildCardCharacters(ValueExp valueExp, out string oldValue)

        /// <summary>
        /// Doubles every single quote so the text can sit inside a '...' literal: O'Brien becomes
        /// O''Brien. Null and empty input are returned as given.
        /// </summary>
        public static string EscapeStringValue(string value)
        {
            if (String.IsNullOrEmpty(value) == true)
            {
                return value;
            }

            return value.Replace("'", "''");
        } // public static string EscapeStringValue(string value)

        /// <summary>
        /// Doubles each ] inside the name parts but keeps the ].[ separators, so SqlProperty can
        /// wrap the result in brackets. Null and empty input are returned as given.
        /// </summary>
        public static string EscapePropertyValue(string value)
        {
            if (String.IsNullOrEmpty(value) == true)
            {
                return value;
            }

            // For example, a]b].[c splits into a]b and c, which become a]]b and c and join again
            // as a]]b].[c.
            List<string> strings = new List<string>(value.Split(new string[] { "].[" }, StringSplitOptions.None));

            return string.Join("].[", (from m in strings select m.Replace("]", "]]")).ToArray<string>());
        } // public static string EscapePropertyValue(string value)

        #endregion methods

        #region static fields

        /// <summary>
        /// These characters have special meaning in a LIKE pattern; the index of each also numbers
        /// its placeholder.
        /// </summary>
        private static string[] LikeWildcardCharacters = new string[] { "[", "%", "_" };
        private static string RangeCharacter = "$[$";
        private static string RangePlaceholder = "(0000)";

        #endregion static fields
    }// public class SqlFilter : FilterBase
}// namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
