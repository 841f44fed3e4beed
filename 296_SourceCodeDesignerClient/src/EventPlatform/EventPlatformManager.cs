/*
 * Wraps the event manager's remote configuration methods for event subscriptions and event
 * objects. Each public method packs its arguments into a FrameworkMethodInfo aimed at the
 * SmartForms host, the Config id and the EventManager class. It hands that to the inherited
 * ExecuteFrameworkMethod and casts the returned object to the expected type. No state is shared
 * between calls apart from the connection released on disposal.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Designer.Client.EventPlatform
{
    public sealed class EventPlatformManager : FrameworkConfigHost, IEventPlatformManager, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose so that any later call returns early without touching the
        /// connection again.
        /// </summary>
        private bool _isDisposed;

        public string GetEventsObjects()
        {
            // An empty parameter array, because this query takes no arguments beyond the routing
            // fields set below.
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { })
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.EventManager,
                Method = FrameworkMethodInfoConstants.Method.GetEventsObjects
            };

            var result = (string)this.ExecuteFrameworkMethod(methodInfo);

            return result;
        }

        public ISubscriptionResult CreateSubscription(string json)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { json })
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.EventManager,
                Method = FrameworkMethodInfoConstants.Method.CreateSubscription
            };

            // A null result comes back as null, while a result of any other type makes the cast
            // throw InvalidCastException.
            var result = (ISubscriptionResult)this.ExecuteFrameworkMethod(methodInfo);

            return result;
        }


        public ISubscriptionResult DeleteSubscription(string identifier)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { identifier })
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.EventManager,
                Method = FrameworkMethodInfoConstants.Method.DeleteSubscription
            };

            var result = (ISubscriptionResult)this.ExecuteFrameworkMethod(methodInfo);

            return result;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Null-conditional, so a manager whose connection was never set can still be disposed.
            this.Connection?.Dispose();

            _isDisposed = true;

            // Called after the flag is set, so a manager disposed explicitly is not finalized as
            // well.
            GC.SuppressFinalize(this);
        }

        public ISubscriptionResult GetSubscription(string identifier)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { identifier })
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.EventManager,
                Method = FrameworkMethodInfoConstants.Method.GetSubscription
            };

            var result = (ISubscriptionResult)this.ExecuteFrameworkMethod(methodInfo);

            return result;
        }

        /// <summary>
        /// Runs Dispose when the object is collected without an explicit Dispose call.
        /// </summary>
        ~EventPlatformManager()
        {
            Dispose();
        }
    }
}
