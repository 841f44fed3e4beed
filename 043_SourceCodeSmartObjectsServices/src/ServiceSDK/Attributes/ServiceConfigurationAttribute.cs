/*
 * Attaches one configuration key and value to an assembly. The value is typed object, so any
 * constant legal in an attribute can be given, and without AllowMultiple only one instance may be
 * applied.
 */
using System;
namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ServiceConfigurationAttribute : Attribute
    {
        private string _key;
        private object _value;

        public ServiceConfigurationAttribute(string key, object value)
        {
            _key = key;
            _value = value;
        }

        public string Key
        {
            get
            {
                return _key;
            }
        }

        public object Value
        {
            get
            {
                return _value;
            }
        }
    }
}
