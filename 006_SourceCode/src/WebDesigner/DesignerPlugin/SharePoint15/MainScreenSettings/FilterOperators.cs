namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    /// <summary>
    /// The texts a start condition's filter line shows for its logical and comparison operators
    /// (the values it stores are the Constants names).
    /// </summary>
    public static class FilterOperators
    {
        public const string logicalOperatorAnd = "And";
        public const string logicalOperatorOr = "Or";
        public const string operatorChanged = "Changed";
        public const string operatorEquals = "=";
        public const string operatorNotEqualTo = "<>";
        public const string operatorLessThan = "<";
        public const string operatorGreaterThan = ">";
        public const string operatorLessThanorEqualTo = "<=";
        public const string operatorGreaterThanorEqualTo = ">=";
        public const string operatorContains = "Contains";
        public const string operatorStartsWith = "Starts with";
        public const string operatorEndsWith = "Ends with";
        public const string operatorIsEmpty = "Is empty";
        public const string operatorIsNotEmpty = "Is not empty";
    }
}
