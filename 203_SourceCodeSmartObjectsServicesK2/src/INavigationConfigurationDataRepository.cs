/*
 * Internal contract to list configuration data matching a filter object, load or delete one entry
 * by Guid, and save one, where Save returns a Guid.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management
{
    internal interface INavigationConfigurationDataRepository
    {
        IList<NavigationConfigurationData> List(NavigationConfigurationData filter);
        NavigationConfigurationData Load(Guid id);
        Guid Save(NavigationConfigurationData navigationConfigurationData);
        void Delete(Guid id);
    }
}
