namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Field rule details passed as one object; every property is set by the constructor and none
    /// has a default beyond what the caller supplies.
    /// </summary>
    public class ExpressionRulesInfo
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="ExpressionRulesInfo"/> is percentagefield.
        /// </summary>
        /// <value>
        ///   <c>true</c> if percentagefield; otherwise, <c>false</c>.
        /// </value>
        public bool IsPercentagefield
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is boolean field].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is boolean field]; otherwise, <c>false</c>.
        /// </value>
        public bool IsBooleanField
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether [use lookup id clause].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use lookup id clause]; otherwise, <c>false</c>.
        /// </value>
        public bool UseLookupIdClause
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets the type as string.
        /// </summary>
        /// <value>
        /// The type as string.
        /// </value>
        public string TypeAsString
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionRulesInfo"/> class.
        /// </summary>
        /// <param name="isPercentageField">if set to <c>true</c> [is percentage field].</param>
        /// <param name="isBoolean">if set to <c>true</c> [is boolean field].</param>
        /// <param name="useLookupIdClause">if set to <c>true</c> [use lookup id clause].</param>
        /// <param name="typeAsString">The type as string.</param>
        public ExpressionRulesInfo(bool isPercentageField, bool isBoolean, bool useLookupIdClause, string typeAsString)
        {
            // Parameter order is percentage, boolean, lookup id, type string, but assignment order
            // differs; both booleans are set independently, so a field may be flagged as both
            // percentage and boolean.
            this.IsPercentagefield = isPercentageField;
            this.UseLookupIdClause = useLookupIdClause;
            // TypeAsString is stored unchanged and may be null.
            this.TypeAsString = typeAsString;
            this.IsBooleanField = isBoolean;
        }
    }
}
