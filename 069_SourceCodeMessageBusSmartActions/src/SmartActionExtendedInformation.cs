/*
 * Classifies an incoming message for the smart action pipeline by where the configured system
 * address appears among its recipients, then looks for a serial number and an optional shared user
 * in it. Composition fills the discoverer imports, and OnImportsSatisfied then fixes Self from
 * configuration, which a host server setting can replace. Prepare must run after that, because
 * every recipient test compares against Self. Prepare sets MessageAction, ToUsers, SerialNumber,
 * SharedUser and IsValid, which the listener reads to decide whether to open a worklist item.
 */
using SourceCode.DebugLog;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SourceCode.MessageBus.SmartActions
{
    public class SmartActionExtendedInformation : MessageExtendedInformation, IPartImportsSatisfiedNotification
    {
        private static readonly string FILTER_NAME = "SourceCode.MessageBus.SmartActions";
        /// <summary>
        /// Discoverers are tried in import order, and the first one that returns a non-empty serial
        /// number wins.
        /// </summary>
        [ImportMany(typeof(ISerialNumberDiscoverer))]
        private IEnumerable<ISerialNumberDiscoverer> _serialNumberDiscoverers;
        [ImportMany(typeof(ISharedUserDiscoverer))]
        private IEnumerable<ISharedUserDiscoverer> _sharedUserDiscoverers;
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// True only when Self is a recipient, either direct or carbon copy, and a discoverer found
        /// a serial number; a shared user is not required.
        /// </summary>
        public bool IsValid { get; private set; }
        public string SerialNumber { get; private set; }
        public string SharedUser { get; private set; }
        public MessageAction MessageAction { get; private set; }
        public string Self { get; private set; }
        /// <summary>
        /// Recipients other than Self that carry an Fqn value, built by Prepare and null until
        /// Prepare runs.
        /// </summary>
        public AlternativeCollection[] ToUsers { get; private set; }

        public SmartActionExtendedInformation()
        {
            // Unknown remains the value if Prepare is never called or finds Self nowhere among the
            // recipients.
            MessageAction = MessageAction.Unknown;
        }

        internal void Prepare()
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Start - Prepare Self: {Self}.");

            var toUsers = new List<AlternativeCollection>(ToAddress.Length);
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.1. ToAddress Count: {ToAddress.Count()}");
            foreach (var toAddr in ToAddress)
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.1. - BeforeToAddress FQN: {(toAddr.ContainsKey("Fqn") ? toAddr["Fqn"].ToString() : "null")} " +
                    $"Email: {(toAddr.ContainsKey("Email") ? toAddr["Email"].ToString() : "null")}.", secure: true);
            }
            // Drops Self and any recipient without an Fqn entry; e.g. To: system and alice (with
            // Fqn), Cc: bob (no Fqn) leaves only alice in ToUsers.
            foreach (var toAddress in ToAddress.Where(x => !x.AlternativeValueExists("Fqn", Self, StringComparison.OrdinalIgnoreCase)).Where(x => x.ContainsKey("Fqn")))
                toUsers.Add(toAddress);
            ToUsers = toUsers.ToArray();
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Users: {ToUsers.ToString()}.", secure: true);
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.2. ToUsers Count: {ToUsers.Count()}.");
            foreach (var toAddress in ToUsers.Where(x => x.AlternativeValueExists("Fqn", Self, StringComparison.OrdinalIgnoreCase)))
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.2. - AfterToAddress FQN: {(toAddress.ContainsKey("Fqn") ? toAddress["Fqn"].ToString() : "null")} " +
                    $"Email: {(toAddress.ContainsKey("Email") ? toAddress["Email"].ToString() : "null")}.", secure: true);
            //Ignore all non-Smart Action emails.
            IsValid = false;
            // A direct, non-CC appearance of Self is checked first, so a message with Self in both
            // To and Cc counts as Reply or Directed, never Forward.
            if (ToAddress.Any(x => !x.IsCarbonCopy && x.AlternativeValueExists("Fqn", Self, StringComparison.OrdinalIgnoreCase)))
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "Found Self - NotCC.");
                // Message.IsReply separates replies to an earlier message from new messages
                // addressed straight to the system.
                if (Message.IsReply)
                {
                    MessageAction = MessageAction.Reply;
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "MessageAction = Reply.");
                }
                else
                {
                    MessageAction = MessageAction.Directed;
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "MessageAction = Directed.");
                }
            }
            else if (ToAddress.Any(x => x.IsCarbonCopy && x.AlternativeValueExists("Fqn", Self, StringComparison.OrdinalIgnoreCase)))
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "Found Self - IsCC.");
                MessageAction = MessageAction.Forward;
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "MessageAction = Forward.");
            }
            else
            {
                MessageAction = MessageAction.Unknown;
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", "return: MessageAction = Unknown.");
                // Returning here skips serial number and shared user discovery, leaving IsValid
                // false and SerialNumber and SharedUser unset.
                return;
            }

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.3. _serialNumberDiscoverers Counts: {_serialNumberDiscoverers.Count()}.");
            foreach (var discoverer in _serialNumberDiscoverers)
            {
                // SerialNumber is overwritten on each try, so if no discoverer succeeds it holds
                // the last discoverer's null or empty result.
                SerialNumber = discoverer.Discover(Message);
                if (!String.IsNullOrEmpty(SerialNumber))
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.3. - SerialNumber = {SerialNumber}.");
                    IsValid = true;
                    break;
                }
            }

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.4. - _sharedUserDiscoverersCount: {_sharedUserDiscoverers.Count()}");
            // Runs whether or not a serial number was found; SharedUser likewise keeps the last
            // result when every discoverer returns empty.
            foreach (var discoverer in _sharedUserDiscoverers)
            {
                SharedUser = discoverer.Discover(Message);
                if (!String.IsNullOrEmpty(SharedUser))
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"Foreach 0.4 - SharedUser = {SharedUser}.");
                    break;
                }
            }
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "Prepare", $"End - Prepare.");
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // Self must be set before Prepare, since all recipient matching compares the Fqn
            // alternatives against it, ignoring case.
            Self = MessageBusConfigurationSectionGroup.Instance.System.Self;

            UpdateFromConfig(_serviceMarshalling);
        }

        /// <summary>
        /// A non-empty host server value replaces the configured Self; a null or empty one leaves
        /// it unchanged.
        /// </summary>
        private void UpdateFromConfig(IServiceMarshalling serviceMarshalling = null)
        {
            // Extract the replacement Exchange FQN for the smart action system user
            string replacementSystemFQN = serviceMarshalling.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphSmartActionFQN]");
            if (!string.IsNullOrEmpty(replacementSystemFQN))
            {
                Self = replacementSystemFQN;
            }
        }
    }
}
