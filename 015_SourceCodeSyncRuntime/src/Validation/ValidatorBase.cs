/*
 * Supplies the shared checks for validating a SCIM request against identities stored for one
 * provider name and provider instance name. The constructor requires a non-null resource,
 * repository, provider name and instance name. Subclasses implement IsValid, which records the
 * failure in Exception, and Validate runs it synchronously and throws that exception. Identity
 * lookups go through GetIdentityAsync, which hides deleted identities, so
 * VerifyIdentityExistsAsync and subclass checks treat them as missing. MembersExist checks member
 * references with one batch query, and ValidateReplacePropertyMetadata compares immutable
 * properties of the incoming resource against a stored copy.
 */
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.Validation
{
    /// <summary>
    /// Provides a base class for the validation of a SCIM request.
    /// </summary>
    /// <typeparam name="T">The type of SCIM resource being evaluated.</typeparam>
    public abstract class ValidatorBase<T> : IValidator where T : class
    {
        internal string ProviderName { get; set; }

        internal string ProviderInstanceName { get; set; }

        /// <summary>
        /// Gets ths SCIM repository to use during the validation.
        /// </summary>
        protected internal IScimRepository Repository { get; private set; }

        /// <summary>
        /// Gets the SCIM resource to be validated.
        /// </summary>
        protected internal T Context { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidatorBase{T}"/> class with SCIM request information.
        /// </summary>
        /// <param name="context">The SCIM resource to be validated.</param>
        /// <param name="repository">The SCIM repository containing data validation.</param>
        /// <param name="providerName">The configured sync automation provider name. Used to verify data exists in the repository.</param>
        /// <param name="providerInstanceName">The configured sync automation provider instance name. Used to verify data exists in the repository.</param>
        protected ValidatorBase(T context, IScimRepository repository, string providerName, string providerInstanceName)
        {
            // All four arguments are checked before any is stored, so a failed construction stores
            // nothing; empty strings are accepted.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (providerName == null)
            {
                throw new ArgumentNullException(nameof(providerName));
            }

            if (providerInstanceName == null)
            {
                throw new ArgumentNullException(nameof(providerInstanceName));
            }

            Context = context;
            Repository = repository;
            ProviderName = providerName;
            ProviderInstanceName = providerInstanceName;
        }

        /// <inheritdoc />
        public abstract ScimRequestProcessingException Exception { get; internal set; }

        /// <inheritdoc />
        public abstract Task<bool> IsValid();

        /// <inheritdoc />
        public void Validate()
        {
            // Blocks on the asynchronous check. If IsValid returns false without setting
            // Exception, Validate returns normally without throwing.
            if (IsValid().GetAwaiter().GetResult() == false && Exception != null)
            {
                throw Exception;
            }
        }

        /// <summary>
        /// Returns true only for an identity that exists and is not marked deleted, because it
        /// relies on GetIdentityAsync.
        /// </summary>
        internal async Task<bool> VerifyIdentityExistsAsync(string scimId, IdentityType identityType = IdentityType.User) => await GetIdentityAsync(scimId, identityType).ConfigureAwait(false) != null;

        internal async Task<IScimIdentity> GetIdentityAsync(string scimId, IdentityType identityType = IdentityType.User)
        {
            IScimIdentity identity = await Repository.GetIdentityAsync(ProviderName, ProviderInstanceName, scimId, identityType, false).ConfigureAwait(false);
            // Deleted identities are reported as null so every caller treats them the same as
            // missing ones.
            return identity != null && identity.Status != IdentityStatus.Deleted ? identity : null;
        }

        internal async Task<bool> MembersExist(ScimMember[] members)
        {
            // A null or empty member array counts as valid and returns true without querying the
            // repository.
            if (members != null && members.Any())
            {
                // Duplicate references are collapsed, so two members pointing at the same identity
                // need only one match. The query is deferred and is evaluated once for the
                // repository call and again for the loop.
                IEnumerable<string> membersLookup = members.Select(x => x.GetLookupValue()).Distinct();
                // Only the ScimID of each returned identity is kept, and no deleted-status filter
                // is applied here, unlike GetIdentityAsync.
                IEnumerable<string> identityIds = (await Repository.GetIdentitiesAsync(ProviderName, ProviderInstanceName, membersLookup).ConfigureAwait(false)).Select(x => x.ScimID);

                // Returns false at the first reference with no exact, case-sensitive ScimID match.
                // For example, lookups "a" and "b" with only "a" returned yield false.
                foreach (string member in membersLookup)
                {
                    if (!identityIds.Contains(member))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// comparison is read by property name from its own runtime type, so it does not have to
        /// share Context's type; a null comparison throws instead of returning an error.
        /// </summary>
        internal ScimRequestProcessingException ValidateReplacePropertyMetadata(object comparison)
        {
            if (comparison == null)
            {
                throw new ArgumentNullException(nameof(comparison));
            }

            ScimRequestProcessingException exception = null;
            // Uses the runtime type of Context, so public properties declared on a derived
            // resource type are also checked.
            Type type = Context.GetType();
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in properties)
            {
                // Properties without PropertyMetadataAttribute are skipped entirely.
                if (property.GetCustomAttribute<PropertyMetadataAttribute>() is PropertyMetadataAttribute metadata)
                {
                    string propertyName = property.Name;
                    var comparisonType = comparison.GetType();
                    var comparisonProperty = comparisonType.GetProperty(propertyName);
                    // A metadata-marked property that is missing on the comparison object ends
                    // validation with a Mutability error instead of being skipped.
                    if (comparisonProperty == null)
                    {
                        exception = new ScimRequestProcessingException($"Unable to peform validation. Property '{comparisonType.Name}.{propertyName}' not found",
                            HttpStatusCode.BadRequest, ScimErrorKind.Mutability);
                        return exception;
                    }

                    var comparisonValue = comparisonProperty.GetValue(comparison);
                    var currentValue = property.GetValue(Context);
                    // Only Immutable properties are compared; every other mutability value passes.
                    switch (metadata.Mutability)
                    {
                        case Models.Scim.Enums.PropertyMutability.Immutable:
                            exception = VerifyImmutable(propertyName, currentValue, comparisonValue);
                            break;
                        default:
                            break;
                    }

                    // Stops at the first violation, so at most one error is returned.
                    if (exception != null)
                    {
                        break;
                    }
                }
            }

            return exception;
        }

        internal ScimRequestProcessingException VerifyImmutable(string propertyName, object value, object comparison)
        {
            // An incoming null is accepted, so omitting an immutable value never fails, even when
            // a value is already stored.
            if (value == null)
            {
                return null;
            }

            // Values are compared by their ToString text, ordinal and case-sensitive. For example,
            // incoming "abc" against stored null fails, and so does "ABC" against "abc".
            if (value.ToString().Equals(comparison?.ToString()))
            {
                return null;
            }

            return new ScimRequestProcessingException($"{propertyName} cannot be null or modified. It can only be set once.",
                HttpStatusCode.BadRequest, ScimErrorKind.Mutability);
        }
    }
}
