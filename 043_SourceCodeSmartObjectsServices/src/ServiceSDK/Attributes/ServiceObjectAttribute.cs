using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    /// <summary>
    /// Marks a class as a service object. It is not inherited by subclasses unless the attribute
    /// usage says so, and here it does not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceObjectAttribute : Attribute
    {
        private string _name;
        private string _displayname;
        private string _description;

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
        }
        public string Description
        {
            get
            {
                return _description;
            }
        }
    }
}
