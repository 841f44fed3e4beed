/*
 * Declares one call that applies a named security label's provider settings, or disables it.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ISecurityLabelConnector
    {
        void ApplySecurityLabelChanges(string securityLabelName, string providerClassName, string providerInstanceName, string initXmlValue, bool disable = false);
    }
}
