// Stand-in for the data tools' AdoDotNetDataReader: a data tools reader over an ADO.NET reader.
using System.Data;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetDataReader : DataReader
    {
        private readonly IDataReader _reader;

        public AdoDotNetDataReader(IDataReader reader)
        {
            _reader = reader;
        }

        public override bool Read()
        {
            return _reader.Read();
        }

        public override object GetItem(string name)
        {
            return _reader[name];
        }

        public override void Close()
        {
            _reader.Close();
        }
    }
}
