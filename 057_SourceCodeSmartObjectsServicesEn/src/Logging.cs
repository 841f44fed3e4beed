namespace SourceCode.SmartObjects.Services.Endpoints.WCFService
{
    using System;

    /// <summary>
    /// Writes one property of an endpoint part as a log line.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Gives "Type.Property: value" for a public property of the instance, read by reflection;
        /// a property the type lacks is shown as not found.
        /// </summary>
        public static string GetPropertyLogMessage(object instance, string propertyName)
        {
            if (instance == null)
            {
                return $"{propertyName}: null";
            }

            var type = instance.GetType();
            var property = type.GetProperty(propertyName);
            if (property == null)
            {
                return $"{type.Name}.{propertyName}: (not found)";
            }

            object value;
            try
            {
                value = property.GetValue(instance, null);
            }
            catch (Exception ex)
            {
                value = ex.GetBaseException().Message;
            }

            return $"{type.Name}.{propertyName}: {value ?? "null"}";
        }
    }
}
