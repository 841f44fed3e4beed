/*
 * Factory methods for the ScimModelException instances raised while processing patch paths and
 * filters. Every one uses HTTP 400 BadRequest, sets a specific ScimErrorKind and puts the
 * offending path, value or attribute list into the message. The methods return the exception
 * rather than throwing it, so callers must write "throw ScimPathErrors.X(...)". The inner
 * exception is passed through unchanged and may be null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Exceptions;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// See spec: https://tools.ietf.org/html/rfc7644#section-3.12
    /// </summary>
    internal static class ScimPathErrors
    {
        /// <summary>
        /// InvalidSyntax: the path as given cannot be split into attribute, operator and value
        /// parts.
        /// </summary>
        internal static ScimModelException InvalidSyntaxException(Exception innerException, string invalidItem)
        {
            return new ScimModelException("Invalid OperatorPath, Path or ValuePath combination. Path: '" + invalidItem + "'",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidSyntax,
                                          innerException);
        }

        /// <summary>
        /// Mutability: the attribute's mutability level does not allow the update. The enum member
        /// name goes into the message, e.g. "Cannot update a 'ReadOnly' attribute".
        /// </summary>
        internal static ScimModelException MutablilityException(Exception innerException, PropertyMutability propertyMutability, string attributePath)
        {
            return new ScimModelException("Cannot update a '" + propertyMutability.ToString() + "' attribute. Attribute: '" + attributePath + "'.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.Mutability,
                                          innerException);
        }

        /// <summary>
        /// NoTarget: the path resolved to nothing to operate on. The message carries no path or
        /// value.
        /// </summary>
        internal static ScimModelException NoTargetExceptionPathOrValue(Exception innerException)
        {
            return new ScimModelException("The specified 'path' did not yield an attribute or attribute value that could be operated on.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.NoTarget,
                                          innerException);
        }

        /// <summary>
        /// InvalidPath: the named attribute is not part of the schema.
        /// </summary>
        internal static ScimModelException InvalidPathException(Exception innerException, string attributePath)
        {
            return new ScimModelException("The target attribute does not belong to the schema. Attribute: '" + attributePath + "'",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidPath,
                                          innerException);
        }

        /// <summary>
        /// InvalidValue for removing or clearing a required attribute. The required names are
        /// joined with "; ", e.g. userName and id become "userName; id".
        /// </summary>
        internal static ScimModelException InvalidValueExceptionRemoveRequiredAttribute(Exception innerException, string parentObjectName, IEnumerable<string> requiredProps)
        {
            var reqAttributes = string.Join("; ", requiredProps);
            return new ScimModelException("Cannot remove or unassign a required attribute from " + parentObjectName +
                                          ". Required attribues: '" + reqAttributes + "'.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidValue,
                                          innerException);
        }

        /// <summary>
        /// InvalidFilter: the filter text could not be parsed.
        /// </summary>
        internal static ScimModelException InvalidFilterExceptionParse(Exception innerException, string filterPath)
        {
            return new ScimModelException("Unable to parse the supplied filter: '" + filterPath + "'.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidFilter,
                                          innerException);
        }

        internal static ScimModelException InvalidValueExceptionParseValue(Exception innerException, object valuePath)
        {
            // Takes an object so any parsed value can be reported. A non-null value is converted
            // with ToString before being placed in the message, and a null one leaves the quotes
            // empty.
            if (valuePath != null)
                valuePath = valuePath.ToString();
            return new ScimModelException($"Unable to parse the supplied valuePath: '{valuePath}'.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidValue,
                                          innerException);
        }

        /// <summary>
        /// InvalidValue for a supplied value that lacks required attributes. It lists them the same
        /// way, joined with "; ".
        /// </summary>
        internal static ScimModelException InvalidValueExceptionRequiredAttributeNotSet(Exception innerException, string parentObjectName, IEnumerable<string> requiredAttributes)
        {
            var reqAttributes = string.Join("; ", requiredAttributes);
            return new ScimModelException("The supplied value does not contain all the required attributes for a " + parentObjectName +
                                          ". Required attribues: '" + reqAttributes + "'.",
                                          HttpStatusCode.BadRequest,
                                          ScimErrorKind.InvalidValue,
                                          innerException);
        }
    }
}
