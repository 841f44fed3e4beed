/*
 * Holds a synonym's name and the base object it refers to, as read by Database.GetSynomymn; Save
 * passes the instance and a path to SerializationHelper.
 */
using System;
using SourceCode.Install.IO;

namespace SourceCode.Install.System
{
    [Serializable]
    public class Synonymn
    {
        public Synonymn()
        {
        }

        public Synonymn(string name, string baseObject)
        {
            Name = name;
            BaseObject = baseObject;
        }

        public string Name { get; set; }
        public string BaseObject { get; set; }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
