/*
 * Error kinds reported on ScimModelException and ScimRequestProcessingException. EnumMember values
 * give each member a camelCase serialized name, e.g. InvalidFilter serializes as "invalidFilter",
 * when written by a serializer that honours EnumMember.
 */
using System.Runtime.Serialization;

namespace SourceCode.Models.Scim
{
    public enum ScimErrorKind
    {
        /// <summary>
        /// Serialized names must stay as written, since they are the text written for the error
        /// type.
        /// </summary>
        [EnumMember(Value = "invalidFilter")]
        InvalidFilter,
        [EnumMember(Value = "tooMany")]
        TooMany,
        [EnumMember(Value = "uniqueness")]
        Uniqueness,
        [EnumMember(Value = "mutability")]
        Mutability,
        [EnumMember(Value = "invalidSyntax")]
        InvalidSyntax,
        [EnumMember(Value = "invalidPath")]
        InvalidPath,
        [EnumMember(Value = "noTarget")]
        NoTarget,
        [EnumMember(Value = "invalidValue")]
        InvalidValue,
        [EnumMember(Value = "invalidVers")]
        InvalidVers,
        [EnumMember(Value = "sensitive")]
        Sensitive,
        [EnumMember(Value = "notFound")]
        NotFound,
        [EnumMember(Value = "forbidden")]
        Forbidden,
        [EnumMember(Value = "internalServerError")]
        InternalServerError // not part of SCIM
    }
}
