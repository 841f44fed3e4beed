using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Collections.Generic;
using SourceCode.Configuration.Checklist.Properties;

namespace SourceCode.Configuration.Checklist.Tasks.Kerberos
{
    /// <summary>
    /// The failure reason that occured during an SPN operation.
    /// </summary>
    [Serializable]
    public class ServicePrincipalNameException : Exception
    {
        /// <summary>
        /// Gets the reason for the failure.
        /// </summary>
        public ServicePrincipalNameFailure FailureReason { get; private set; }

        /// <summary>
        /// Initializes a new ServicePrincipalNameException with an informative message, and a specific SPN as the failure reason (cause).
        /// </summary>
        /// <param name="spn">The SPN which was the cause for the failure.</param>
        /// <param name="inner">The exception that was thrown by the action which was unhandled.</param>
        public ServicePrincipalNameException(string spn, Exception inner) : base(String.Format(Resources.EX_Unknown, spn), inner)
        {
            // Used when an unexpected error is wrapped; the specific failures are set elsewhere.
            FailureReason = ServicePrincipalNameFailure.Unknown;
        }

        /// <summary>
        /// Special constructor for deserializing. Not used.
        /// </summary>
        /// <param name="info">Deserialization information.</param>
        /// <param name="context">Deserialization context.</param>
        public ServicePrincipalNameException(string spn, ServicePrincipalNameFailure failure)
            : base(String.Format(failure == ServicePrincipalNameFailure.Duplicate ? Resources.EX_SPNDuplicate : failure == ServicePrincipalNameFailure.DoesNotExist ? Resources.Ex_SPNNotFound : Resources.EX_Unknown, spn))
        {
            FailureReason = failure;
        }

