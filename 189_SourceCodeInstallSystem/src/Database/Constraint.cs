/*
 * Holds one table constraint's name and type text, as read by Table.GetConstraints; Save passes
 * the instance and a path to SerializationHelper.
 */
using System;
using SourceCode.Install.IO;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class Constraint
    {
        public Constraint(string name, string type)
        {
            Name = name;
            Type = type;
        }

        private Constraint()
        {
            // NOOP
        }

        public string Name { get; set; }
        public string Type { get; set; }

        public override string ToString()
        {
            return $"Constraint: {Name} Type: {Type}";
        }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
