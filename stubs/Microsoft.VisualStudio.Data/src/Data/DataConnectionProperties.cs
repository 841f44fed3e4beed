// Stand-in for the data tools' DataConnectionProperties: the named properties of a connection
// string, as the connection dialog edits them.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataConnectionProperties
    {
        public abstract object this[string propertyName] { get; set; }

        public abstract string ToFullString();

        public virtual bool IsExtensible
        {
            get { return true; }
        }

        public virtual string[] GetBasicProperties()
        {
            return new string[0];
        }

        public virtual bool EquivalentTo(DataConnectionProperties connectionProperties)
        {
            return connectionProperties != null && connectionProperties.ToFullString() == ToFullString();
        }

        public abstract void Test();
    }
}
