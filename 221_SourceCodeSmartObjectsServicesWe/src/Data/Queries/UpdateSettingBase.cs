namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    /// <summary>
    /// The base the UpdateSetting template is generated over.
    /// </summary>
    internal abstract class UpdateSettingBase : QueryTemplateBase
    {
    }
}
