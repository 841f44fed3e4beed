/*
 * Defines the text names used for the identifier, tenant and additional-info parameters.
 */
namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    internal static class MethodParameterNames
    {
        public const string Identifier = "Identifier";
        public const string TenantId = "TenantID";
        public const string AdditionalInfo = "AdditionalInfo";
    }
}
