/*
 * Validates a SCIM patch against a user identity the caller has already loaded. It confirms the
 * target and id, applies the patch to a SCIM copy of the user, then validates the patched result
 * and the manager it names. The first failed check sets Exception and returns false.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Patching;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Runtime.Validation
{
    public class UserPatchValidator : ValidatorBase<ScimPatch>
    {
        private readonly IScimIdentity _targetIdentity;
        private readonly string _userScimId;

        public UserPatchValidator(ScimPatch context, IScimRepository repository, string providerName, string providerInstanceName, string userScimId, IScimIdentity targetIdentity) : base(context, repository, providerName, providerInstanceName)
        {
            _targetIdentity = targetIdentity;
            _userScimId = userScimId;
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            if (_targetIdentity is null)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            // The id is compared ignoring case, and a blank id fails.
            if (string.IsNullOrWhiteSpace(_userScimId) || !_userScimId.Equals(_targetIdentity.ScimID, StringComparison.OrdinalIgnoreCase))
            {
                Exception = new ScimRequestProcessingException("Resource identifier mismatch.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            // ToScimUser throws InvalidOperationException if the stored identity is not a user;
            // that call sits outside the try below, so the exception is not converted.
            var currentResource = _targetIdentity.ToScimUser();
            try
            {
                // Only ScimModelException is translated, keeping its status, kind and inner
                // exception.
                currentResource = Context.Apply(currentResource);
            }
            catch (ScimModelException ex)
            {
                Exception = new ScimRequestProcessingException(ex.Message, ex.StatusCode, ex.ErrorKind, ex);
                return false;
            }

            // HasChanged is read after Apply, so a patch that changes nothing returns true without
            // model or manager checks.
            if (!Context.HasChanged)
            {
                // No changes were made by this patch.
                return true;
            }

            var validationError = currentResource.ValidateRequestModel();
            if (validationError != null)
            {
                Exception = new ScimRequestProcessingException(validationError.Detail, validationError.StatusCode, validationError.Kind);
                return false;
            }

            // The manager is checked on the patched user, so any changing patch re-verifies an
            // existing manager, not only a newly set one.
            var managerIdentifier = currentResource.EnterpriseUser?.Manager;
            if (managerIdentifier != null)
            {
                var managerScimId = managerIdentifier.GetLookupValue();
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
