// Stand-in for the data tools' AdoDotNetDataTableReader: a data tools reader over the rows of a table.
using System.Data;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetDataTableReader : AdoDotNetDataReader
    {
        public AdoDotNetDataTableReader(DataTable table)
            : base(table.CreateDataReader())
        {
        }
    }
}
