using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;

using System.Net;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.Validation
{
    /// <summary>
    /// Provides validation for a SCIM user replace operation that evaluates business rules and the validation data before processing the request.
    /// </summary>
    public class UserReplaceValidator : ValidatorBase<ScimUser>
    {
        private readonly string _userScimId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserReplaceValidator"/> class.
        /// </summary>
        /// <param name="context">A ScimCore <see cref="ScimUser"/> object.</param>
        /// <param name="repository">A <see cref="IScimRepository"/> implementation.</param>
        /// <param name="providerName">The configured sync automation provider name. Used to verify data exists in the repository.</param>
        /// <param name="providerInstanceName">The configured sync automation provider instance name. Used to verify data exists in the repository.</param>
        /// <param name="userScimId">The SCIM identifier of the user to replace.</param>
        public UserReplaceValidator(ScimUser context, IScimRepository repository, string providerName, string providerInstanceName, string userScimId) : base(context, repository, providerName, providerInstanceName)
        {
            _userScimId = userScimId;
        }

        /// <inheritdoc />
        public override ScimRequestProcessingException Exception { get; internal set; }

        /// <inheritdoc />
        public override async Task<bool> IsValid()
        {
            // The path identifier must be present and match the body's Id ignoring case, so a
            // request cannot replace one user while naming another in its body.
            if (string.IsNullOrWhiteSpace(_userScimId) || !_userScimId.Equals(Context.Id, System.StringComparison.OrdinalIgnoreCase))
            {
                Exception = new ScimRequestProcessingException("Resource identifier mismatch.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                return false;
            }

            // Archived users count as missing here, because GetIdentityAsync returns null for
            // them; the stored record is kept to compare set-once fields later.
            if (await GetIdentityAsync(Context.Id, IdentityType.User).ConfigureAwait(false) is not IScimIdentity identity)
            {
                Exception = new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
                return false;
            }

            // A manager is only checked when one is supplied; the null-conditional chain lets a
            // request without an enterprise extension pass this step.
            if (Context?.EnterpriseUser?.Manager is ScimManager manager)
            {
                string managerScimId = manager.GetLookupValue();
                // The manager must be a non-archived user from the same provider and instance;
                // GetLookupValue is the identifier that is looked up.
                if (!await VerifyIdentityExistsAsync(managerScimId).ConfigureAwait(false))
                {
                    Exception = new ScimRequestProcessingException("Manager does not exist.", HttpStatusCode.BadRequest, ScimErrorKind.InvalidValue);
                    return false;
                }
            }

            // Set-once fields are compared against the stored record converted to a SCIM user, so
            // the check sees the same property names as the request.
            if (ValidateReplacePropertyMetadata(identity.ToScimUser()) is ScimRequestProcessingException exception)
            {
                Exception = exception;
                return false;
            }

            return true;
        }
    }
}
