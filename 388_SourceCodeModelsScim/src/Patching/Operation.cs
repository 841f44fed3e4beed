/*
 * Models one entry of a SCIM PATCH request: the operation name, an optional target path and a
 * value. ScimGroupPatch, a concrete patch document type, sits alongside it. The Value setter keeps
 * only primitive values and text, turning JSON tokens into strings. ValidateRequestModel checks
 * the entry against the rule for each supported operation and returns the first error it finds, or
 * null.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Models.Scim.Properties;
using SourceCode.Models.Scim.Validation;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// Uses the SCIM defined PATCH request schema. Supports the operations, and supported paths in the SCIM specificaiton.
    /// </summary>
    [JsonObject("operation")]
    public class Operation : IValidator
    {
        public const string ElementName = "operation";
        /// <summary>
        /// The entries are lowercase, and ValidateRequestModel lowercases Op before looking it up
        /// here, so "Add" and "ADD" are accepted.
        /// </summary>
        public static readonly string[] SupportedOperations = new[] { "add", "remove", "replace" };
        private object? _value;

        /// <remarks>For deserialization only.</remarks>
        [JsonConstructor]
        public Operation()
        { }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [JsonProperty("path")]
        public string? Path { get; set; }

        /// <summary>
        /// Gets or sets the op.
        /// </summary>
        /// <value>The op.</value>
        [JsonProperty("op")]
        public string? Op { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        /// <exception cref="InvalidOperationException">Only primitive values are allowed.</exception>
        [JsonProperty("value")]
        public object? Value
        {
            get => _value;
            set
            {
                // Nulls and value types, which include structs such as DateTime or Guid, are
                // stored unchanged.
                if (value == null)
                {
                    _value = null;
                }
                else if (value.GetType().IsValueType || value is string)
                {
                    _value = value;
                }
                else if (value is JToken token)
                {
                    // A JToken is stored as its ToString output, so a JSON object or array arrives
                    // as indented JSON text and later code receives a string rather than a token
                    // tree.
                    _value = token.ToString();
                }
                else
                {
                    // Any other reference type, such as a list or a custom class, is rejected at
                    // assignment, and this includes assignment during deserialization.
                    throw new InvalidOperationException("Only primitive types, strings and JToken values are allowed");
                }
            }
        }

        public virtual ScimError? ValidateRequestModel()
        {
            // The checks run in order and the first failure decides the error. A missing op gives
            // InvalidSyntax; an unknown op, a remove without a path or an add without a value give
            // InvalidValue.
            if (String.IsNullOrWhiteSpace(Op))
            {
                return new ScimError(HttpStatusCode.BadRequest, Resources.ScimErrorInvalidOperation, ScimErrorKind.InvalidSyntax);
            }

            string opLower = Op.ToLower();
            if (!SupportedOperations.Contains(opLower))
            {
                return new ScimError(HttpStatusCode.BadRequest, "Request contains unsupported operations. Supported must be one of \"add\", \"remove\", or \"replace\".", ScimErrorKind.InvalidValue);
            }

            if (opLower == "remove" && String.IsNullOrEmpty(Path))
            {
                return new ScimError(HttpStatusCode.BadRequest, "The 'path' attribute is required when performing a 'remove' operation.", ScimErrorKind.InvalidValue);
            }
            // replace has no check of its own, so it passes with or without a path and a value.
            if (opLower == "add" && Value == null)
            {
                return new ScimError(HttpStatusCode.BadRequest, "The 'add' operation MUST contain a 'value' member.", ScimErrorKind.InvalidValue);
            }

            return null;
        }
    }

    /// <summary>
    /// A concrete subclass of the abstract ScimPatch that adds no members, giving the serializer a
    /// type it can create for group patch documents.
    /// </summary>
    public class ScimGroupPatch : ScimPatch
    {
        /// <remarks>For deserialization only.</remarks>
        [JsonConstructor]
        public ScimGroupPatch()
        { }
    }
}
