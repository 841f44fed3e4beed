/*
 * Wraps a lazily created ServiceBrokerStore.Store and exposes lookups on it that each return XML
 * or a name as a string. Every public lookup runs its store call inside
 * ClientExtensions.InvokeAsServiceAccount and returns whatever that call yields. The two
 * marshalling objects come either from the constructor or from MEF imports into the same fields.
 * Both are handed to the store when it is first built.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.SmartObjects.Data
{
    internal class ServiceBrokerStoreAccessLayer
    {
        
        /// <summary>
        /// MEF may fill this after construction, replacing the constructor value. The store reads
        /// both fields only on its first access.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;
        
        [Import(typeof(IServiceMarshalling))]
        internal IServiceMarshalling _serviceMarshaling;
		
        public ServiceBrokerStoreAccessLayer(IServerMarshaling serverMarshaling, IServiceMarshalling serviceMarshaling)
        {
            _serverMarshaling = serverMarshaling;
            _serviceMarshaling = serviceMarshaling;
        }

        private SourceCode.SmartObjects.ServiceBrokerStore.Store _smartObjectsServiceBrokerStore;

        public SourceCode.SmartObjects.ServiceBrokerStore.Store SmartObjectsServiceBrokerStore
        {
            get
            {
                // The store is built once on first access and then reused, so later changes to
                // either marshalling field do not reach an existing store.
                if (_smartObjectsServiceBrokerStore == null)
                {
                    _smartObjectsServiceBrokerStore = new SourceCode.SmartObjects.ServiceBrokerStore.Store(_serviceMarshaling, _serverMarshaling);
                }
                return _smartObjectsServiceBrokerStore;
            }
        }

        public string GetDirectSmartObject(string smartObjectName)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() =>
            {
                var directSmartObject = SmartObjectsServiceBrokerStore.GetDirectSmartObject(smartObjectName);
                // A missing direct entry and an entry without a SmartObject both yield null rather
                // than an exception.
                if (directSmartObject == null) return null;
                var smartObject = directSmartObject.SmartObject;
                if (smartObject == null) return null;
                return smartObject.ToXml();
            });
        }

        public string GetServicesCompact()
        {
            // If the store returns no services, the null-conditional makes the result null.
            // Otherwise the set is serialized under a "services" root element.
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetServicesCompact()?.ToXml("services"));
        }


        public string GetServiceType(System.Guid guid)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetServiceType(guid).ToXml());
        }


        public string GetSmartObjectDefinition(string smartObjectName, bool throwInconsistentException)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetSmartObjectDefinition(smartObjectName, throwInconsistentException));
        }


        public string GetSmartObjectDefinitions(bool ignoreSmartObjectErrors)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetSmartObjectDefinitions(ignoreSmartObjectErrors));
        }

        public string GetSmartObjectsCompact(string[] names, bool allVersions)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetSmartObjectsCompact(names, allVersions).ToXmlCompact());
        }

        public string GetSmartObjectSystemName(System.Guid guid)
        {
            return ClientExtensions.InvokeAsServiceAccount<string>(() => SmartObjectsServiceBrokerStore.GetSmartObjectSystemName(guid));
        }
    }
}
