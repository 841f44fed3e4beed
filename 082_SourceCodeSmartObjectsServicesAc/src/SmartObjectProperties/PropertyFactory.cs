using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties
{
    /// <summary>
    /// Makes the service object, input, return and required properties of the account management
    /// objects. Each call gives a new instance; the name is also the display name.
    /// </summary>
    public static class PropertyFactory
    {
        public static Property GetProperty(string name, SoType soType, string displayName, string description)
        {
            var type = soType == SoType.YesNo ? typeof(bool) : soType == SoType.DateTime ? typeof(DateTime)
                     : soType == SoType.Number ? typeof(int) : soType == SoType.Decimal ? typeof(decimal) : typeof(string);
            return new Property(name, type.FullName, soType, new MetaData(string.IsNullOrEmpty(displayName) ? name : displayName, description ?? string.Empty));
        }

        public static Property TextProperty(string name, string description = null)
        {
            return GetProperty(name, SoType.Text, name, description);
        }

        public static Property YesNoProperty(string name, string description = null)
        {
            return GetProperty(name, SoType.YesNo, name, description);
        }

        public static Property DateTimeProperty(string name, string description = null)
        {
            return GetProperty(name, SoType.DateTime, name, description);
        }

        /// <summary>
        /// Several values in one text property, separated by semicolons.
        /// </summary>
        public static Property MultipleValueProperty(string name, string description = null)
        {
            return GetProperty(name, SoType.MultiValue, name, description);
        }
    }
}
