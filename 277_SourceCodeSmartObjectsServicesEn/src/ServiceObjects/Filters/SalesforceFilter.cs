/*
 * Turns a SmartObject filter expression tree into SOQL WHERE clause text by overriding the
 * FilterBase visitor. Initialize, called by both constructors, sets the format strings that shape
 * each operator and value type, and the providers that escape text and dates. A value visit first
 * checks that the value converts to its declared type, then hands it to the base formatter. The
 * three LIKE operators pre-escape their operand and briefly switch off quoting and escaping, so
 * the base does not apply them a second time. These format settings are instance state that
 * changes during a visit.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
    using SourceCode.SmartObjects.Services.Service.Filters;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#pragma warning disable 1591

    public class SalesforceFilter : FilterBase
    {
        private const string _emptyFormat = "{0}";
        private const string _textFormat = "'{0}'";

        public SalesforceFilter(FilterExp filter)
            : base(filter)
        {
            this.Initialize();
        }

        public SalesforceFilter(string whereClause)
            : base(whereClause)
        {
            this.Initialize();
        }

        public LogicalFilterExp LogicalFilterExp
        {
            get
            {
                // Reads the private _filter field by reflection on the direct base type of the
                // runtime type. If that type has no such field, GetField returns null and the
                // GetValue call throws. The result is null unless the stored filter is a FilterExp
                // whose Filter is a LogicalFilterExp.
                var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                var fieldFilterExp = this.GetType().BaseType.GetField("_filter", flags).GetValue(this) as FilterExp;
                return fieldFilterExp?.Filter as LogicalFilterExp;
            }
        }

        public override string visit(ValueExp value)
        {
            try
            {
                // Each Convert or Guid call only checks the value, and its result is dropped. With
                // no format provider, strings parse by the current culture: a Number value "12.5"
                // makes Convert.ToInt32 throw FormatException, which the catch below reports.
                switch (value.SoType)
                {
                    case SoType.DateTime:
                        Convert.ToDateTime(value.Value);
                        return DateTime(value);
                    case SoType.Date:
                        Convert.ToDateTime(value.Value);
                        return Date(value);
                    case SoType.Time:
                        Convert.ToDateTime(value.Value);
                        return Time(value);
                    case SoType.Decimal:
                        Convert.ToDecimal(value.Value);
                        return Decimal(value);
                    case SoType.Autonumber:
                        Convert.ToInt32(value.Value);
                        return Autonumber(value);
                    // File and Image throw inside the try, so their messages arrive wrapped in
                    // InvalidFilterValue, just like a conversion failure.
                    case SoType.File:
                        throw new Exception(Resources.FileFilterUnsupported);
                    case SoType.Image:
                        throw new Exception(Resources.ImageFilterUnsupported);
                    // Memo and HyperLink go through Text, so they are quoted and escaped the same
                    // way as text.
                    case SoType.Memo:
                        return Text(value);
                    case SoType.MultiValue:
                        return Multi(value);
                    case SoType.Number:
                        Convert.ToInt32(value.Value);
                        return Number(value);
                    case SoType.Text:
                        return Text(value);
                    case SoType.YesNo:
                        Convert.ToBoolean(value.Value);
                        return YesNo(value);
                    case SoType.AutoGuid:
                        new Guid(value.Value.ToString());
                        return AutoGuid(value);
                    case SoType.Guid:
                        new Guid(value.Value.ToString());
                        return Guid(value);
                    case SoType.HyperLink:
                        return Text(value);
                    default:
                        return Default(value);
                }
            }
            catch (Exception ex)
            {
                // Every failure in the switch surfaces as a plain Exception whose message combines
                // the value text and the inner message; the inner exception is not attached.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.InvalidFilterValue, value.ToString(), ex.Message));
            }
        }

        public override string visit(FilterExp exp)
        {
            if (exp != null)
            {
                // Dispatch is on the simple runtime type name, so only these exact names reach the
                // typed overloads. Any other expression visits its Filter if one is set, and
                // otherwise falls back to its ToString.
                switch (exp.GetType().Name)
                {
                    case "And":
                        return visit(exp as And);
                    case "Contains":
                        return visit(exp as Contains);
                    case "EndsWith":
                        return visit(exp as EndsWith);
                    case "Equals":
                        return visit(exp as Equals);
                    case "GreaterThan":
                        return visit(exp as GreaterThan);
                    case "IsNull":
                        return visit(exp as IsNull);
                    case "LessThan":
                        return visit(exp as LessThan);
                    case "Not":
                        return visit(exp as Not);
                    case "Or":
                        return visit(exp as Or);
                    case "StartsWith":
                        return visit(exp as StartsWith);
                    default:
                        return exp.Filter != null ? visit(exp.Filter) : exp.ToString();
                }
            }

            // A null expression contributes an empty string.
            return string.Empty;
        }

        public override string visit(Contains contains)
        {
            // The order matters: the operand is escaped and the provider cleared first, then
            // TextFormat becomes {0} because ContainsFormat already wraps the value in quotes;
            // both are restored after the base call. For O'Brien_1 this yields Name LIKE
            // '%O\'Brien\_1%'.
            this.FormatIfValueExpression(contains.Right);
            this.TextFormat = _emptyFormat;
            var f = base.visit(contains);
            this.TextFormat = _textFormat;
            this.TextFormatProvider = new SalesforceTextFormatProvider();
            return f;
        }

        public override string visit(StartsWith startsWith)
        {
            // Same steps as Contains, except that StartsWithFormat puts the wildcard only after
            // the value: abc_ gives Name LIKE 'abc\_%'.
            this.FormatIfValueExpression(startsWith.Right);
            this.TextFormat = _emptyFormat;
            var f = base.visit(startsWith);
            this.TextFormat = _textFormat;
            this.TextFormatProvider = new SalesforceTextFormatProvider();
            return f;
        }

        public override string visit(EndsWith endsWith)
        {
            // Same steps as Contains, with the wildcard only before the value.
            this.FormatIfValueExpression(endsWith.Right);
            this.TextFormat = _emptyFormat;
            var f = base.visit(endsWith);
            this.TextFormat = _textFormat;
            this.TextFormatProvider = new SalesforceTextFormatProvider();
            return f;
        }

        private static string FormatLikeExpression(string searchString)
        {
            // Null yields empty text. Otherwise the LIKE wildcards % and _ each get a backslash,
            // so 50%_off becomes 50\%\_off and matches literally.
            if (searchString == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(searchString);
            return builder.Replace("%", "\\%").Replace("_", "\\_").ToString();
        }

        private void FormatIfValueExpression(FilterExp exp)
        {
            // Only a ValueExp with a non-null value is rewritten, and only then is the provider
            // cleared. The escaped string replaces the value in the caller's expression tree.
            if (exp is ValueExp)
            {
                var ve = (ValueExp)exp;
                if (ve.Value != null)
                {
                    // Quotes and backslashes are escaped first, so the wildcard escapes added
                    // after them reach the query as they are; the provider is off until restored.
                    ve.Value = FormatLikeExpression(string.Format(this.TextFormatProvider, _emptyFormat, ve.Value));
                    this.TextFormatProvider = null;
                }
            }
        }

        private void Initialize()
        {
            // Format strings take the property as {0} and the value as {1}. Text, Image, File,
            // MultiValue and Guid values are wrapped in single quotes, while Number, Decimal,
            // YesNo and DateTime values are inserted bare.
            this.FilterFormat = _emptyFormat;

            this.EqualFormat = "{0} = {1}";
            this.ContainsFormat = "{0} LIKE '%{1}%'";
            this.GreaterThanFormat = "{0} > {1}";
            this.LessThanFormat = "{0} < {1}";
            // Pairwise OR and NOT are parenthesised as well, so a collection of three OR filters
            // renders as (A OR B OR C).
            this.OrFormat = "({0} OR {1})";
            this.OrFilterCollectionFilterFormat = _emptyFormat;
            this.OrFilterCollectionPrefix = "(";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = " OR ";
            this.NotFormat = "(NOT {0})";
            // A pairwise AND is parenthesised so that it can be nested inside an OR.
            this.AndFormat = "({0} AND {1})";
            this.AndFilterCollectionFilterFormat = _emptyFormat;
            this.AndFilterCollectionPrefix = "(";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = " AND ";
            this.StartsWithFormat = "{0} LIKE '{1}%'";
            this.PropertyFormat = _emptyFormat;
            this.ValueFormat = _emptyFormat;
            // A null check is written as = null, the SOQL form.
            this.IsNullFormat = "{0} = null";
            this.EndsWithFormat = "{0} LIKE '%{1}'";

            this.TextFormat = _textFormat;
            this.TextFormatProvider = new SalesforceTextFormatProvider();

            this.MemoFormat = _emptyFormat;

            this.NumberFormat = _emptyFormat;
            this.DecimalFormat = _emptyFormat;
            this.AutonumberFormat = _emptyFormat;

            this.YesNoFormat = _emptyFormat;

            this.DateTimeFormat = _emptyFormat;
            this.DateTimeFormatProvider = new SalesforceDateTimeFormatProvider();
            this.DateFormatProvider = new SalesforceDateFormatProvider();

            this.ImageFormat = _textFormat;
            this.FileFormat = _textFormat;
            this.HyperLinkFormat = _emptyFormat;
            this.MultiValueFormat = _textFormat;

            this.AutoGuidFormat = _textFormat;
            this.GuidFormat = _textFormat;

            this.UseValueFormat = false;
        }
    }
#pragma warning restore 1591
}
