/*
 * Implements user lookup by handing each call to a graph client context, which is built anew on
 * every read of AadGraphClientContext. FindUsers and GetUser log any exception together with the
 * provider context and then rethrow it. QueryUserProperties has no such wrapper, so its exceptions
 * reach the caller unlogged.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    public sealed partial class SecurityProvider : IMembershipProvider
    {
        /// <summary>
        /// extraData is ignored; the call behaves like the two-argument overload.
        /// </summary>
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
        {
            return FindUsers(groupName, properties);
        }

        /// <inheritdoc />
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties)
        {
            try
            {
                // Each read of AadGraphClientContext builds a new context and requests an OAuth
                // token first.
                return AadGraphClientContext.FindUsers(groupName, properties);
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{nameof(IRoleProvider)}.{nameof(FindUsers)}()", ex);
                throw;
            }
        }

        /// <inheritdoc />
        public IUser GetUser(string name)
        {
            // Passes null as extraData to the full overload.
            return GetUser(name, null);
        }

        /// <inheritdoc />
        public IUser GetUser(string name, string extraData)
        {
            try
            {
                return AadGraphClientContext.GetUser(name, extraData);
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{nameof(IRoleProvider)}.{nameof(GetUser)}()", ex);
                throw;
            }
        }

        /// <inheritdoc />
        public Dictionary<string, string> QueryUserProperties()
        {
            return AadGraphClientContext.QueryUserProperties();
        }
    }
}
