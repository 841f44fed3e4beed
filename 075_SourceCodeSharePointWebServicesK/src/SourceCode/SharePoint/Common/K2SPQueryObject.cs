namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// One condition of a list item query: the field, its CAML value type and the value to match.
    /// </summary>
    public class K2SPQueryObject
    {
        public K2SPQueryObject(string fieldName, string valueType, string value)
        {
            FieldName = fieldName;
            ValueType = valueType;
            Value = value;
        }

        public string FieldName { get; private set; }
        public string ValueType { get; private set; }
        public string Value { get; private set; }
    }
}
