/*
 * Holds two service object methods, keeping the second constructor argument as
 * SmartObjectServiceObjectMethod and the third as ServiceObjectMethod. It also builds a name-keyed
 * lookup of the first argument's properties, which GetServiceObjectProperty reads. All three
 * arguments must be non-null; after construction the state does not change.
 */
namespace SourceCode.SmartObjects.Runtime.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ServiceBrokerStore.Model;

  internal class ServiceObjectMethodComposite
  {
    private readonly Dictionary<string, ServiceObjectProperty> _serviceObjectProperties;

    public ServiceObjectMethodComposite(ServiceObject smartObjectServiceObject, ServiceObjectMethod smartObjectServiceObjectMethod, ServiceObjectMethod serviceObjectMethod)
    {
      if (smartObjectServiceObject == null)
      {
        throw new ArgumentNullException(nameof(smartObjectServiceObject));
      }

      if (smartObjectServiceObjectMethod == null)
      {
        throw new ArgumentNullException(nameof(smartObjectServiceObjectMethod));
      }

      if (serviceObjectMethod == null)
      {
        throw new ArgumentNullException(nameof(serviceObjectMethod));
      }

      SmartObjectServiceObjectMethod = smartObjectServiceObjectMethod;
      ServiceObjectMethod = serviceObjectMethod;

      // ToDictionary uses the default string comparer, so lookups are case-sensitive, and two
      // properties with the same name throw ArgumentException here. A null Properties list leaves
      // the dictionary null.
      _serviceObjectProperties = smartObjectServiceObject.Properties?.ToDictionary(i => i.Name, i => i);
    }

    public ServiceObjectMethod ServiceObjectMethod { get; }

    public ServiceObjectMethod SmartObjectServiceObjectMethod { get; }

    public ServiceObjectProperty GetServiceObjectProperty(string name)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }

      // Without a property list every lookup returns null instead of throwing.
      if (_serviceObjectProperties == null)
      {
        return null;
      }

      ServiceObjectProperty result;

      // An unknown name also returns null, so a caller cannot tell a missing property from a
      // missing list.
      return _serviceObjectProperties.TryGetValue(name, out result)
               ? result
               : null;
    }
  }
}
