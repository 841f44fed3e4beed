/*
 * Checks that the user named by its SCIM id, held as the string Context, exists and is not already
 * marked Deleted; otherwise IsValid returns false with a 404 NoTarget error in Exception.
 */
using System.Net;
using System.Threading.Tasks;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Runtime.Validation
{
    public class UserDeleteValidator : ValidatorBase<string>
    {
        public UserDeleteValidator(string context, IScimRepository repository, string providerName, string providerInstanceName) : base(context, repository, providerName, providerInstanceName)
        {
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            var existingEntity = await Repository.GetIdentityAsync(ProviderName, ProviderInstanceName, Context, IdentityType.User, false);
            // Deleting an already deleted user therefore reports a missing resource instead of
            // succeeding.
            if (existingEntity == null || existingEntity.Status == Identity.Enums.IdentityStatus.Deleted)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            return true;
        }
    }
}
