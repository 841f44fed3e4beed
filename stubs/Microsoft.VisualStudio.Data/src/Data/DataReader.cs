// Stand-in for the data tools' DataReader: rows read one at a time, their values by column name.
using System;

namespace Microsoft.VisualStudio.Data
{
    public abstract class DataReader : IDisposable
    {
        public abstract bool Read();

        public abstract object GetItem(string name);

        public abstract void Close();

        public void Dispose()
        {
            Close();
        }
    }
}
