namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    /// <summary>
    /// The base the UpdateCorsSetting template is generated over.
    /// </summary>
    internal abstract class UpdateCorsSettingBase : QueryTemplateBase
    {
    }
}
