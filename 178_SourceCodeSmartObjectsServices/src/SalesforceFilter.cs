using System;
using SourceCode.SmartObjects.Services.Service.Filters;

namespace SourceCode.SmartObjects.Services
{
    /// <summary>
    /// Specialized filter for Salesforce that will transform a FilterExp to Salesforce representation of a WHERE clause
    /// </summary>
    public class SalesforceFilter : FilterBase
    {
        /// <summary>
        /// Default initializer
        /// </summary>
        public SalesforceFilter()
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SalesforceFilter"/> class.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public SalesforceFilter(FilterExp filter)
            : base(filter)
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SalesforceFilter"/> class with a whereclause used to create the filter.
        /// </summary>
        /// <param name="whereclause">The whereclause.</param>
        public SalesforceFilter(string whereclause)
            : base(whereclause)
        {
            #region Filters

            /// <summary>
            /// Gets or sets the format of the filter
            /// </summary>
            this.FilterFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of the equality operator
            /// </summary>
            this.EqualFormat = @"{0} = {1}";

            /// <summary>
            /// Gets or sets the format of the contains operator
            /// </summary>
            this.ContainsFormat = @"{0} like '%{1}%'";

            /// <summary>
            /// Gets or sets the format of the greater then operator
            /// </summary>
            this.GreaterThanFormat = @"{0} > {1}";

            /// <summary>
            /// Gets or sets the format of the less than operator
            /// </summary>
            this.LessThanFormat = @"{0} < {1}";

            /// <summary>
            /// Gets or sets the format under which filters are grouped with the or operator
            /// </summary>
            this.OrFormat = @"({0} or {1})";

            /// <summary>
            /// Gets or sets the format of a filter in OrFilterCollection
            /// </summary>
            this.OrFilterCollectionFilterFormat = @"{0}";

            /// <summary>
            /// Gets or sets the prefix for the OrFilterCollection strings
            /// </summary>
            this.OrFilterCollectionPrefix = @"(";

            /// <summary>
            /// Gets or sets the suffix for the OrFilterCollection strings
            /// </summary>
            this.OrFilterCollectionSuffix = @")";

            /// <summary>
            /// Gets or sets the operator for the strings in OrFilterCollection
            /// </summary>
            this.OrFilterCollectionOperator = @" or ";

            /// <summary>
            /// Gets or sets the format under which filters are grouped with the and operator
            /// </summary>
            this.AndFormat = @"({0} and {1})";

            /// <summary>
            /// Gets or sets the format of a filter in AndFilterCollection
            /// </summary>
            this.AndFilterCollectionFilterFormat = @"{0}";

            /// <summary>
            /// Gets or sets the prefix for the AndFilterCollection strings
            /// </summary>
            this.AndFilterCollectionPrefix = @"(";

            /// <summary>
            /// Gets or sets the suffix for the AndFilterCollection strings
            /// </summary>
            this.AndFilterCollectionSuffix = @")";

            /// <summary>
            /// Gets or sets the operator for the strings in AndFilterCollection
            /// </summary>
            this.AndFilterCollectionOperator = @" and ";

            /// <summary>
            /// Gets or sets the startswith for a filter
            /// </summary>
            this.StartsWithFormat = @"{0} like '{1}%'";

            #endregion

            #region Comparers

            /// <summary>
            /// Gets or sets the format of a property
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.PropertyFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of a value
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.ValueFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of the endswith operator
            /// </summary>
            this.EndsWithFormat = @"{0} like '%{1}'";

            #endregion

            #region SmartBox Types

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Text"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.TextFormat = @"'{0}'";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Memo"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.MemoFormat = @"'{0}'";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Number"
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.NumberFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Decimal"
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.DecimalFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Autonumber"
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.AutonumberFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Yes / No" (Bit)
            /// </summary>
            /// <remarks>Default: {0}</remarks>
            this.YesNoFormat = @"{0}";

            /// <summary>
            /// Gets or sets the format provider for the Yes / No format
            /// </summary>
            this.YesNoFormatProvider = new SFBoolean();

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Date / Time"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.DateTimeFormat = @"'{0}'";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Image"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.ImageFormat = @"'{0}'";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "File"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.FileFormat = @"'{0}'";

            /// <summary>
            /// Gets or sets the format of a SmartBox Type "Multi-Value"
            /// </summary>
            /// <remarks>Default: '{0}'</remarks>
            this.MultiValueFormat = @"'{0}'";

            #endregion

            #region Null values

            /// <summary>
            /// Gets or sets the format of Null values
            /// </summary>
            /// <remarks>Default: {0} = null</remarks>
            this.IsNullFormat = @"{0} = null";

            #endregion
        }
    }

}
