// Stand-in for the data tools' DataObjectEnumerator: lists the data objects of one type over the
// connection that the data tools site it on.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataObjectEnumerator
    {
        public DataConnection Site { get; set; }

        protected DataConnection Connection
        {
            get { return Site; }
        }

        public abstract DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters);
    }
}
