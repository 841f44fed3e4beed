// Stand-in for the data tools' AdoDotNetObjectEnumerator: lists a type of object from the
// provider connection's schema collection of the same name.
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetObjectEnumerator : DataObjectEnumerator
    {
        public override DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters)
        {
            DbConnection connection = (DbConnection)Connection.GetLockedProviderObject();
            try
            {
                string[] values = null;
                if (restrictions != null)
                {
                    values = new string[restrictions.Length];
                    for (int i = 0; i < restrictions.Length; i++)
                        values[i] = restrictions[i] == null ? null : restrictions[i].ToString();
                }
                return new AdoDotNetDataTableReader(connection.GetSchema(typeName, values));
            }
            finally
            {
                Connection.UnlockProviderObject();
            }
        }
    }
}
