/*
 * Stores one access rule as three strings, with the rights flags turned into text. ToString joins
 * identity, access type and rights, and SecuredFolder and SecurityReport compare rules by that
 * text.
 */
using System;
using System.Security.AccessControl;

namespace SourceCode.Install.System
{
    [Serializable]
    public class FileSystemPermission
    {
        public FileSystemPermission()
        {
        }

        public FileSystemPermission(string identity, FileSystemRights rights, string acccess)
        {
            Identity = identity;
            // Enum ToString names combined flags, for example "ReadAndExecute, Synchronize", or
            // gives a number when no flag names cover the value.
            Rights = rights.ToString();
            Access = acccess;
        }

        public string Identity { get; set; }
        public string Rights { get; set; }
        public string Access { get; set; }

        public override string ToString()
        {
            return $"{Identity} {Access} {Rights}";
        }
    }
}
