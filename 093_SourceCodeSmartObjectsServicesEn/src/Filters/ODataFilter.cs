/*
 * Renders the SDK's filter expression trees as OData filter text. Initialize sets the base class's
 * format strings to OData operators and functions such as eq, gt, contains and startswith. visit
 * sends each node to its typed overload by class name. ODataTextFormatProvider, set as the text
 * format provider, escapes string values for a URL and doubles single quotes.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Filters
{
    using SourceCode.SmartObjects.Services.Service.Filters;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using System.Reflection;

    internal class ODataFilter : FilterBase
    {
        internal ODataFilter(FilterExp filter) : base(filter) => Initialize();

        internal ODataFilter(string whereclause) : base(whereclause) => Initialize();

        internal LogicalFilterExp LogicalFilterExp
        {
            get
            {
                BindingFlags flags = BindingFlags.Instance |
                                     BindingFlags.Static |
                                     BindingFlags.Public |
                                     BindingFlags.NonPublic;

                // The filter is read by reflection from the private _filter field of the direct
                // base class. It yields null when that field holds no FilterExp or its Filter is
                // not a LogicalFilterExp.
                var f = this.GetType().BaseType.GetField("_filter", flags).GetValue(this) as FilterExp;

                if (f == null)
                    return null;

                return f.Filter as LogicalFilterExp;
            }
        }

        public override string visit(FilterExp exp)
        {
            if (exp != null)
            {
                // Dispatch uses the exact runtime class name, so a class with any other name, a
                // subclass included, falls to ToString. A null node renders as an empty string.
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
                        return exp.ToString();
                }
            }
            else
                return string.Empty;
        }

        private void Initialize()
        {
            FilterFormat = "{0}";
            EqualFormat = "{0} eq {1}";
            // contains takes the property first and the searched value second.
            ContainsFormat = "contains({0}, {1}) eq true";
            GreaterThanFormat = "{0} gt {1}";
            LessThanFormat = "{0} lt {1}";
            // Or is wrapped in parentheses while And is not, so an Or nested in an And keeps its
            // grouping in the text.
            OrFormat = "({0} or {1})";
            OrFilterCollectionFilterFormat = "{0}";
            OrFilterCollectionPrefix = "(";
            OrFilterCollectionSuffix = ")";
            OrFilterCollectionOperator = " or ";
            NotFormat = "not ({0})";
            AndFormat = "{0} and {1}";
            AndFilterCollectionFilterFormat = "{0}";
            AndFilterCollectionPrefix = "(";
            AndFilterCollectionSuffix = ")";
            AndFilterCollectionOperator = " and ";
            StartsWithFormat = "startswith({0}, {1}) eq true";
            PropertyFormat = "{0}";
            ValueFormat = "{0}";
            IsNullFormat = "{0} eq null";
            EndsWithFormat = "endswith({0}, {1}) eq true";
            // Text, memo, image, file and multi-value values go in single quotes, while numbers,
            // booleans, dates, hyperlinks and GUIDs stay bare.
            TextFormat = "'{0}'";
            MemoFormat = "'{0}'";
            NumberFormat = "{0}";
            DecimalFormat = "{0}";
            AutonumberFormat = "{0}";
            YesNoFormat = "{0}";
            YesNoFormatProvider = new ServiceSDK.Objects.SqlBoolean();
            DateTimeFormat = "{0}";
            DateTimeFormatProvider = new ServiceSDK.Objects.SqlDate();
            ImageFormat = "'{0}'";
            FileFormat = "'{0}'";
            HyperLinkFormat = "{0}";
            MultiValueFormat = "'{0}'";
            AutoGuidFormat = "{0}";
            GuidFormat = "{0}";
            // With UseValueFormat false, values are formatted by type, which puts text in quotes
            // and leaves GUIDs bare.
            UseValueFormat = false;

            TextFormatProvider = new ODataTextFormatProvider();
        }
    }

    public class ODataTextFormatProvider : System.ICustomFormatter, System.IFormatProvider
    {
        #region ICustomFormatter Members

        public string Format(string format, object arg, System.IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return string.Empty;
            }
            else
            {
                // EscapeUriString leaves the reserved ' & # + untouched. The chain then doubles
                // single quotes for OData string literals and percent-encodes & # + so they are
                // not read as a separator, fragment or space. O'Brien & Co becomes
                // O''Brien%20%26%20Co; null gives an empty string.
                return System.Uri.EscapeUriString(arg.ToString())
                    .Replace("'", "''")
                    .Replace("&", "%26")
                    .Replace("#", "%23")
                    .Replace("+", "%2B");
            }
        }

        #endregion ICustomFormatter Members

        #region IFormatProvider Members

        public object GetFormat(System.Type formatType)
        {
            // A new provider is returned for any requested format type, so this formatter is used
            // whatever is asked for.
            return new ODataTextFormatProvider();
        }

        #endregion IFormatProvider Members
    }
}
