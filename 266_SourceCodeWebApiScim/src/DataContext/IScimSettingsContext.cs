using SourceCode.Web.Api.Common.DataContexts;

namespace SourceCode.Web.Api.Scim.DataContext
{
    /// <summary>
    /// The SCIM API's settings, as the dependency resolver hands them to the pipeline.
    /// </summary>
    public interface IScimSettingsContext : ISettingsContext
    {
    }
}
