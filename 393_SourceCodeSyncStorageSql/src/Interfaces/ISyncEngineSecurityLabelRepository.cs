/*
 * Declares how to resolve a provider type from an assembly name and how to produce a Provider for
 * a security label, with one method family each for AAD, MS Graph, legacy and SharePoint
 * providers. Within each family the overloads differ only in the extra inputs they accept: a
 * tenant id given as a fixed string or through a Func<string, string>, and an optional
 * providerInstanceDisable flag. The contract states no required call order between its members.
 */
namespace SourceCode.Sync.Storage.Sql.Interfaces
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Sync.Storage.Sql.Models;

    public interface ISyncEngineSecurityLabelRepository
    {
        /// <summary>
        /// Determines the provider type and returns a <see cref="ProviderType"/>
        /// </summary>
        /// <param name="executingType">Value of Assembly.GetExecutingAssembly.FullName</param>
        /// <returns>
        /// The <see cref="ProviderType"/>.
        /// </returns>
        ProviderType GetProviderType(string executingType);

        /// <summary>
        /// Overloads that omit providerInstanceDisable or any tenant input leave those choices to
        /// the implementation, because the interface fixes no default.
        /// </summary>
        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml);

        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml,
            bool providerInstanceDisable);

        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml,
            string tenantId);

        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml,
            string tenantId,
            bool providerInstanceDisable);

        /// <summary>
        /// Here the tenant id comes from a Func&lt;string, string&gt; rather than a fixed string,
        /// and the implementation decides which string it passes in.
        /// </summary>
        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml,
            Func<string, string> getTenantId);

        Provider ProcessAadProvider(
            string securityLabelName,
            string roleInitXml,
            Func<string, string> getTenantId,
            bool providerInstanceDisable);

        /// <summary>
        /// Unlike the AAD family, both MS Graph overloads require a tenant source and the
        /// providerInstanceDisable flag.
        /// </summary>
        Provider ProcessMSGraphProvider(
            string securityLabelName,
            string roleInitXml,
            string tenantId,
            bool providerInstanceDisable);

        Provider ProcessMSGraphProvider(
            string securityLabelName,
            string roleInitXml,
            Func<string, string> getTenantId,
            bool providerInstanceDisable);

        Provider ProcessLegacyProvider(
            string securityLabelName,
            string roleInitXml);

        Provider ProcessLegacyProvider(
            string securityLabelName,
            string roleInitXml,
            bool providerInstanceDisable);

        /// <summary>
        /// Single-provider form, which takes one group provider name together with its init XML.
        /// </summary>
        Provider ProcessSharePointProvider(
            string securityLabelName,
            string groupProviderName,
            string groupProviderInitXml);

        Provider ProcessSharePointProvider(
            string securityLabelName,
            string groupProviderName,
            string groupProviderInitXml,
            bool providerInstanceDisable);

        /// <summary>
        /// Multi-provider form, which takes a sequence of key-value pairs that, unlike a
        /// dictionary, can contain the same key more than once.
        /// </summary>
        Provider ProcessSharePointProvider(
            string securityLabelName,
            IEnumerable<KeyValuePair<string, string>> groupProviders);

        Provider ProcessSharePointProvider(
            string securityLabelName,
            IEnumerable<KeyValuePair<string, string>> groupProviders,
            bool providerInstanceDisable);
    }
}
