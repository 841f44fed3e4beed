/*
 * Holds one routine's schema, name and definition text, as read from INFORMATION_SCHEMA.ROUTINES
 * by Database.GetProcs; Save passes the instance and a path to SerializationHelper.
 */
using System;
using SourceCode.Install.IO;

namespace SourceCode.Install.System.Database
{
    [Serializable]
    public class StoredProc
    {
        public StoredProc(string name, string schema, string content)
        {
            Schema = schema;
            Name = name;
            Content = content;
        }

        public StoredProc()
        {
        }

        public string Schema { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
