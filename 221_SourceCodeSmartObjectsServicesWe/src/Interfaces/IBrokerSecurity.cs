/*
 * Contract that decides whether a named user may call a given .NET method on a named service
 * object.
 */
using System.Reflection;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface IBrokerSecurity
    {
        bool IsUserAuthorized(string serviceObjectSystemName, string userName, MethodInfo dotNetMethodInfo);
    }
}
