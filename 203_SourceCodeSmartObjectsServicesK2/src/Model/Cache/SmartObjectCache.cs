/*
 * Caches SmartObject information by GUID. The first lookup loads every SmartObject from the
 * management server in one call, over a K2Connection built from the broker. Later lookups only
 * read that dictionary, which is never refreshed, and an unknown GUID returns null.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Model.Cache
{
    internal class SmartObjectCache
    {
        private readonly BrokerBase _brokerBase;

        private Lazy<ConcurrentDictionary<Guid, SmartObjectInfo>> _cachedSmartObjects;

        internal SmartObjectCache(BrokerBase brokerBase)
        {
            _brokerBase = brokerBase;
            // With Lazy's default thread-safety mode, a load that throws caches its exception, and
            // every later lookup rethrows it.
            _cachedSmartObjects = new Lazy<ConcurrentDictionary<Guid, SmartObjectInfo>>(InitCachedSmartObjectInfos);
        }

        internal SmartObjectInfo GetSmartObjectInfo(Guid smartObjectGuid)
        {
            _cachedSmartObjects.Value.TryGetValue(smartObjectGuid, out SmartObjectInfo value);
            return value;
        }

        private ConcurrentDictionary<Guid, SmartObjectInfo> InitCachedSmartObjectInfos()
        {
            using (var managedCon = new K2Connection<SmartObjectManagementServer>(_brokerBase))
            {
                return new ConcurrentDictionary<Guid, SmartObjectInfo>(managedCon.Server.GetSmartObjects().SmartObjects.ToDictionary(i => i.Guid, i => i));
            }
        }
    }
}
