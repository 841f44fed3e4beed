/*
 * Maps "class" configuration entries to ClassElement instances and keys each one by its Name, so
 * the configuration system can build and look up entries.
 */
using System;
using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
   [ConfigurationCollection(typeof(ClassElement), AddItemName = "class", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ClassCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ClassElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // A null element fails here with ArgumentNullException, not later when Name is read.
            if (element == null) { throw new ArgumentNullException("element");}
            return ((ClassElement) (object) element).Name;
        }

    }
}
