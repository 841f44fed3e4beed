using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary> 
    /// Provides the class MethodInfoExtensions with some useful extension methods.
    /// </summary>
    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Creates an array of generic types to use in invoking a method using reflection.
        /// </summary>
        /// <param name="methodInfo">The method for which to create input parameters for invocation.</param>
        /// <param name="endpointFormatter">The object serializer to use if deserialization is required.</param>
        /// <param name="serviceObject">The service object with which to populate the parameter values.</param>
        /// <param name="instantiateValueType">Whether or not to instantiate empty parameters should they be value types.</param>
        /// <exception cref="InvalidOperationException">Thrown if the methodInfo argument is null.</exception>
        /// <returns>An array of objects that represent the only method's input parameters.</returns>
        public static object[] CreateInputParameters(this MethodInfo methodInfo, IEndpointFormatter endpointFormatter, ServiceObject serviceObject, bool instantiateValueType = false)
        {
            // Get the this method from the active service object.
            var method = serviceObject.Methods[0];

            // Arguments are collected in declaration order, so the returned array lines up index
            // by index with GetParameters() and can be passed straight to MethodInfo.Invoke.
            var objectList = new List<object>();
            // The null check sits after Methods[0] is read, so an empty Methods collection fails
            // before this check is reached.
            if (methodInfo == null)
                throw new InvalidOperationException(string.Format(Properties.Resources.MethodInfoNullError, serviceObject.Name, method.Name, method.GetServiceInstance().Name));

            // Convert all the inbound service object parameters to .net object parameters.
            foreach (var parameter in methodInfo.GetParameters())
            {
                // Get the service method's parameter.
                var parameterValue = method.GetValue(parameter);

                // Arguments are resolved through GetUnderlyingType rather than ParameterType, so a
                // by-reference or nullable parameter is deserialized as its underlying type.
                var type = parameter.ParameterType.GetUnderlyingType();

                var parameterObject = type.GetDeserializedItem(endpointFormatter, parameterValue);

                // && binds tighter than ||, so this reads: out parameters always qualify, and
                // otherwise only a null value qualifies when instantiateValueType is set and the
                // declared type is not Nullable<T>. In both cases only value types get a default
                // instance; reference types stay null.
                if (parameter.IsOut || parameterObject == null && instantiateValueType && !(parameter.ParameterType.IsGenericType && parameter.ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                    if (type.IsValueType)
                        parameterObject = Activator.CreateInstance(type);

                // Null is added as-is, keeping the array the same length as the parameter list.
                objectList.Add(parameterObject);
            }

            return objectList.ToArray();
        }

        /// <summary>
        /// Creates a string of concatenated method parameter key-value pairs to use in constructing a web request message body. This method only works for dotnet types.
        /// </summary>
        /// <param name="methodInfo">The method for which to create input parameters for invocation.</param>
        /// <param name="endpointFormatter">The object serializer to use if deserialization is required.</param>
        /// <param name="serviceObject">The service object with which to populate the parameter values.</param>
        /// <returns>A string of concatenated method parameter key-value pairs.</returns>
        public static string CreateStringInputParameters(this MethodInfo methodInfo, IEndpointFormatter endpointFormatter, ServiceObject serviceObject)
        {
            // Get the this method from the active service object.
            var method = serviceObject.Methods[0];

            // The result has the form name=value&name=value, with each part URL-encoded, as in a
            // form-encoded message body.
            var parameterContainer = new StringBuilder();

            // Convert all the inbound service object parameters to .net object parameters.
            foreach (var parameter in methodInfo.GetParameters())
            {
                // Get the service method's parameter.
                var parameterValue = method.GetValue(parameter);

                var type = parameter.ParameterType.GetUnderlyingType();

                var parameterObject = type.GetDeserializedItem(endpointFormatter, parameterValue);

                // Only out value types get a default here; a null in value for any other parameter
                // reaches EncodeParameterString, which encodes it as an empty value.
                if (parameter.IsOut && type.IsValueType)
                    parameterObject = Activator.CreateInstance(type);

                // The separator goes in front of every pair except the first, so there is no
                // leading or trailing '&'.
                if (parameterContainer.Length > 0)
                    parameterContainer.Append('&');

                parameterContainer.Append(EncodeParameterString(parameter.Name, parameterObject));
            }

            return parameterContainer.ToString();
        }

        /// <summary>
        /// Encodes a parameter name-value pair as a string.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns>The string encoded parameter name-value pair.</returns>
        public static string EncodeParameterString(string parameterName, object parameterValue) => HttpUtility.UrlEncode(parameterName) + "=" + HttpUtility.UrlEncode(parameterValue?.ToString() ?? string.Empty);

        /// <summary>
        /// Returns all complex types for a given <see cref="MethodInfo"/>.
        /// </summary>
        /// <param name="method">The method to retrieve complex types for.</param>
        /// <returns>All complex types for a given <see cref="MethodInfo"/>.</returns>
        public static IEnumerable<Type> GetComplexParameters(this MethodInfo method)
        {
            // Types are yielded once per parameter, so two parameters of the same complex type
            // give that type twice.
            foreach (var parameter in method.GetParameters())
                if (!parameter.ParameterType.IsSimpleType())
                    yield return parameter.ParameterType;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <param name="method">The method to retrieve display name for.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns></returns>
        public static string GetDisplayName(this MethodInfo method, ServiceInstance serviceInstance)

        {
            // The configuration value goes through Convert.ToBoolean, so a missing setting counts
            // as false and plain method names are used. Any other non-boolean text throws a
            // FormatException.
            if (Convert.ToBoolean(serviceInstance.ServiceConfiguration[Properties.Resources.Names_UseMethodFullName]))
            {
                // The full name shows the signature, for example "Add(Int32 a, ref String b)",
                // which tells overloads apart when plain names would collide.
                var names = method.GetParameters().Select(p => p.GetDisplayName());
                return string.Format("{0}({1})", method.Name, String.Join(", ", names.ToArray()));
            }
            return method.Name;
        }

        /// <summary> 
        ///  Returns the first returned .net Object from a method invocation.
        /// </summary> 
        /// <param name="methodInfo">A System.Reflection.MethodInfo instance of the method being executed.</param> 
        /// <param name="dotNetMethodParameters">The .NET-Object ordered array of method parameters used in the method execution.</param> 
        /// <returns>The first found .net object return value. If no return value exists, null will be returned.</returns>
        public static object GetFirstReturnValue(this MethodInfo methodInfo, object[] dotNetMethodParameters)
        {
            // The index i is shared between the parameter list and dotNetMethodParameters, so the
            // array must be the one built in parameter order, for example by
            // CreateInputParameters.
            var dotNetParameterList = methodInfo.GetParameters().ToList();
            for (var i = 0; i < dotNetParameterList.Count; i++)
            {
                // Only ref and out parameters count here. The method's own return value is not
                // looked at, and null comes back when there are no ref or out parameters.
                if (dotNetParameterList[i].IsReturnProperty())
                    return dotNetMethodParameters[i];
            }

            return null;
        }

        /// <summary> 
        /// Returns the first Service Object return property from a service .NET-Object method. 
        /// </summary> 
        /// <param name="methodInfo">A System.Reflection.MethodInfo instance of the method being executed.</param> 
        /// <param name="method">The Source Code.SmartObjects.Services.ServiceSDK.Objects.Method instance that represents the the .Net method.</param>
        /// <returns> 
        /// Returns either the first return value of the .net object (if methodInfo is not void and contains a returnProperty) or the first return property as returned from the method arguments.
        /// </returns> 
        public static Property GetMethodReturnProperty(this MethodInfo methodInfo, Method method)
        {
            // Null is returned when no .NET return type exists or when the service method has no
            // return properties, so callers must handle null.
            if (methodInfo == null || !methodInfo.GetReturnTypes().Any() || method == null || method.ReturnProperties.Count == 0)
                return null;

            return method.GetMethodInfoReturnTypeProperty();
        }

        /// <summary> 
        /// Returns all method info return types, including the types of by-reference and output parameters. For most cases, this method will return only one .net object.
        /// </summary> 
        /// <param name="methodInfo">A System.Reflection.MethodInfo instance of the method being analysed.</param> 
        /// <returns> 
        /// Returns the method info return types.
        /// </returns> 
        public static IEnumerable<Type> GetReturnTypes(this MethodInfo methodInfo)
        {
            if (methodInfo == null)
                throw new ArgumentNullException("methodInfo");

            // Void methods add nothing here, so a void method without ref or out parameters yields
            // an empty sequence.
            if (methodInfo.ReturnType != typeof(void))
            {
                yield return methodInfo.ReturnType.GetUnderlyingType();
            }

            foreach (var parameterInfo in methodInfo.GetParameters())
                if (parameterInfo.IsReturnProperty())
                    yield return parameterInfo.ParameterType.GetUnderlyingType();
        }

        /// <summary> 
        /// Returns all possible method reference type parameters serializable via the <see cref="EndpointFormatter"/>.
        /// </summary> 
        /// <param name="methodInfo">A System.Reflection.MethodInfo instance of the method being analysed.</param> 
        /// <param name="endpointFormatter">The <see cref="IEndpointFormatter"/> to use for serialization.</param> 
        /// <returns> 
        /// Returns the serializable types of the method's parameters and return type.
        /// </returns> 
        public static IEnumerable<Type> GetSerializableTypes(this MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
        {
            // An invalid method yields an empty sequence instead of throwing, so callers can
            // enumerate every candidate method without filtering first.
            if (methodInfo == null || !methodInfo.IsValid(endpointFormatter))
                yield break;

            // One list is shared by the parameter walk and the return-type walk, presumably so a
            // type already resolved is not walked again.
            var resolvedTypeList = new List<Type>();

            var parameterTypes = methodInfo.GetComplexParameters()
                .SelectMany(p => p.GetSerializableTypes(resolvedTypeList, endpointFormatter), (p, ap) => ap);

            var returnType = methodInfo.ReturnType
                .GetSerializableTypes(resolvedTypeList, endpointFormatter)
                .Select(ap => ap);

            // Union removes duplicates, so a type used both as a parameter and as the return type
            // appears once.
            foreach (var serializableType in parameterTypes.Union(returnType))
                yield return serializableType;
        }

        /// <summary>
        /// Returns the method name as invokable by the <see cref="MethodInfo.Invoke(object,object[])"/> method.
        /// </summary>
        /// <param name="method">The <see cref="MethodInfo" /> to return the name from.</param> 
        /// <returns>The method name as invokable by the <see cref="MethodInfo.Invoke(object,object[])"/> method.</returns>
        public static string GetSystemName(this MethodInfo method) => method.Name;

        /// <summary> 
        /// Determines if the supplied argument is a valid <see cref="MethodInfo"/>.
        /// </summary> 
        /// <param name="method">The <see cref="MethodInfo"/> to analyze.</param> 
        /// <param name="endpointFormatter">The <see cref="IEndpointFormatter"/> to use for serialization.</param> 
        /// <returns> 
        /// <see langword="true"/> if the supplied argument is a valid method; otherwise <see langword="false"/>.
        /// </returns> 
        public static bool IsValid(this MethodInfo method, IEndpointFormatter endpointFormatter)
        {
            // Open generic methods cannot be invoked without type arguments, and non-public
            // methods are not exposed.
            if (method.ContainsGenericParameters || !method.IsPublic)
                return false;

            foreach (var parameter in method.GetParameters())
                if (!parameter.ParameterType.IsValidParameter())
                    return false;

            // Only the return type is checked for serializability here; parameters are only
            // checked with IsValidParameter.
            if (!method.ReturnType.IsValidParameter() || !method.ReturnType.IsSerializable(endpointFormatter))
                return false;

            return true;
        }
    }
}
