/*
 * Checks a new SCIM user before creation: there must be no live duplicate by generated key, and
 * any manager named in the enterprise extension must exist as a user.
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
    public class UserCreateValidator : ValidatorBase<ScimUser>
    {
        public UserCreateValidator(ScimUser context, IScimRepository repository, string providerName, string providerInstanceName) : base(context, repository, providerName, providerInstanceName)
        {
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            // A match marked Deleted does not count, so a removed user's key can be created again;
            // any other status gives 409 Uniqueness.
            var existingEntity = await Repository.GetIdentityByKeyAsync(ProviderName, ProviderInstanceName, Context.GenerateKey(), IdentityType.User, false).ConfigureAwait(false);
            if (existingEntity != null && existingEntity.Status != Identity.Enums.IdentityStatus.Deleted)
            {
                Exception = new ScimRequestProcessingException("Duplicate resource.", HttpStatusCode.Conflict, ScimErrorKind.Uniqueness);
                return false;
            }

            // Users with no enterprise extension or no manager skip the manager check.
            var managerIdentifier = Context?.EnterpriseUser?.Manager;
            if (managerIdentifier != null)
            {
                var managerScimId = managerIdentifier.GetLookupValue();
                // The manager's lookup value is checked as a User identity; if none is found the
                // result is 400 InvalidValue.
                bool managerExists = await VerifyIdentityExistsAsync(managerScimId, IdentityType.User).ConfigureAwait(false);
                if (!managerExists)
                {
                    Exception = new ScimRequestProcessingException("Manager does not exist.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                    return false;
                }
            }

            return true;
        }
    }
}
