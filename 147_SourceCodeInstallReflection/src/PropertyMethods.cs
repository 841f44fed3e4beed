using System;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.Install.Reflection
{
    public static class PropertyMethods
    {
        /// <summary>
        /// Combined property names using a "." notation supports nested Properties
        /// </summary>
        /// <param name="combinedPropertyName">propertyName or combinedPropertyName.InnerProperty</param>
        /// <param name="declaredInstance">the actual object instance which contains the last property in the combinedPropertyName</param>
        public static PropertyInfo GetPropertyInfo(object instance, string combinedPropertyName, out object declaredInstance)
        {
            PropertyInfo info = null;
            // Only the first segment is peeled off per call; for "A.B.C" the recursion resolves A,
            // then "B.C", then C on the innermost object.
            if (combinedPropertyName.Split('.').Length > 1)
            {
                string propertyName = combinedPropertyName.Substring(0, combinedPropertyName.IndexOf("."));
                combinedPropertyName = combinedPropertyName.Split(new char[] { '.' }, 2)[1];
                PropertyInfo sibling = instance.GetType().GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (sibling != null)
                {
                    // If the intermediate property value is null, the recursive call dereferences
                    // null and throws, so callers get an exception rather than a null result.
                    instance = sibling.GetValue(instance, null);
                    info = GetPropertyInfo(instance, combinedPropertyName, out declaredInstance);
                }
                else
                    declaredInstance = null;
            }
            else
            {
                //we are at the last chain and can get the info
                declaredInstance = instance;
                // Returns null when the last segment does not exist; declaredInstance is still set
                // to the object that was searched.
                info = instance.GetType().GetProperty(combinedPropertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            }
            return info;
        }

        /// <summary>
        /// Sets the value of a property on the given <paramref name="instance"/>.
        /// If named - using dot notation - property does not exist, the method returns <c>false</c>.
        /// If the given value is not possible to parse (and set on) the named property, the method returns <c>false</c>.
        /// </summary>
        /// <param name="instance">The instance on which to set the property.</param>
        /// <param name="combinedPropertyName">The named property to find using dot notation.</param>
        /// <param name="valueString">The value to set. Will attempt to convert value to type of find property.</param>
        /// <returns><c>true</c> if successful, otherwise <c>false</c>.</returns>
        public static bool SetPropertyValue(object instance, string combinedPropertyName, string valueString)
        {
            object declaredInstance;
            var propertyInfo = GetPropertyInfo(instance, combinedPropertyName, out declaredInstance);
            if (propertyInfo == null)
                return false;

            // A null result means either conversion failed or no converter accepts strings, so a
            // property can never be set to null this way.
            var convertedValue = TypeConverter.ConvertToType(propertyInfo.PropertyType, valueString);
            if (convertedValue == null)
                return false;

            try
            {
                // Set on declaredInstance, the object owning the last segment, not on the original
                // root instance.
                propertyInfo.SetValue(declaredInstance, convertedValue, null);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
