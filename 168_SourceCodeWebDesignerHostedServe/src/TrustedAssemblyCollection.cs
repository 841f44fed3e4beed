/*
 * Collection of "trustedAssembly" entries that the configuration system fills with
 * TrustedAssemblyElement instances and indexes by a host-and-id key.
 */
using System;
using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
   [ConfigurationCollection(typeof(TrustedAssemblyElement), AddItemName = "trustedAssembly", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class TrustedAssemblyCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TrustedAssemblyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null) {throw new ArgumentNullException("element");}
            TrustedAssemblyElement assemblyElement = element as TrustedAssemblyElement;
            // Host and Id are joined with a comma: Host "srv" and Id "7" give "srv,7", so entries
            // with the same pair share one key.
            return assemblyElement.Host + "," + assemblyElement.Id;
        }
    }
}
