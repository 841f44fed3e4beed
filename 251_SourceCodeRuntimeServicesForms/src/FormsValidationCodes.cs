/*
 * Defines fixed integer codes from 1000 to 1003 for forms validation results; the private
 * constructor prevents instantiation.
 */
namespace SourceCode.Runtime.Services.Forms
{
    public sealed class FormsValidationCodes
    {
        private FormsValidationCodes()
        {
        }

        public static readonly int ItemCheckedOut = 1000;

        public static readonly int LicenseTypeInsufficient = 1001;

        public static readonly int ReferenceInformation = 1002;

        public static readonly int IncompatibleCustomization = 1003;
    }
}
