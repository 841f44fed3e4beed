/*
 * Integer validation codes grouped by range: 0 for general, 100 to 112 for duplicate, not-found
 * and return-type mismatch cases, and 200 to 202 for conflicts.
 */
namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Being const, these values are compiled into calling assemblies, so changing one requires
    /// rebuilding its users.
    /// </summary>
    public class StandardValidationCodes
    {
        public const int General = 0;

        public const int DuplicatePropertyName = 100;
        public const int DuplicateMethodName = 101;
        public const int DuplicateTypeName = 102;
        public const int DuplicateParamterName = 103;
        public const int DuplicateVariableName = 104;
        public const int DuplicateFileName = 105;

        public const int PropertyNotFound = 106;
        public const int MethodNotFound = 107;
        public const int TypeNotFound = 108;
        public const int ParameterNotFound = 109;
        public const int VariableNotFound = 110;
        public const int FileNotFound = 111;
        public const int ReturnTypeMismatch = 112;

        /// <summary>
        /// The conflict codes begin a separate range at 200, apart from the 100-range codes.
        /// </summary>
        public const int VersionConflict = 200;
        public const int NamedConflict = 201;
        public const int SystemConflict = 202;
    }
}
