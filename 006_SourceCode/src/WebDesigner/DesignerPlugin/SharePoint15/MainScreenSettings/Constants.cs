/*
 * Holds string names for the logical operators and comparison operators used in start-rule
 * conditions, plus an XML element name for SharePoint lookup fields.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    public static class Constants
    {
        public static class LogicalOperators
        {
            /// <summary>
            /// LogicalOperator 'And'
            /// </summary>
            public const string lopAnd = "And";
            /// <summary>
            /// LogicalOperator 'Or'
            /// </summary>
            public const string lopOr = "Or";
            /// <summary>
            /// LogicalOperator 'None'
            /// </summary>
            public const string lopNone = "None";
        }

        public static class Operators
        {
            /// <summary>
            /// These spellings match the Operator enum members except the two or-equal entries,
            /// which use a lowercase "or". None, IsNull and NotIsNull have no constant here.
            /// </summary>
            public const string opChanged = "Changed";
            public const string opEquals = "Equals";
            public const string opNotEqualTo = "NotEqualTo";
            public const string opLessThan = "LessThan";
            public const string opGreaterThan = "GreaterThan";
            public const string opLessThanorEqualTo = "LessThanorEqualTo";
            public const string opGreaterThanorEqualTo = "GreaterThanorEqualTo";
            public const string opContains = "Contains";
            public const string opStartsWith = "StartsWith";
            public const string opEndsWith = "EndsWith";
            public const string opIsEmpty = "IsEmpty";
            public const string opIsNotEmpty = "IsNotEmpty";
        }

        public static class SharePointLookup
        {
            /// <summary>
            /// Same text as the FieldInternalName element that SharePointField writes and reads.
            /// </summary>
            public const string FieldInternalName = "FieldInternalName";
        }
    }
}
