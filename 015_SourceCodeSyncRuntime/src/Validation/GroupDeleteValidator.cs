/*
 * Checks that the group named by its SCIM id, held as the string Context, can be deleted; on
 * failure IsValid returns false and Exception holds the error.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Runtime.Validation
{
    public class GroupDeleteValidator : ValidatorBase<string>
    {
        public GroupDeleteValidator(string context, IScimRepository repository, string providerName, string providerInstanceName) : base(context, repository, providerName, providerInstanceName)
        {
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            var identity = await Repository.GetIdentityAsync(ProviderName, ProviderInstanceName, Context, IdentityType.Group, false).ConfigureAwait(false);
            // An absent group and one already marked Deleted both give 404 NoTarget, so deleting
            // the same group twice fails the second time.
            if (identity == null || identity.Status == Identity.Enums.IdentityStatus.Deleted)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            return true;
        }
    }
}
