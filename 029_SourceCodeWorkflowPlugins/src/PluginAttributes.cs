/*
 * Three class-level attributes, each storing the single constructor argument and exposing it
 * read-only: a parent browser item type, a plugin name and a type to register. Both plugin classes
 * in this document carry PluginDescription with their own class name.
 */
using System;

namespace SourceCode.Workflow.Plugins
{
    /// <summary>
    /// Only the type passed in is stored; nothing here checks that it is a browser item type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ParentObjectBrowserItemAttribute : Attribute
    {
        private Type _parentObjectBrowserItem;

        public ParentObjectBrowserItemAttribute(Type parentObjectBrowserItem)
        {
            _parentObjectBrowserItem = parentObjectBrowserItem;
        }

        public Type ParentObjectBrowserItem
        {
            get
            {
                return _parentObjectBrowserItem;
            }
        }
    }

    /// <summary>
    /// Name is kept exactly as given, with no null check or localisation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginDescriptionAttribute : Attribute
    {
        private string _name;

        public PluginDescriptionAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeMetaDataAttribute : Attribute
    {
        private Type _registerType;

        public TypeMetaDataAttribute(Type registerType)
        {
            _registerType = registerType;
        }

        public Type RegisterType
        {
            get
            {
                return _registerType;
            }
        }
    }
}
