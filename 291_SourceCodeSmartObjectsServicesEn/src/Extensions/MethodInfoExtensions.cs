namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Common;
    using Common.Extensions;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using Exceptions;
    using Generator;

    /// <summary>
    /// Extensions for <see cref="MethodInfo"/>.
    /// </summary>
    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Gets a <see cref="ServiceObject"/>s related to a <see cref="MethodInfo"/> instance.
        /// </summary>
        /// <param name="methodInfo">The <see cref="MethodInfo"/> on which to find the service object.</param>
        /// <param name="serviceInstance">The <see cref="ServiceInstance"/> containing the service objects.</param>
        /// <param name="endpointFormatter">The <see cref="IEndpointFormatter"/> to use when determining the type name for the service.</param>
        /// <returns>Returns the <see cref="ServiceObject"/> that is related to the <paramref name="methodInfo"/> or <c>null</c> if it cannot be determined.</returns>
        public static ServiceObject GetEntityServiceObject(this MethodInfo methodInfo, ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException(nameof(endpointFormatter));
            }

            // With a RestMethod attribute the entity name decides the object; without one, the
            // first parameter or the return type is matched against each object's resolved type.
            if (!methodInfo.TryGetAttribute(out RestMethodAttribute method))
            {
                var methodType = methodInfo.GetMethodType();
                switch (methodType)
                {
                    // Execute operations have no entity to match, so they fall through to the
                    // exception below.
                    case MethodType.Execute:
                        break;
                    case MethodType.Create:
                    case MethodType.Update:
                    case MethodType.Delete:
                        {
                            // Create, Update and Delete look only at the first parameter; an
                            // operation with no parameters falls through to the exception.
                            var firstParameterInfo = methodInfo.GetParameters().FirstOrDefault();
                            if (firstParameterInfo != null)
                            {
                                // The unwrapped complex type is compared, so a collection of an
                                // entity still matches that entity's object.
                                var firstParameterType = firstParameterInfo.ParameterType.GetComplexType();
                                foreach (var strategyServiceObject in serviceInstance.ServiceObjects)
                                {
                                    if (firstParameterType == strategyServiceObject.GetResolvedType(endpointFormatter))
                                    {
                                        // The first matching object wins; Validate fills in Type
                                        // from Name when it is blank.
                                        return strategyServiceObject.Validate();
                                    }
                                }
                            }
                        }

                        break;
                    case MethodType.Read:
                    case MethodType.List:
                        // Read and List match on the element type of the return value, so a list
                        // of Pet and a single Pet resolve to the same object.
                        var returnType = methodInfo.ReturnType.GetComplexType();
                        foreach (var returnServiceObject in serviceInstance.ServiceObjects)
                        {
                            if (returnType == returnServiceObject.GetResolvedType(endpointFormatter))
                            {
                                return returnServiceObject.Validate();
                            }
                        }

                        break;
                    default:
                        // Any other method type returns null instead of throwing.
                        return null;
                }
            }
            else
            {
                // A blank entity name, or one naming no existing object, creates a new standalone
                // object for this operation; otherwise the first object with that exact,
                // case-sensitive name is used.
                return string.IsNullOrWhiteSpace(method.Entity) || serviceInstance.ServiceObjects.All(s => s.Name != method.Entity) ? AddRestOperationServiceObject(serviceInstance, endpointFormatter, methodInfo) : serviceInstance.ServiceObjects.FirstOrDefault(s => s.Name == method.Entity).Validate();
            }

            // Reached only when a Create, Update, Delete, Read, List or Execute operation found no
            // matching object.
            throw new RestBrokerException(Resources.Error_CannotDetermineServiceObject);
        }

        /// <summary>
        /// Gets a <see cref="MethodType"/> for a <see cref="MethodInfo"/>.
        /// </summary>
        /// <param name="methodInfo">The <see cref="MethodInfo"/> on which to determine the method type.</param>
        /// <returns>Returns the <see cref="MethodType"/> that has been applied to the <paramref name="methodInfo"/> or a value that has been computed.</returns>
        public static MethodType GetMethodType(this MethodInfo methodInfo)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            if (methodInfo.TryGetAttribute(out RestMethodAttribute method))
            {
                // An attribute value takes precedence and is parsed ignoring case, so "read" and
                // "Read" both work; an unknown value throws instead of falling back to inference.
                return !Enum.TryParse(method.MethodType, true, out MethodType type) ? throw new RestBrokerException(Resources.Error_UnrecognizedMethodType, method.MethodType) : type;
            }

            // Without an attribute, a void return is taken as Delete, an array or enumerable
            // return as List, and anything else as Execute; Create, Update and Read are never
            // inferred.
            if (methodInfo.ReturnType == typeof(void))
            {
                return MethodType.Delete;
            }

            return methodInfo.ReturnType.IsArrayOrEnumerable() ? MethodType.List : MethodType.Execute;
        }

        /// <summary>
        /// Gets an <see cref="Attribute"/> for a <see cref="MemberInfo"/>.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="Attribute"/> to find and retrieve.</typeparam>
        /// <param name="methodInfo">The <see cref="MethodInfo"/> on which to retrieve the <typeparamref name="T"/> attribute.</param>
        /// <returns>Returns the first <typeparamref name="T"/> type <see cref="Attribute"/> that exists on the <paramref name="methodInfo"/> or <c>null</c> if one does not exist.</returns>
        public static T GetAttribute<T>(this MemberInfo methodInfo)
            where T : Attribute
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            object[] attributes;
            try
            {
                // Inherited attributes are included; a type that cannot be loaded is treated as no
                // attribute rather than an error.
                attributes = methodInfo.GetCustomAttributes(typeof(T), true);
            }
            catch (TypeLoadException)
            {
                return default;
            }

            return attributes.OfType<T>().Any() ? attributes.FirstOrDefault() as T : default;
        }

        /// <summary>
        /// Tries to get an <see cref="Attribute"/> for a <see cref="MemberInfo"/>.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="Attribute"/> to find and retrieve.</typeparam>
        /// <param name="methodInfo">The <see cref="MethodInfo"/> on which to retrieve the <typeparamref name="T"/> attribute.</param>
        /// <param name="attribute">The specifiec attribute when one is found, otherwise <c>null</c>.</param>
        /// <returns>Returns <c>true</c> if it was found otherwise <c>false</c>.</returns>
        public static bool TryGetAttribute<T>(this MemberInfo methodInfo, out T attribute)
            where T : Attribute
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            attribute = methodInfo.GetAttribute<T>();
            return attribute != default;
        }

        private static string GetServiceObjectDisplayName(MethodInfo methodInfo, ServiceInstance serviceInstance)
        {
            // The configuration value goes through Convert.ToBoolean, so a missing value reads as
            // false and a non-boolean string throws.
            if (!Convert.ToBoolean(serviceInstance.ServiceConfiguration[Common.Properties.Resources.Names_UseMethodFullName]))
            {
                return methodInfo.Name;
            }

            // With the full-name setting on, a method with parameters gets a signature-like name,
            // for example "GetPet(ref Int32 id, out String name)".
            var parameters = methodInfo.GetParameters();
            if (!parameters.Any())
            {
                return methodInfo.Name;
            }

            var output = new StringBuilder(methodInfo.Name);
            output.Append('(');

            for (int i = 0; i < parameters.Length; i++)
            {
                var pi = parameters[i];
                // Out parameters are also by-ref, so IsOut must be checked first or they would be
                // labelled "ref".
                if (pi.IsOut)
                {
                    output.Append("out ");
                }
                else if (pi.ParameterType.IsByRef)
                {
                    output.Append("ref ");
                }

                var name = pi.Name;
                // The name is trimmed in place before being appended after its type.
                TypeNameGenerator.TrimIdentifierPrefix(ref name);

                output.Append(pi.ParameterType.GetDisplayName());
                output.Append(' ');
                output.Append(name);

                if (i + 1 < parameters.Length)
                {
                    output.Append(',').Append(' ');
                }
            }

            output.Append(')');

            return output.ToString();
        }

        private static ServiceObject AddRestOperationServiceObject(ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter, MethodInfo methodInfo)
        {
            var serviceFolder = serviceInstance.GetEndpointServiceObjectFolder(Resources.ServiceOperations_FolderName);
            // The system name is made unique among existing objects, and the same value is used
            // for Type so that Validate leaves it unchanged.
            var name = serviceInstance.GetUniqueServiceObjectName(methodInfo.GetSystemName());

            var restServiceObject = new ServiceObject
            {
                Name = name,
                MetaData = { DisplayName = GetServiceObjectDisplayName(methodInfo, serviceInstance) },
                Type = name,
            };

            // Registering the declaring type lets later lookups by resolved type find this object.
            restServiceObject.AddResolvedType(endpointFormatter, methodInfo.DeclaringType);
            restServiceObject.Active = true;
            // The object is added to the instance and then placed in the shared operations folder,
            // which is created the first time it is needed.
            serviceInstance.ServiceObjects.Create(restServiceObject);
            serviceFolder.Add(restServiceObject);

            return restServiceObject;
        }
    }
}
