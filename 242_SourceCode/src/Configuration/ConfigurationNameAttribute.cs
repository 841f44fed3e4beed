/*
 * Attribute that tags a class with a configuration name and, optionally, a LicensedComponentType;
 * it applies only to classes, at most once, and is not inherited by subclasses.
 */
#region Using Directives

using System;

#endregion // Using Directives

namespace SourceCode.Configuration
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ConfigurationNameAttribute : Attribute
    {
        #region Member Variables

        private string _name;
        private LicensedComponentType _componentType;

        #endregion // Member Variables

        #region Constructors

        public ConfigurationNameAttribute(string name)
        {
            // This overload leaves ComponentType at the enum's default value.
            _name = name;
        }

        public ConfigurationNameAttribute(string name, LicensedComponentType componentType)
        {
            _name = name;
            _componentType = componentType;
        }

        #endregion // Constructors

        #region Properties

        public LicensedComponentType ComponentType
        {
            get { return _componentType; }
        }

        public string Name
        {
            get { return _name; }
        }
        #endregion // Properties
    }
}
