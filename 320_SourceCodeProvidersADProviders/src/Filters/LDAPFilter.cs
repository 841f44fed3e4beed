namespace SourceCode.Providers.ADProviders.Filters
{
    using SourceCode.SmartObjects.Services.Service.Filters;

    /// <summary>
    /// Construct an LDAP search query
    /// </summary>
    public class LDAPFilter : SourceCode.SmartObjects.Services.Service.Filters.FilterBase
    {
        /// <summary>
        /// Public constructor.
        /// </summary>
        public LDAPFilter()
            : base()
        { }

        /// <summary>
        /// This is the main constructor that we use to construct this filter.
        /// </summary>
        /// <param name="filter">The main filter expression.</param>
        public LDAPFilter(FilterExp filter)
            : base(filter)
        {
        }

        /// <summary>
        /// This constructor is mainly here for backwards compatibility.
        /// </summary>
        /// <param name="filter">Filter expression as string</param>
        public LDAPFilter(string filter)
            : base(filter)
        {
            // {0} is the property and {1} the value. Composite formats use prefix notation, e.g.
            // OrFormat over a and b gives |(a)(b), which FilterFormat wraps as (|(a)(b)).
            this.FilterFormat = "({0})";
            this.EqualFormat = "{0}={1}";
            this.ContainsFormat = "{0}=*{1}*";
            this.GreaterThanFormat = "{0}>={1}";
            this.LessThanFormat = "{0}=<{1}";
            // Only this constructor sets these formats; the other constructors keep the base
            // defaults.
            this.OrFormat = "|({0})({1})";
            this.OrFilterCollectionFilterFormat = "({0})";
            this.OrFilterCollectionPrefix = "(|";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = "";
            this.NotFormat = "!({0})";
            this.AndFormat = "&({0})({1})";
            this.AndFilterCollectionFilterFormat = "({0})";
            this.AndFilterCollectionPrefix = "(&";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = "";
            // Example: cn with jo gives cn=jo*, wrapped as (cn=jo*).
            this.StartsWithFormat = "{0}={1}*";
            this.PropertyFormat = "{0}";
            this.ValueFormat = "{0}";
            this.IsNullFormat = "{0}= ";
            this.EndsWithFormat = "{0}=*{1}";
            this.TextFormat = "{0}";
            this.MemoFormat = "{0}";
            this.NumberFormat = "{0}";
            this.DecimalFormat = "{0}";
            this.AutonumberFormat = "{0}";
            this.YesNoFormat = "{0}";
            this.DateTimeFormat = "{0}";
            this.ImageFormat = "{0}";
            this.FileFormat = "{0}";
            this.MultiValueFormat = "{0}";
        }
    }
}
