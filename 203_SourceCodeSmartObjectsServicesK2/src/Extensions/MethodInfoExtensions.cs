using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System.Linq.Expressions;
    using System.Reflection;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Gets the access method attribute for the specified method and broker type.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="brokerType">Type of the broker.</param>
        public static AccessMethodAttribute GetAccessMethodAttribute(this System.Reflection.MethodInfo method, BrokerType brokerType)
        {
            // Inherited attributes are included and Distinct drops equal copies. SingleOrDefault
            // still throws if two different attributes share the broker type.
            return method.GetCustomAttributes(typeof(AccessMethodAttribute), true).OfType<AccessMethodAttribute>().Distinct().SingleOrDefault(i => i.BrokerType == brokerType);
        }

        /// <summary>
        /// Checks to see if the method is included in the brokerType Access Methods list.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="brokerType">Type of the broker.</param>
        /// <param name="defaultBrokerType">Default type of the broker.</param>
        /// <returns>
        ///   <c>true</c> if [is included for broker type] [the specified broker type]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIncludedForBrokerType(this System.Reflection.MethodInfo method, BrokerType brokerType, BrokerType defaultBrokerType = BrokerType.Management)
        {
            // A method with an attribute for the broker type is included. A method without one is
            // included only when the broker type is the default, which is Management unless given.
            var accessMethodAttribute = method.GetAccessMethodAttribute(brokerType);
            if (accessMethodAttribute != null)
            {
                return true;
            }

            if (accessMethodAttribute == null && brokerType == defaultBrokerType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks to see if the MethodInfo is a valid and public method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>
        ///   <c>true</c> if [is public method] [the specified method]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPublicMethod(this System.Reflection.MethodInfo method, IEndpointFormatter endpointFormatter)
        {
            // Rejects abstract, constructor, open generic, non-public and object-declared methods,
            // plus special names such as property accessors and operators, before the formatter
            // check.
            if (method.IsAbstract || method.IsConstructor || method.IsGenericMethodDefinition || !method.IsPublic || method.DeclaringType == typeof(object) || method.IsSpecialName)
            {
                return false;
            }
            return method.IsValid(endpointFormatter);
        }

        #region Internal Methods

        internal static object GetValue<T>(this MethodInfo methodInfo, Method method) where T : Attribute
        {
            method.ThrowIfNull("method");
            methodInfo.ThrowIfNull("methodInfo");
            // Only the first parameter marked with T is used. When no parameter is marked, null is
            // returned.
            var parameterInfo = methodInfo.GetParameters().FirstOrDefault(i => i.GetCustomAttributes<T>().Any());
            if (parameterInfo == null)
            {
                return null;
            }

            var value = method.GetValue(parameterInfo);
            // The value is always deserialized with the JSON formatter instance, whatever
            // formatter is used elsewhere.
            return parameterInfo.ParameterType.GetUnderlyingType().GetDeserializedItem(K2JsonEndpointFormatter.Instance, value);
        }

        #endregion
    }
}
