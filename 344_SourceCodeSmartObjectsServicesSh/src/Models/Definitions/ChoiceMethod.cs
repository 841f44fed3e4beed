/*
 * Holds GetFieldMetaData, the same value as ListItemMethod.GetFieldMetaData.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class ChoiceMethod
    {
        // Public methods
        public const string GetFieldMetadata = "GetFieldMetaData";
    }
}