        protected ServicePrincipalNameException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // This expects a "FailureReason" entry, and deserializing without one throws.
            FailureReason = (ServicePrincipalNameFailure)info.GetValue("FailureReason", typeof(ServicePrincipalNameFailure));
        }
    }

    /// <summary>
    /// Provides static methods for managing Service Principal Names.
    /// </summary>
    public static class SpnTools
    {
        /// <summary>
        /// Returns where an SPN is delegated
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        /// <returns>Delegation level for SPN.</returns>
        public static DelegationLevels DelegationOfSPN(string spn)
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                    {
                        // The SPN goes into the LDAP filter without escaping, so characters such
                        // as '*' or ')' change what is matched.
                        searcher.Filter = String.Format("(ServicePrincipalName={0})", spn);
                        searcher.SearchScope = SearchScope.Subtree;

                        var result = searcher.FindAll();
                        // More than one match is an error, since delegation can only be read for a
                        // single account.
                        if (result.Count > 1)
                            throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.Duplicate);

                        if (result.Count == 0)
                            throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.DoesNotExist);

                        var values = result[0].Properties["userAccountControl"];

                        if (values.Count == 0)
                            return DelegationLevels.NotDelegated;

                        // The raw userAccountControl flags are cast to the enum directly, so bits
                        // that are not delegation bits are kept too.
                        return (DelegationLevels)((int)values[0]);
                    }
                }
            }
            catch (ServicePrincipalNameException) { throw; } // Don't wrap ServicePrincipalNameException exceptions
            catch (Exception ex)
            {
                // Any other error is wrapped with the failure reason Unknown.
                throw new ServicePrincipalNameException(spn, ex);
            }
        }

        /// <summary>
        /// Returns where a user is delegated
        /// </summary>
        /// <param name="username">Username to check for.</param>
        /// <returns>Delegation level for username.</returns>
        public static DelegationLevels DelegationOfSPNAsUser(string username)
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                    {
                        searcher.Filter = String.Format("(sAMAccountName={0})", username);
                        searcher.SearchScope = SearchScope.Subtree;

                        var result = searcher.FindAll();

                        // An unknown account is reported as not delegated rather than as an error.
                        if (result.Count == 0)
                            return DelegationLevels.NotDelegated;

                        var values = result[0].Properties["userAccountControl"];

                        if (values.Count == 0)
                            return DelegationLevels.NotDelegated;

                        return (DelegationLevels)((int)values[0]);
                    }
                }
            }
            catch (ServicePrincipalNameException) { throw; } // Don't wrap ServicePrincipalNameException exceptions
            catch (Exception ex)
            {
                throw new ServicePrincipalNameException(username, ex);
            }
        }

        /// <summary>
        /// Sets the SPN to use the specified level of delegation.
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        /// <param name="minimumLevel">The minimum level of delegation to apply to the SPN.</param>
        public static void SetSPN(string spn, DelegationLevels minimumLevel)
        {
            using (var domain = Domain.GetCurrentDomain())
            {
                using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                {
                    searcher.Filter = String.Format("(servicePrincipalName={0})", spn);
                    searcher.SearchScope = SearchScope.Subtree;

                    var result = searcher.FindAll();
                    // With several matches only the first account is changed.
                    if (result.Count == 0)
                        throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.DoesNotExist);

                    var entry = result[0].GetDirectoryEntry();

                    var existingLevels = (int)entry.Properties["userAccountControl"][0];

                    // Ensure at-least the minimum is in-place.
                    if ((existingLevels & (int)minimumLevel) == 0)
                    {
                        existingLevels = existingLevels | (int)minimumLevel;

                        entry.Properties["userAccountControl"][0] = existingLevels;
                        entry.CommitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Create a new Service Principal Name.
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        /// <param name="sidSDDL">The object's security identifier represented in SDDL form.</param>
        public static void CreateSPN(string spn, string sidSDDL)
        {
            var sid = new SecurityIdentifier(sidSDDL);
            using (var domain = Domain.GetCurrentDomain())
            {
                using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                {
                    // Accounts are found by SID, and the SPN is then added to that account.
                    searcher.Filter = String.Format("(objectsid={0})", sid.Value);
                    searcher.SearchScope = SearchScope.Subtree;

                    var result = searcher.FindAll();
                    if (result.Count == 0)
                        throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.DoesNotExist);

                    var entry = result[0].GetDirectoryEntry();

                    // The SPN is not added twice, but changes are committed even when nothing was
                    // added.
                    if (!entry.Properties["servicePrincipalName"].Contains(spn))
                    {
                        entry.Properties["servicePrincipalName"].Add(spn);
                    }

                    entry.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Gets the names of the accounts registered with the supplied SPN.
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        /// <returns>List of account names</returns>
        /// <exception cref="Kerberos.ServicePrincipalNameException"></exception>
        public static IEnumerable<string> GetSPNs(string spn)
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                    {
                        searcher.Filter = String.Format("(ServicePrincipalName={0})", spn);
                        searcher.SearchScope = SearchScope.Subtree;

                        var results = searcher.FindAll();

                        var tmp = new List<string>();

                        foreach (SearchResult r in results)
                        {
                            // An account without a name property makes this throw, and the error
                            // is then wrapped.
                            tmp.Add(r.Properties["name"][0].ToString());
                        }

                        return tmp;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ServicePrincipalNameException(spn, ex);
            }
        }

        /// <summary>
        /// Clears the Service Principal Names of every user or computer account the supplied SPN is registered to.
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        public static void RemoveSPNs(string spn)
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                    {
                        searcher.Filter = String.Format("(ServicePrincipalName={0})", spn);
                        searcher.SearchScope = SearchScope.Subtree;

                        var results = searcher.FindAll();

                        var tmp = new List<string>();

                        foreach (SearchResult r in results)
                        {
                            // Each account is changed only once, even when it is returned more
                            // than once.
                            if (tmp.Contains(r.Path)) continue;
                            tmp.Add(r.Path);

                            var ad0 = r.GetDirectoryEntry();
                            // Setting the value to null removes every SPN on the account, not only
                            // the one searched for.
                            ad0.Properties["servicePrincipalName"].Value = null;
                            ad0.CommitChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ServicePrincipalNameException(spn, ex);
            }
        }

        /// <summary>
        /// Validates that an SPN exists and returns the SID associated with it.
        /// If SPN does not exist or there are multiple SPNs, an exception is raised.
        /// </summary>
        /// <param name="spn">Service Principal Name.</param>
        /// <returns>The security identifier of the logon account associated with spn</returns>
        public static SecurityIdentifier ValidateSPN(string spn)
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    using (var searcher = new DirectorySearcher(domain.GetDirectoryEntry()))
                    {
                        searcher.Filter = String.Format("(ServicePrincipalName={0})", spn);
                        searcher.SearchScope = SearchScope.Subtree;

                        var result = searcher.FindAll();
                        if (result.Count > 1)
                            throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.Duplicate);

                        if (result.Count == 0)
                            throw new ServicePrincipalNameException(spn, ServicePrincipalNameFailure.DoesNotExist);

                        // The SID is read from the raw objectsid bytes starting at offset 0.
                        return new SecurityIdentifier((byte[])result[0].Properties["objectsid"][0], 0);
                    }
                }
            }
            catch (ServicePrincipalNameException) { throw; } // Don't wrap ServicePrincipalNameException exceptions
            catch (Exception ex)
            {
                throw new ServicePrincipalNameException(spn, ex);
            }
        }
    }
}
