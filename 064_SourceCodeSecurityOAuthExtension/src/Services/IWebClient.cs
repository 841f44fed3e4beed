/*
 * Sends a body as a JSON POST and returns the disposable response.
 */
using System;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public interface IWebClient
    {
        IWebResponse Post<T>(Uri uri, T body);
    }
}
