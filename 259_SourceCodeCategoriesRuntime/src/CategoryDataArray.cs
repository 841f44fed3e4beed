using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// Passes category data items to the database as a table-valued parameter of type
    /// [Category].[DataArray]: the category id, data type, item name and data of each.
    /// </summary>
    public class CategoryDataArray : DbArrayValue
    {
        private readonly IEnumerable<CategoryData> _values;

        public CategoryDataArray(IEnumerable<CategoryData> values)
        {
            _values = values;
        }

        protected override string SubType { get { return "[Category].[DataArray]"; } }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns = { { "CategoryId", typeof(int) }, { "DataType", typeof(string) }, { "ObjectName", typeof(string) }, { "Data", typeof(string) } }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused for every row, as in IntArray; names are cut to the 450
            // characters of the ObjectName column.
            var values = new object[4];
            return _values.Select(x =>
            {
                values[0] = x.Category == null ? (object)null : x.Category.Id;
                values[1] = x.DataType;
                values[2] = x.Name != null && x.Name.Length > 450 ? x.Name.Substring(0, 450) : x.Name;
                values[3] = x.Data;
                return values;
            }).GetEnumerator();
        }
    }
}
