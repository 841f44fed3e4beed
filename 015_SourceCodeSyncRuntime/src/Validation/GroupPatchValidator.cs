/*
 * Validates a SCIM patch against a group identity the caller has already loaded. It checks the
 * target and id, applies the patch to a SCIM copy of the group, then validates the patched result
 * and its members. The first failed check sets Exception and returns false.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Patching;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Runtime.Validation
{
    public class GroupPatchValidator : ValidatorBase<ScimPatch>
    {
        /// <summary>
        /// Stored group supplied by the caller; null means none was found.
        /// </summary>
        private readonly IScimIdentity _targetIdentity;
        private readonly string _groupScimId;

        public GroupPatchValidator(ScimPatch context, IScimRepository repository, string providerName, string providerInstanceName, string groupScimId, IScimIdentity targetIdentity) : base(context, repository, providerName, providerInstanceName)
        {
            _targetIdentity = targetIdentity;
            _groupScimId = groupScimId;
        }

        public override ScimRequestProcessingException Exception { get; internal set; }

        public async override Task<bool> IsValid()
        {
            if (_targetIdentity is null)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            // The request id must match the stored ScimID ignoring case, so "ABC" matches "abc"; a
            // blank id fails.
            if (string.IsNullOrWhiteSpace(_groupScimId) || !_groupScimId.Equals(_targetIdentity.ScimID, StringComparison.OrdinalIgnoreCase))
            {
                Exception = new ScimRequestProcessingException("Resource identifier mismatch.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            var currentResource = _targetIdentity.ToScimGroup();
            try
            {
                // Model errors from the patch become request errors that keep their status, kind
                // and the original as inner exception.
                currentResource = Context.Apply(currentResource);
            }
            catch (ScimModelException ex)
            {
                Exception = new ScimRequestProcessingException(ex.Message, ex.StatusCode, ex.ErrorKind, ex);
                return false;
            }

            // HasChanged is read after Apply, so a patch that changes nothing is accepted without
            // model or member checks.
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

            // Checks the whole patched member list, including members already stored, not only
            // those the patch adds.
            var membersExist = await MembersExist(currentResource.Members).ConfigureAwait(false);
            if (!membersExist)
            {
                Exception = new ScimRequestProcessingException("Not all members exist.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            return true;
        }
    }
}
