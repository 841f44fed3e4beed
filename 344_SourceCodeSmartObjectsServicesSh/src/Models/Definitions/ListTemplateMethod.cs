/*
 * Names the two list template methods, one single and one plural, as exact strings.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class ListTemplateMethod
    {
        public const string GetListTemplate = "GetListTemplate";

        public const string GetListTemplates = "GetListTemplates";
    }
}
