/*
 * Builds the OWIN CoreAuthenticationOptions for an audience from appSettings flags. It wires the
 * Validation callbacks for the basic, Windows and API-key checks, plus an OAuth resource lookup
 * that goes through IDataContext.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http.Dependencies;
using System.Web.Mvc;

using Microsoft.Owin.Security;
using SourceCode.Owin.Security;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Security
{
    public class Authentication
    {
        public CoreAuthenticationOptions GetCoreAuthenticationOptions(string audience, IDataContext dataContext)
        {
            // Each flag is read with bool.Parse. A missing key takes the default shown here (basic
            // challenge on, every other scheme off), while any value other than true or false, in
            // any case, throws FormatException.
            var authOptions = new CoreAuthenticationOptions(audience)
            {
                UseBasicChallenge = bool.Parse(ConfigurationManager.AppSettings["UseBasicAuthChallenge"] ?? "true"),

                UseBasicAuthentication = bool.Parse(ConfigurationManager.AppSettings["UseBasicAuthentication"] ?? "false"),
                OnValidateBasic = Validation.ValidateBasicCredentials,

                UseOAuth2Authentication = bool.Parse(ConfigurationManager.AppSettings["UseOAuth2Authentication"] ?? "false"),
                OnGetOAuthResources = () => GetOAuthResources(dataContext),

                UseWindowsAuthentication = bool.Parse(ConfigurationManager.AppSettings["UseWindowsAuthentication"] ?? "false"),
                OnValidateWindows = Validation.ValidateWindowsCredentials,

                UseApiKeyAuthentication = bool.Parse(ConfigurationManager.AppSettings["UseApiKeyAuthentication"] ?? "false"),
                OnValidateApiKey = Validation.ValidateApiKey,

            };

            DevLog.Debug("Use BasicAuth: {0} (UseBasicChallenge: {3})\nUse OAuth2: {1}\nUse WindowsAuth: {2}",
                authOptions.UseBasicAuthentication,
                authOptions.UseOAuth2Authentication,
                authOptions.UseWindowsAuthentication,
                authOptions.UseBasicChallenge);

            return authOptions;
        }

        internal static Task<List<OAuthResource>> GetOAuthResources(IDataContext dataContext)
        {
            DevLog.Debug($"{nameof(GetOAuthResources)}()");
            // A null context given at setup is replaced by one resolved at call time; the
            // resources are fetched synchronously and wrapped in a completed task.
            dataContext = dataContext ?? Utils.Resolve<IDataContext>();

            return Task.FromResult(dataContext.GetOAuthValidationResources());
        }

    }
}
