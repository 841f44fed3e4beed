/*
 * Checks a new SCIM group before it is created; on the first failed rule it sets Exception to the
 * matching SCIM error and returns false.
 */
using System;
using System.Threading.Tasks;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim;
using System.Net;

namespace SourceCode.Sync.Runtime.Validation
{
    public class GroupCreateValidator : ValidatorBase<ScimGroup>
    {
        public GroupCreateValidator(ScimGroup context, IScimRepository repository, string providerName, string providerInstanceName) : base(context, repository, providerName, providerInstanceName)
        {
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            // Duplicates are found by the key generated from the incoming group. A match marked
            // Deleted does not block creation, while any other status gives 409 Uniqueness.
            var existingEntity = await Repository.GetIdentityByKeyAsync(ProviderName, ProviderInstanceName, Context.GenerateKey(), IdentityType.Group, false).ConfigureAwait(false);
            if (existingEntity != null && existingEntity.Status != Identity.Enums.IdentityStatus.Deleted)
            {
                Exception = new ScimRequestProcessingException("Duplicate resource.", HttpStatusCode.Conflict, ScimErrorKind.Uniqueness);
                return false;
            }

            // Runs only after the duplicate check passes; any missing member gives 400
            // InvalidValue.
            var membersExist = await MembersExist(Context?.Members).ConfigureAwait(false);
            if (!membersExist)
            {
                Exception = new ScimRequestProcessingException("Not all members exist.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            return true;
        }
    }
}
