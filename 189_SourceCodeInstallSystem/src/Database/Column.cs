/*
 * Describes one table column by its name, its type text and whether it allows nulls, as filled in
 * by Table.GetColumns; Save passes the instance and a path to SerializationHelper.
 */
using System;
using SourceCode.Install.IO;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class Column
    {
        public Column(string name, string dataType, bool nullable)
        {
            Name = name;
            DataType = dataType;
            Nullable = nullable;
        }

        private Column()
        { }

        public string Name { get; set; }
        public string DataType { get; set; }
        public bool Nullable { get; set; }

        public override string ToString()
        {
            // The text leaves out nullability, so two columns that differ only in Nullable print
            // the same.
            return $"Column: {Name} Type: {DataType}";
        }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
