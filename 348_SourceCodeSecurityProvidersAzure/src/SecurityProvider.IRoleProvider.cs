/*
 * Implements group lookup by handing each call to a graph client context built on every read of
 * AadGraphClientContext. FindGroups and GetGroup log any exception with the provider context and
 * rethrow it. QueryGroupProperties is not wrapped.
 */
using System;
using System.Collections.Generic;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    public sealed partial class SecurityProvider : IRoleProvider
    {
        /// <summary>
        /// Passes null as extraData to the three-argument overload.
        /// </summary>
        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties)
        {
            return FindGroups(userName, properties, null);
        }

        /// <inheritdoc />
        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string extraData)
        {
            try
            {
                // Unlike FindUsers, extraData is passed through to the graph context.
                return AadGraphClientContext.FindGroups(userName, properties, extraData);
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{nameof(IRoleProvider)}.{nameof(FindGroups)}()", ex);
                throw;
            }
        }

        /// <inheritdoc />
        public IGroup GetGroup(string name)
        {
            return GetGroup(name, null);
        }

        /// <inheritdoc />
        public IGroup GetGroup(string name, string extraData)
        {
            try
            {
                return AadGraphClientContext.GetGroup(name, extraData);
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{nameof(IRoleProvider)}.{nameof(GetGroup)}()", ex);
                throw;
            }
        }

        /// <inheritdoc />
        public Dictionary<string, string> QueryGroupProperties()
        {
            // No logging wrapper here; exceptions reach the caller unlogged.
            return AadGraphClientContext.QueryGroupProperties();
        }
    }
}
