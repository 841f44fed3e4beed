using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.Validation;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// SCIM Patch document that follows the schema described in the SCIM docs
    /// </summary>
    [JsonObject("patchop")]
    public abstract class ScimPatch : IScimSchematized, IValidator
    {
        public const string ElementName = "patchop";
        public const string Urn = "urn:ietf:params:scim:api:messages:2.0:PatchOp";

        /// <summary>
        /// Initializes a new instance of the <see cref="ScimPatch"/> class.
        /// </summary>
        protected ScimPatch()
            : base()
        { }

        /// <summary>
        /// Gets the scim schemas list.
        /// </summary>
        /// <value>The schemas.</value>
        [JsonProperty(PropertyName = "schemas", Order = 0, Required = Required.Always)]
        public virtual IList<string> Schemas => new List<string>() { Urn };

        /// <summary>
        /// Gets the operations.
        /// </summary>
        /// <value>The operations.</value>
        [JsonProperty(PropertyName = "operations", Order = 10, Required = Required.Always)]
        public virtual Operation[]? Operations { get; set; }

        /// <summary>
        /// Indicates if the patch changed the resource that was patched
        /// </summary>
        [JsonIgnore]
        public bool HasChanged { get; private set; }

        /// <summary>
        /// Applies the patch to the supplied object.
        /// </summary>
        /// <param name="objectToApplyTo">The object to apply to.</param>
        /// <typeparam name="T">Any <see cref="ScimResource"/></typeparam>
        /// <returns>The patched object.</returns>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="InvalidOperationException" />
        public T Apply<T>(T objectToApplyTo)
            where T : ScimResource
        {
            if (objectToApplyTo == null)
            {
                throw new ArgumentNullException(nameof(objectToApplyTo));
            }

            // An empty operations array throws here, although ValidateRequestModel accepts it.
            if (Operations == null || !Operations.Any())
            {
                throw new InvalidOperationException("A valid collection of operations required.");
            }

            // Each path receives the result of the previous one, so operations apply in array
            // order and later ones see earlier changes.
            T res = objectToApplyTo;
            foreach (Operation operation in Operations)
            {
                foreach (ScimPath path in ScimPath.Create<T>(operation))
                {
                    res = path.Apply(res);
                    // Or-assigned, so one changing path marks the whole patch as changed;
                    // HasChanged is never reset, so reusing the instance keeps a true from earlier
                    // calls.
                    HasChanged |= path.HasChanged;
                }
            }

            return res;
        }

        public virtual ScimError? ValidateRequestModel()
        {
            // A null or empty operations array yields no error here; Apply rejects it instead.
            if (Operations?.Length > 0)
            {
                foreach (Operation op in Operations)
                {
                    ScimError? error = op.ValidateRequestModel();
                    if (error != null)
                    {
                        // Stops at the first invalid operation, so only one error is reported per
                        // request.
                        return error;
                    }
                }
            }

            return null;
        }
    }
}
