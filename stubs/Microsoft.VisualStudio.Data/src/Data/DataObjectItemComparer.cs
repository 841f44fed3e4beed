// Stand-in for the data tools' DataObjectItemComparer: compares one part of an identifier with a value.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataObjectItemComparer
    {
        public abstract int Compare(string typeName, object[] identifier, int identifierPart, object value);
    }
}
