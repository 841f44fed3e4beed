/*
 * A plain serializable record of an account's name, type and roles as strings. Save hands the
 * whole object to SerializationHelper to be written at the given path.
 */
using System;
using System.Security;

using SourceCode.Install.IO;

namespace SourceCode.Install.System
{
    [Serializable]
    public class User
    {
        public User()
        { }

        public User(string name, string type, string roles)
        {
            Type = type;
            Name = name;
            Roles = roles;
        }

        public string Roles { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }

        public void Save(string path)
        {
            SerializationHelper.Save(path, this);
        }
    }
}
