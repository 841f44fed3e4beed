/*
 * Declares the fixed parameter definitions shared by service objects. Each field registers itself
 * in the ParameterDefinition cache when the class is first used. Site URL, list id and field
 * internal name take their display labels from resources.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters
{
    public static class ParameterDefinitions
    {
        /// <summary>
        /// ListId and FormId use SoType.Guid. The other four use SoType.Text.
        /// </summary>
        public static readonly IParameterDefinition SiteUrl = ParameterDefinition.GetInstance(
            "com_k2_sharepoint_siteurl", Resources.label_SiteUrl, SoType.Text);
        public static readonly IParameterDefinition ListUrl = ParameterDefinition.GetInstance(
            "ListUrl", "List Url", SoType.Text);
        public static readonly IParameterDefinition ListId = ParameterDefinition.GetInstance(
            "com_k2_sharepoint_listid", Resources.label_ListId, SoType.Guid);
        public static readonly IParameterDefinition FormId = ParameterDefinition.GetInstance(
            "com_k2_sharepoint_FormId", "Form Id", SoType.Guid);
        public static readonly IParameterDefinition FormType = ParameterDefinition.GetInstance(
            "com_k2_sharepoint_FormType", "Form Type", SoType.Text);
        public static readonly IParameterDefinition FieldInternalName = ParameterDefinition.GetInstance(
            "com_k2_sharepoint_FieldInternalName", Resources.label_FieldInternalName, SoType.Text);
    }
}
