/*
 * Exposes facts about the local machine's network as static properties: whether it belongs to a
 * domain, and its host names. Domain membership can be forced through DomainOverride. Otherwise it
 * is looked up through Active Directory every time the property is read.
 */
using SourceCode.Install.Logging;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Net;

namespace SourceCode.Install.Windows
{
    public static class NetworkHelper
    {

        /// <summary>
        /// Null means the Active Directory lookup is used. A true or false value is returned as is,
        /// and it is read on each call, so it can be changed at any time.
        /// </summary>
        public static bool? DomainOverride = null;

        [CommonAttribute.AvailableAsVariable]
        public static bool OnDomain
        {
            get { return IsOnDomain(); }
        }

        /// <summary>
        /// Any exception thrown during the forest lookup, for example on a machine that is not
        /// joined to a domain, produces false instead of an error.
        /// </summary>
        static bool IsOnDomain()
        {
            try
            {
                if (DomainOverride != null)
                {
                    return DomainOverride.Value;
                }

                // This line returns 'true' if the computer has a valid AD connection.
                if (Forest.GetCurrentForest().Domains.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [CommonAttribute.AvailableAsVariable("GetHostName")]
        public static string HostName
        {
            get { return Dns.GetHostName(); }
        }

        [CommonAttribute.AvailableAsVariable]
        public static string HostNameFQDN
        {
            // The name returned is the one resolved for "localhost", not the value of HostName
            // with a suffix added.
            get { return Dns.GetHostEntry("localhost").HostName; }
        }

    }
}
