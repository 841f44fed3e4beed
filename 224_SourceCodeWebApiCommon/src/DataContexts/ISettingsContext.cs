using SourceCode.Web.Api.Common.DataContexts;

namespace SourceCode.Web.Api.Common.DataContexts
{
    /// <summary>
    /// The in memory environment settings context interface.
    /// </summary>
    public interface ISettingsContext
    {
        string ApplicationName { get; }

        OAuthSettings OAuth { get; set; }

        bool IsEnabled { get; set; }

        ApiCorsSettings CorsSettings { get; }

        /// <summary>
        /// Rebuilds the in-memory settings from the given data context.
        /// </summary>
        void Reload(IDataContext dataContext);
    }
}
