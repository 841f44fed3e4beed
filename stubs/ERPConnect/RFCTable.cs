// Stand-in for an ERPConnect table: rows of one structure.
using System.Collections.Generic;

namespace ERPConnect
{
    public class RFCTable
    {
        private readonly List<RFCStructure> _rows = new List<RFCStructure>();
        private readonly RFCTableColumnList _columns = new RFCTableColumnList();

        public RFCTableColumnList Columns { get { return _columns; } }

        public IList<RFCStructure> Rows { get { return _rows; } }

        public int RowCount { get { return _rows.Count; } }

        public RFCStructure AddRow()
        {
            RFCStructure row = new RFCStructure(_columns);
            _rows.Add(row);
            return row;
        }
    }
}
