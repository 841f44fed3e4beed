using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// A class used to track identity provider sync logging as well as triggering audit events
    /// in CALRELIO.
    /// </summary>
    public class IdentityProviderSyncLogger
    {
        /// <summary>
        /// Never null after construction: a missing logger is replaced by NullLogger.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// May be null; every call on it is guarded with ?. so audit events are simply skipped.
        /// </summary>
        private readonly ISyncAuditEvents _syncAuditEvents;

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityProviderSyncLogger"/> class.
        /// </summary>
        public IdentityProviderSyncLogger() : this(null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityProviderSyncLogger"/> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> instance to use for logging throughout identity provider execution.</param>
        /// <param name="syncAuditEvents">The <see cref="ISyncAuditEvents"/> implemntation that will be used to interface with the
        /// underlying host executing the synchronization (CALRELIO).</param>
        public IdentityProviderSyncLogger(ILogger logger, ISyncAuditEvents syncAuditEvents)
        {
            // Because of this fallback, the ?. guards on _logger below never skip a call.
            _logger = logger ?? NullLogger.Instance;
            _syncAuditEvents = syncAuditEvents;
        }

        /// <summary>
        /// Logs that progress update has been made.
        /// Typically resuable in foreach loops or areas that take a lot of time.
        /// </summary>
        /// <param name="message">The message you wish to log.</param>
        /// <param name="identityProviderSyncResult">The <see cref="IIdentityProviderSyncResult"/> instance that can be used to track the amount of work performed by identity provider.</param>
        /// <param name="methodName">The method name this logging method is called from. This will be automatically populated via the <see cref="CallerMemberNameAttribute"/> attribute.</param>
        public void LogProgress(string message, IIdentityProviderSyncResult identityProviderSyncResult = null, [CallerMemberName] string methodName = "")
        {
            // The audit event is raised before the log entry is written.
            _syncAuditEvents?.OnSyncProgressUpdate(message, identityProviderSyncResult);

            // methodName is passed on explicitly. Otherwise CallerMemberName would record
            // LogProgress as the caller.
            LogInformation(message, ToAdditionalInfo(identityProviderSyncResult), methodName);
        }

        /// <summary>
        /// Logs an error and also triggers a failure or cancellation event to CALRELIO.
        /// </summary>
        /// <param name="ex">The exception that is to be logged.</param>
        /// <param name="identityProviderSyncResult">The <see cref="IIdentityProviderSyncResult"/> instance that can be used to track the amount of work performed by identity provider.</param>
        /// <param name="methodName">The method name this logging method is called from. This will be automatically populated via the <see cref="CallerMemberNameAttribute"/> attribute.</param>
        public void LogError(Exception ex, IIdentityProviderSyncResult identityProviderSyncResult = null, [CallerMemberName] string methodName = "")
        {
            // Cancellation is reported as a cancel event, not a failure. Subclasses such as
            // TaskCanceledException also match.
            if (ex is OperationCanceledException)
            {
                _syncAuditEvents?.OnSyncCancel(identityProviderSyncResult);
            }
            else
            {
                _syncAuditEvents?.OnSyncFail(ex, identityProviderSyncResult);
            }

            // The scope carries methodName and the result counts. The message template has a
            // {methodName} hole, but no argument is passed for it, so the text holds the name only
            // if the provider pulls it from the scope.
            using (_logger?.BeginScope(Concat(methodName, ToAdditionalInfo(identityProviderSyncResult))))
            {
                _logger?.LogError(ex, "Error ocurred during execution of method {methodName}");
            }
        }

        /// <summary>
        /// Logs an error and also triggers a failure or cancellation event to CALRELIO.
        /// </summary>
        /// <param name="ex">The exception that is to be logged.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="additionalInfo">Tuple containing key value pairs of additional information to put into the log.</param>
        /// <param name="methodName">The method name this logging method is called from. This will be automatically populated via the <see cref="CallerMemberNameAttribute"/> attribute.</param>
        public void LogError(Exception ex, string message, (string Key, object Value)[] additionalInfo = null, [CallerMemberName] string methodName = "")
        {
            // Same cancel-or-fail split, using the audit overloads that take no result.
            if (ex is OperationCanceledException)
            {
                _syncAuditEvents?.OnSyncCancel();
            }
            else
            {
                _syncAuditEvents?.OnSyncFail(ex);
            }

            // The dictionary scope attaches methodName and the extra pairs to every entry written
            // inside it.
            using (_logger?.BeginScope(Concat(methodName, additionalInfo)))
            {
                _logger?.LogError(ex, message);
            }
        }

        /// <summary>
        /// Logs information.
        /// </summary>
        /// <param name="message">The message you wish to log.</param>
        /// <param name="additionalInfo">Tuple containing key value pairs of additional information to put into the log.</param>
        /// <param name="methodName">The method name this logging method is called from. This will be automatically populated via the <see cref="CallerMemberNameAttribute" /> attribute.</param>
        public void LogInformation(string message, (string Key, object Value)[] additionalInfo = null, [CallerMemberName] string methodName = "")
        {
            // The additional pairs go into the logging scope, not into the message text.
            using (_logger?.BeginScope(Concat(methodName, additionalInfo)))
            {
                _logger?.LogInformation(message);
            }
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="additionalInfo">Tuple containing key value pairs of additional information to put into the log.</param>
        /// <param name="methodName">The method name this logging method is called from. This will be automatically populated via the <see cref="CallerMemberNameAttribute"/> attribute.</param>
        public void LogJson(string message, (string Key, object Value)[] additionalInfo = null, [CallerMemberName] string methodName = "")
        {
            // Although named LogJson, this writes at Warning level. The message is passed as a
            // template argument, so its braces are not read as placeholders.
            using (_logger?.BeginScope(Concat(methodName, additionalInfo)))
            {
                _logger?.LogWarning("{message}", message);
            }
        }

        /// <summary>
        /// A repeated key in additionalInfo makes ToDictionary throw. A key named "methodName" is
        /// overwritten by the caller's name.
        /// </summary>
        private static IDictionary<string, object> Concat(string methodName, (string Key, object Value)[] additionalInfo = null)
        {
            // A null additionalInfo gives an empty dictionary, so the caller's name is still
            // added.
            var dictionary = additionalInfo?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, object>();

            dictionary["methodName"] = methodName;

            return dictionary;
        }

        /// <summary>
        /// A null result gives an empty array rather than null.
        /// </summary>
        private static (string Key, object Value)[] ToAdditionalInfo(IIdentityProviderSyncResult identityProviderSyncResult)
        {
            if (identityProviderSyncResult == null)
            {
                return new (string, object)[] { };
            }

            // The first element is cast to object so the compiler infers (string, object) for the
            // whole array literal.
            return new[]
            {
                ("identityCount", (object)identityProviderSyncResult.IdentityCount),
                ("linkCount", identityProviderSyncResult.LinkCount),
                ("propertyCount", identityProviderSyncResult.PropertyCount)
            };
        }
    }
}
