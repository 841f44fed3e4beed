/*
 * Validates a full replacement of a group. The id in the request must match the body's Id, the
 * group must exist, every listed member must exist, and ValidateReplacePropertyMetadata must
 * accept the body when compared with the stored group.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Runtime.Validation
{
    public class GroupReplaceValidator : ValidatorBase<ScimGroup>
    {
        private readonly string _groupScimId;

        public GroupReplaceValidator(ScimGroup context, IScimRepository repository, string providerName, string providerInstanceName, string groupScimId) : base(context, repository, providerName, providerInstanceName)
        {
            _groupScimId = groupScimId;
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            // Compared ignoring case before any repository call, so a mismatch never reaches
            // storage; a blank id also fails.
            if (string.IsNullOrWhiteSpace(_groupScimId) || !_groupScimId.Equals(Context.Id, StringComparison.OrdinalIgnoreCase))
            {
                Exception = new ScimRequestProcessingException("Resource identifier mismatch.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            var identity = await GetIdentityAsync(_groupScimId, IdentityType.Group).ConfigureAwait(false);
            if (identity is null)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            var membersExist = await MembersExist(Context?.Members).ConfigureAwait(false);
            if (!membersExist)
            {
                Exception = new ScimRequestProcessingException("Not all members exist.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            // The stored group is converted to SCIM form so the base check can compare it with the
            // replacement body; any error it returns is used as is.
            var identityResource = identity.ToScimGroup();

            var error = ValidateReplacePropertyMetadata(identityResource);
            if (error != null)
            {
                Exception = error;
                return false;
            }

            return true;
        }
    }
}
