/*
 * Queries identities and security labels through framework method calls on the injected designer
 * client. Calls are routed to the "config" Id with either the "identities" class or the
 * "ExecuteSmartObject" class. Each reply is returned as a string, or null if it is not one.
 * Dispose disposes the client.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class IdentityProvider : IIdentityProvider
    {
        private readonly IDesignerClient designerClient;

        public IdentityProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public void Dispose()
        {
            this.designerClient.Dispose();
        }

        /// <summary>
        /// A paged search: the label, partial name, page index, page size and identity types to
        /// return are sent in that order.
        /// </summary>
        public string GetIdentities(string host, string label, string partialName, int page, int pageSize, List<string> typesToReturn)
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo(label, partialName, page, pageSize, typesToReturn)
            {
                Host = host,
                Id = "config",
                ClassId = "identities",
                Method = "GetIdentities"
            };

            string result = designerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        /// <summary>
        /// Lists the members of one group, named by its fully qualified name. The defaults ask for
        /// page 0 with 5 entries.
        /// </summary>
        public string GetIdentitiesByGroup(string host, string label, string identityFQName, int page = 0, int pageSize = 5)
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo(label, identityFQName, page, pageSize)
            {
                Host = host,
                Id = "config",
                ClassId = "identities",
                Method = "GetIdentitiesByGroup",
            };

            string result = designerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        /// <summary>
        /// Takes only the host; the labels come from a SmartObject executed on the server.
        /// </summary>
        public string GetSecurityLabels(string host)
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo()
            {
                Host = host,
                Id = "config",
                ClassId = "ExecuteSmartObject",
                Method = "ExecuteGetLabelsSmartObject"
            };

            string result = designerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

    }
}
