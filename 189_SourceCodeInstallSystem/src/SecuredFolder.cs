/*
 * Records a folder path with the distinct permissions drawn from a list of access rules, each
 * turned into a FileSystemPermission named by account. Duplicates are dropped by comparing
 * ToString text without regard to case, and the list is then sorted by identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SourceCode.Install.System
{
    [Serializable]
    public class SecuredFolder
    {
        public SecuredFolder()
        {
        }

        public SecuredFolder(string dir, List<FileSystemAccessRule> rule)
        {
            FullPath = dir;
            Permissions = new List<FileSystemPermission>();
            foreach (var r in rule)
            {
                // Translate turns the rule's identity into an account name such as BUILTIN\Users,
                // and it throws IdentityNotMappedException when no account matches.
                var perm = new FileSystemPermission(r.IdentityReference.Translate(typeof(NTAccount)).Value,
                    r.FileSystemRights, r.AccessControlType.ToString());

                if (
                    !Permissions.Any(
                        p =>
                            p.ToString()
                                .Equals(perm.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    Permissions.Add(perm);
                }
            }

            Permissions =
                Permissions.OrderBy(p => p.Identity)
                    .ToList();
        }

        public string FullPath { get; set; }
        public List<FileSystemPermission> Permissions { get; set; }
    }
}
