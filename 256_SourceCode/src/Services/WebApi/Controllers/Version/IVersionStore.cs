using System.Collections.Generic;
using System.Net.Http;

namespace SourceCode.Services.WebApi.Controllers.Version
{
    /// <summary>
    /// Version store is an application wide API for managing API versions.
    /// It allows for parsing version headers from request headers, and retrieving the version supplied in the request.
    /// </summary>
    public interface IVersionStore
    {
        /// <summary>
        /// Gets the supported versions of the CALRELIO Services. Includes version, and the base urls
        /// </summary>
        IEnumerable<ControllerVersion> SupportedVersions { get; }

        /// <summary>
        /// Requested version of the request.
        /// </summary>
        /// <param name="request">Request message that MAY contain a version header</param>
        /// <returns><see cref="ControllerVersion"/> for the current request if one was supplied or otherwise <see cref="DefaultControllerVersion"/></returns>
        ControllerVersion VersionOfRequest(HttpRequestMessage request);
    }
}
