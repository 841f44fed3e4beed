/*
 * Uses reflection to push credentials into a type's writable static Credentials property, and does
 * nothing when the type, the credentials or a matching property is missing.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.AssemblyService.Extensions
{
    using System;
    using System.Net;
    using System.Reflection;

    public static class TypeExtensions
    {
        public static void SetCredentials(this Type type, ICredentials credentials)
        {
            if (type == null || credentials == null)
            {
                return;
            }

            var property = type.GetProperty("Credentials");
            
            // The setter must be static because SetValue gets null as its target, and the property
            // type must accept an ICredentials value.
            if (property == null || !property.CanWrite || !property.GetSetMethod(true).IsStatic || !typeof(ICredentials).IsAssignableFrom(property.PropertyType))
            {
                return;
            }

            property.SetValue(null, credentials, null);
        }
    }
}
