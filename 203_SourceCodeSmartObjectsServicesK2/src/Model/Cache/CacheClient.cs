/*
 * Holds one SmartObject cache and one user and group cache for each client. Neither cache is built
 * until its property is first read, and the SmartObject cache receives the broker passed to the
 * constructor.
 */
using System;
using System.Collections.Concurrent;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Model.Cache
{
    internal class CacheClient
    {
        private readonly BrokerBase _brokerBase;

        private Lazy<SmartObjectCache> _smartObject;
        private Lazy<UserRoleManagerCache> _userRoleManager = new Lazy<UserRoleManagerCache>(() => new UserRoleManagerCache());

        internal CacheClient(BrokerBase brokerBase)
        {
            _brokerBase = brokerBase;
            _smartObject = new Lazy<SmartObjectCache>(() => new SmartObjectCache(_brokerBase));
        }

        internal SmartObjectCache SmartObject => _smartObject.Value;
        internal UserRoleManagerCache UserRoleManager => _userRoleManager.Value;
    }
}
