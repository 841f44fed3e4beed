/*
 * Holds six resolver ID strings as compile-time constants, each named after a field or field part
 * type.
 */
namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class ResolverIdConstants
    {
        public const string K2FieldResolverId = "106C5886-18B1-4c09-BEB3-6F7342669D18";
        public const string ValueTypePartResolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";
        public const string WorkflowContextFieldPartResolverId = "2EF2EECE-C347-480a-BAC4-81ADF8872B26";
        public const string XmlFieldPartResolverId = "39F80EC4-3609-4a43-A995-41F3EC4D042D";
        public const string DataFieldPartResolverId = "A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2";
        public const string ItemReferenceFieldPartResolverID = "DCAB9253-08BC-4B14-A7B8-AD1D972642D9";
    }
}
