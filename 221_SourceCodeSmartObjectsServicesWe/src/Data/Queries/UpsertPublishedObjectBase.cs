namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    /// <summary>
    /// The base the UpsertPublishedObject template is generated over.
    /// </summary>
    internal abstract class UpsertPublishedObjectBase : QueryTemplateBase
    {
    }
}
