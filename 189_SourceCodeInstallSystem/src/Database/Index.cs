/*
 * Holds an index name with its key columns as one comma-separated string, which Table.GetIndexes
 * builds by merging one query row per column; Save passes the instance to SerializationHelper.
 */
using System;
using SourceCode.Install.IO;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class Index
    {
        public Index()
        { }

        public Index(string name, string column)
        {
            Name = name;
            Columns = column;
        }

        public string Name { get; set; }
        public string Columns { get; set; }

        public override string ToString()
        {
            return $"Index: {Name} Column: {Columns}";
        }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
