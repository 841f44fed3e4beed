using System;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Framework;

namespace SourceCode.Forms.Utilities
{
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// The sections of a validation message that names a reference: how it is referenced, its
        /// type, status, guid, system name and display name.
        /// </summary>
        internal partial struct ValidationMessageParts
        {
            internal ValidationError SourceError;
            internal string ReferenceAs;
            internal string RefName;
            internal string RefDisplayName;
            internal ReferenceType RefType;
            internal ReferenceStatus RefStatus;
            internal Guid RefGuid;
        }

        /// <summary>
        /// The parts of the first message that references one of refTypes, named as GetValidationMessageParts names
        /// them, or defaultName when no message does.
        /// </summary>
        private ValidationMessageParts GetValidationMessageParts(ValidationResult validation, string defaultName, params ReferenceType[] refTypes)
        {
            return GetValidationMessageParts(validation, refTypes, defaultName);
        }

        /// <summary>
        /// As above; for an external view the reference only names the view, so only its system
        /// and display names are kept.
        /// </summary>
        private ValidationMessageParts GetValidationMessageParts(ValidationResult validation, string defaultName, ReferenceType refTypes, bool isExternalView)
        {
            ValidationMessageParts parts = GetValidationMessageParts(validation, new[] { refTypes }, defaultName);
            if (isExternalView)
            {
                parts.RefGuid = Guid.Empty;
                parts.RefType = null;
                parts.RefStatus = ReferenceStatus.None;
            }
            return parts;
        }
    }
}
