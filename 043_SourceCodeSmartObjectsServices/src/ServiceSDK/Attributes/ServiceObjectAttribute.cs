/*
 * Marks a class as a service object with a name, display name and description. The name is fixed
 * at construction. The display name and description may be set afterwards or given as named
 * arguments to the one-name constructor, which otherwise leaves them null.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceObjectAttribute : Attribute
    {
        private string _name;
        private string _displayname;
        private string _description;

        /// <summary>
        /// For declarations that name the display name and description as named arguments.
        /// </summary>
        public ServiceObjectAttribute(string name) : this(name, null, null) { }

        /// <summary>
        /// Keeps the arguments as given, and none of them is checked for null.
        /// </summary>
        public ServiceObjectAttribute(string name,string displayName, string description)
        {
            _name = name;
            _displayname = displayName;
            _description = description;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
        public string DisplayName
        {
            get
            {
                return _displayname;
            }
            set { _displayname = value; }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set { _description = value; }
        }
    }
}
