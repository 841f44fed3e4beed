/*
 * Loads the Active Directory schema for the given directory context once, at construction, and
 * keeps it privately.
 */
using System.DirectoryServices.ActiveDirectory;

using System.DirectoryServices.AccountManagement;

namespace SourceCode.Security.AccountManagement
{
    public class ADSchema : IADSchema
    {
        private ActiveDirectorySchema _schema;
        public ADSchema(DirectoryContext context)
        {
            _schema = ActiveDirectorySchema.GetSchema(context);

        }
        
    }
}
