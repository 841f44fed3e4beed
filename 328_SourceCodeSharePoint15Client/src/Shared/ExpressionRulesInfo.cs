namespace SourceCode.SharePoint15.Client.Shared
{
    /// <summary>
    /// How a filter value is written into CAML for the field it compares: as a yes/no value, by
    /// lookup id, and the field's type.
    /// </summary>
    public class ExpressionRulesInfo
    {
        public ExpressionRulesInfo(bool isPercentageField, bool isBoolean, bool useLookupIdClause, string typeAsString)
        {
            IsBooleanField = isBoolean;
            UseLookupIdClause = useLookupIdClause;
            TypeAsString = typeAsString;
        }

        public bool IsBooleanField { get; set; }

        public bool UseLookupIdClause { get; set; }

        public string TypeAsString { get; set; }
    }
}
