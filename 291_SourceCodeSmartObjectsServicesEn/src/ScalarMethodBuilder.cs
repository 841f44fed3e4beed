/*
 * Builds the Create, Read, Update, Delete and Execute SmartObject methods. Return properties
 * depend on the .NET return type. A void method gets only the common return properties. A simple
 * type gets one property, whose name depends on the object's existing properties. A file or enum
 * type gets one default property. Any other type gets one property for each valid property of its
 * complex type.
 */
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class ScalarMethodBuilder : SmartObjectMethodBuilderBase
    {
        public ScalarMethodBuilder(MethodInfo methodInfo, IEndpointFormatter endpointFormatter) :
            base(methodInfo, endpointFormatter)
        {
        }

        public override SmartObjectMethodBuilderBase AddReturnProperties()
        {
            AddCommonReturnProperties();
            // Common return properties are already added, so a void method ends with just those.
            if (DotNetMethod.ReturnType == typeof(void))
            {
                return this;
            }

            if (DotNetMethod.ReturnType.IsSimpleType())
            {
                // The check is case-insensitive. When every property starts with "Serialized", a
                // default return property is added. All returns true for an object with no
                // properties, so such an object takes this branch too.
                if (Method.GetServiceObject().Properties.All(p => p.Name.StartsWith("Serialized", true, System.Globalization.CultureInfo.CurrentCulture)))
                {
                    AddReturnProperty();
                }
                else
                {
                    // For a method named Read with display name "Read Item", this gives the prefix
                    // plus "_Read" and the prefix plus " (Read Item)". That way each method gets
                    // its own property name.
                    string propName = Resources.SimpleResponsePropertyPrefix + "_" + Method.Name;
                    string propDisplayName = Resources.SimpleResponsePropertyPrefix + " (" + Method.MetaData.DisplayName + ")";
                    AddReturnProperty(propName, propDisplayName);
                }
            }
            else if (DotNetMethod.ReturnType.IsFileType() || DotNetMethod.ReturnType.IsEnum)
            {
                AddReturnProperty();
            }
            else
            {
                var returnType = DotNetMethod.ReturnType.GetComplexType();
                // Only properties accepted for this formatter become return properties, one each.
                foreach (PropertyInfo propertyInfo in returnType.GetValidProperties(EndpointFormatter))
                {
                    AddReturnProperty(propertyInfo);
                }
            }

            return this;
        }
        
        public static ScalarMethodBuilder Create(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
        {
            var restMethodBuilder = new ScalarMethodBuilder(methodInfo, endpointFormatter);
            restMethodBuilder.SetEndpointType(RestEndpointMethodType.Method);

            return restMethodBuilder;
        }
    }
}
