using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Server.Properties;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// What the message bus runtime shares with code outside it (the event bus mailer): the bus as
    /// destination, its container, and the resolution of addresses to host server identities.
    /// Until the runtime sets it up, addresses are left as they are.
    /// </summary>
    public static class EventBusInterop
    {
        private static Dictionary<string, string[]> _allProperties = new Dictionary<string, string[]>();
        private static IIdentityService _identityService;
        private static ILoggingService _logging;

        public static IMessageDestination Destination { get; private set; }
        public static CompositionContainer Container { get; private set; }

        public static void Initialize(IMessageDestination destination, CompositionContainer container, Dictionary<string, string[]> allProperties, IIdentityService identityService, ISecurityManager security, ILoggingService logging)
        {
            _allProperties = allProperties ?? new Dictionary<string, string[]>();
            _identityService = identityService;
            _logging = logging;
            Destination = destination;
            Container = container;
        }

        /// <summary>
        /// The identities the address may stand for, each as a copy of the address filled in from
        /// one identity; the address alone when nothing resolves it.
        /// </summary>
        public static AlternativeCollection[] ResolveCandidates(AlternativeCollection address)
        {
            var identities = Find(address);
            if (identities.Count == 0)
                return new[] { address };
            return identities.Select(x => Fill(new AlternativeCollection(address), x)).ToArray();
        }

        public static void Resolve(IEnumerable<AlternativeCollection> addresses, bool successRequired)
        {
            foreach (var address in addresses)
                Resolve(address, successRequired);
        }

        /// <summary>
        /// Fills the address in from the one identity it names (by Fqn, else by Email). With
        /// successRequired, no identity or more than one throws.
        /// </summary>
        public static void Resolve(AlternativeCollection address, bool successRequired)
        {
            if (_identityService == null || address == null)
                return;

            var identities = Find(address);
            if (identities.Count == 1)
                Fill(address, identities[0]);
            else if (successRequired && identities.Count == 0)
                throw new InvalidOperationException(string.Format(Resources.IdentityNotResolved, address));
            else if (successRequired && identities.Count > 1)
                throw new InvalidOperationException(string.Format(Resources.IdentityAmbiguous, address, string.Join(", ", identities.Select(x => x.FullyQualifiedName.FQN).ToArray())));
        }

        private static IList<ICachedIdentity> Find(AlternativeCollection address)
        {
            var result = new List<ICachedIdentity>();
            if (_identityService == null)
                return result;

            string value;
            if (address.TryGetValue("Fqn", out value) && !string.IsNullOrEmpty(value))
            {
                var identity = _identityService.GetIdentityFromName(new FQName(value), IdentityType.User, null);
                if (identity != null)
                    result.Add(identity);
            }
            else if (address.TryGetValue("Email", out value) && !string.IsNullOrEmpty(value))
            {
                var search = new Dictionary<string, object> { { "Email", value } };
                var found = _identityService.FindIdentities(search, true, true, false, false);
                if (found != null)
                    result.AddRange(found);
            }
            return result;
        }

        /// <summary>
        /// Adds what the address lacks: Fqn, Email, DisplayName, and the user properties its
        /// provider lists.
        /// </summary>
        private static AlternativeCollection Fill(AlternativeCollection address, ICachedIdentity identity)
        {
            var fqn = identity.FullyQualifiedName;
            address["Fqn"] = fqn.FQN;
            if (!address.ContainsKey("Email") && !string.IsNullOrEmpty(identity.Email))
                address["Email"] = identity.Email;
            if (!address.ContainsKey("DisplayName") && !string.IsNullOrEmpty(identity.DisplayName))
                address["DisplayName"] = identity.DisplayName;

            string[] names;
            if (identity.Properties != null && fqn.Label != null && _allProperties.TryGetValue(fqn.Label, out names) && names != null)
            {
                object value;
                foreach (var name in names)
                {
                    if (!address.ContainsKey(name) && identity.Properties.TryGetValue(name, out value) && value != null)
                        address[name] = value.ToString();
                }
            }
            return address;
        }
    }
}
