namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;

    using SourceCode.Logging;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// Helper class for creating endpoint service objects.
    /// </summary>
    public class EndpointServiceObject
    {
        /// <summary>
        /// Adds the service object from the metadata of the methodInfo.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <returns>Returns the service object.</returns>
        public static ServiceObject AddServiceObject(ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter, MethodInfo methodInfo)
        {
            // This overload never copies the decimal max value.
            return AddServiceObject(serviceInstance, endpointFormatter, methodInfo, false);
        }

        /// <summary>
        /// Adds the service object from the metadata of the methodInfo.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="includeDecimalMaxValue">True to include the max decimal value, otherwise false.</param>
        /// <returns>Returns the service object.</returns>
        public static ServiceObject AddServiceObject(ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter, MethodInfo methodInfo, bool includeDecimalMaxValue)
        {
            var resolvedType = methodInfo.DeclaringType;

            var folder = serviceInstance.GetEndpointServiceObjectFolder(resolvedType);

            // The name is passed through GetUniqueServiceObjectName so that two methods with the
            // same system name do not collide on the instance.
            var serviceObject = new ServiceObject
                                    {
                                        Name = serviceInstance.GetUniqueServiceObjectName(methodInfo.GetSystemName()),
                                        MetaData = { DisplayName = methodInfo.GetDisplayName(serviceInstance) },
                                    };

            if (includeDecimalMaxValue)
            {
                // The decimal max value is copied from the service instance's own service
                // properties onto this object, so that key must already exist on the instance.
                serviceObject.MetaData.ServiceProperties.Add(Properties.Resources.DecimalMaxValue, serviceInstance.MetaData.ServiceProperties[Properties.Resources.DecimalMaxValue]);
            }

            serviceObject.AddResolvedType(endpointFormatter, resolvedType);

            serviceObject.Active = true;
            // The object is registered with the instance and placed in its folder before methods
            // are added, and it is marked active before it is created.
            serviceInstance.ServiceObjects.Create(serviceObject);

            folder.Add(serviceObject);

            AddMethods(serviceObject, endpointFormatter, methodInfo);

            return serviceObject;
        }

        /// <summary>
        /// Executes the specified endpoint method
        /// </summary>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="method">The method to execute.</param>
        /// <param name="instance">The instance, use null if you want to create a new instance.</param>
        /// <exception cref="System.InvalidOperationException">When the resolved method is not found.</exception>
        public static void Execute(IEndpointFormatter endpointFormatter, Method method, object instance)
        {
            var serviceObject = method.GetServiceObject();
            // A null instance means the type is taken from the type recorded on the service
            // object; otherwise the runtime type of the supplied instance is used, so a subclass
            // instance resolves against its own type.
            var resolvedType = instance == null ? serviceObject.GetResolvedType(endpointFormatter) : instance.GetType();
            var methodInfo = method.GetResolvedMethod(endpointFormatter, resolvedType);

            if (methodInfo == null)
            {
                // The message names the service object, the method and the service instance, so
                // that a stale definition can be traced.
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.MethodInfoNullError,
                        serviceObject.Name,
                        method.Name,
                        method.GetServiceInstance().Name));
            }

            // Input values are built from the service object's current properties. The same array
            // is passed to the call, so by-ref and out values written by the method can be read
            // back from it afterwards.
            var parameterValues = methodInfo.CreateInputParameters(endpointFormatter, serviceObject, false);

            // This sets a process-wide ServicePointManager value before the call, so every later
            // connection in the process also uses TLS 1.0–1.2.
            if (Environment.Version.Major >= 4)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            // A null instance is only valid for static methods, and Invoke throws for instance
            // methods.
            var returnValue = methodInfo.Invoke(instance, parameterValues);

            PopulateReturnProperties(endpointFormatter, method, serviceObject, methodInfo, parameterValues, returnValue);
        }

        /// <summary>
        /// Populate the return properties with the values from the specified .NET method.
        /// </summary>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="method">The method.</param>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="dotNetMethod">The .NET method.</param>
        /// <param name="dotNetMethodParameters">The method parameters.</param>
        /// <param name="dotNetReturnValue">The method return value.</param>
        public static void PopulateReturnProperties(
            IEndpointFormatter endpointFormatter,
            Method method,
            ServiceObject serviceObject,
            MethodInfo dotNetMethod,
            object[] dotNetMethodParameters,
            object dotNetReturnValue)
        {
            // A method with no return properties has nothing to show, so the result table is not
            // even initialised.
            if (method.ReturnProperties.Count == 0)
            {
                return;
            }

            // Setup result table
            serviceObject.Properties.InitResultTable();

            if (method.Type == MethodType.Read)
            {
                switch (method.Name)
                {
                    case "Read":
                        method.PopulatePropertyValues(endpointFormatter, dotNetMethod.GetMethodReturnProperty(method), dotNetReturnValue);
                        serviceObject.PopulateReturnParameters(endpointFormatter, dotNetMethod, dotNetMethodParameters, false);
                        break;
                    case "ReadToSerializedItem":
                    // Any Read name other than "Read" is treated as the serialized form. With a
                    // null return value, only the out/ref parameters are populated.
                    default:
                        {
                            if (dotNetReturnValue != null)
                            {
                                var returnProperty = dotNetMethod.GetMethodReturnProperty(method);
                                var propertyType = returnProperty.GetResolvedType(endpointFormatter);

                                // Convert an enumerable return value to an array when the property type is an array
                                object value = dotNetReturnValue;

                                // The property expects an array, but the method may return some
                                // other enumerable such as a List, so it is copied into an array
                                // before serialising. A non-enumerable value is passed through
                                // unchanged.
                                if (propertyType.IsArray)
                                {
                                    var enumerable = dotNetReturnValue as System.Collections.IEnumerable;

                                    if (enumerable != null)
                                    {
                                        value = enumerable.ConvertEnumerableToArray();
                                    }
                                }

                                // Get the serialized item value and assign it.
                                var serializedItem = dotNetMethod.ReturnType.GetSerializedItem(endpointFormatter, value);
                                returnProperty.Value = serializedItem;
                            }

                            serviceObject.PopulateReturnParameters(endpointFormatter, dotNetMethod, dotNetMethodParameters, true);
                        }
                        break;
                }

                // A Read binds exactly one row, after both the return value and any out/ref
                // parameter values have been set.
                serviceObject.Properties.BindPropertiesToResultTable();
                return;
            }

            if (method.Type == MethodType.List)
            {
                System.Collections.IEnumerable dotNetReturnEnumerable = null;

                if (dotNetReturnValue != null)
                {
                    dotNetReturnEnumerable = dotNetReturnValue as System.Collections.IEnumerable;
                }
                else
                {
                    // A null return value (for example from a void method that fills an out
                    // parameter) falls back to the first return value found among the parameters
                    // after the call.
                    dotNetReturnEnumerable = dotNetMethod.GetFirstReturnValue(dotNetMethodParameters) as System.Collections.IEnumerable;
                }

                // If neither source is enumerable, no rows are bound and the table stays as
                // initialised.
                if (dotNetReturnEnumerable == null)
                {
                    return;
                }

                // Check how to populate lists types, either as lists (read-only) or read data iteration
                var type = dotNetReturnEnumerable.GetType().GetArrayOrEnumerableElementType();

                // Only the plain "List" method can expand a complex element type into per-row
                // properties. "ListToSerializedItem" always takes the simple path and fills one
                // property from the whole enumerable.
                var isSimpleType = method.Name == "List" ? !type.IsValidComplexType(endpointFormatter) : true;
                if (isSimpleType)
                {
                    dotNetMethod.GetMethodReturnProperty(method).PopulateList(endpointFormatter, dotNetReturnEnumerable);
                }
                else
                {
                    // Each element fills the method's properties and is then bound, so one
                    // result-table row is added per element. An empty enumerable produces no rows.
                    foreach (var returnObject in dotNetReturnEnumerable)
                    {
                        method.PopulatePropertyValues(endpointFormatter, method.GetMethodInfoReturnTypeProperty(), returnObject);
                        // Binding goes through the method's own service object. It is the same
                        // object that was passed in, so rows accumulate in one table.
                        method.GetServiceObject().Properties.BindPropertiesToResultTable();
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Adds the Execute method to the specified service object.
        /// </summary>
        /// <param name="serviceObject">The service object to add the Execute method to.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info of the method.</param>
        private static void AddExecuteMethod(ServiceObject serviceObject, IEndpointFormatter endpointFormatter, MethodInfo methodInfo)
        {
            var method = new Method
                          {
                              Type = MethodType.Execute,
                              Name = "Execute",
                              MetaData = { DisplayName = Properties.Resources.Execute_Method_DisplayName }
                          };

            // The MethodInfo is recorded on the method so that Execute can find it again later
            // through GetResolvedMethod. If it cannot be found, Execute throws
            // InvalidOperationException.
            method.AddResolvedMethod(methodInfo);

            serviceObject.Methods.Create(method);

            var parameters = methodInfo.GetParameters();

            AddInputProperties(method, endpointFormatter, parameters);
        }

        /// <summary>
        /// Adds the input parameters.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="parameters">The parameters.</param>
        private static void AddInputParameters(Method method, IEndpointFormatter endpointFormatter, IEnumerable<ParameterInfo> parameters)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            foreach (var parameter in parameters)
            {
                // Parameters that count as return properties are left out of the input parameters,
                // because they are produced by the call rather than supplied to it.
                if (!parameter.IsReturnProperty())
                {
                    method.AddParameter(endpointFormatter, parameter);
                }
            }
        }

        /// <summary>
        /// Adds the input properties.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="parameters">The parameters.</param>
        private static void AddInputProperties(Method method, IEndpointFormatter endpointFormatter, IEnumerable<ParameterInfo> parameters)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            foreach (var parameter in parameters)
            {
                // Only by-ref parameters that are not out become input properties, because their
                // values go into the call and can come back changed. Each one is also marked
                // required. Out parameters are handled as return properties instead.
                if (!parameter.IsOut && parameter.ParameterType.IsByRef)
                {
                    var methodProperty = method.AddInputProperty(endpointFormatter, parameter);

                    // This check keeps a parameter from appearing twice in the required list when
                    // it has already been registered by name.
                    if (!method.Validation.RequiredProperties.Contains(methodProperty.Name))
                    {
                        method.Validation.RequiredProperties.Add(methodProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the list method to the service object.
        /// </summary>
        /// <param name="serviceObject">The service object to add the method to.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="isToSerializedItem">True if it is to be a To SerializedItem method, otherwise false.</param>
        private static void AddListMethod(ServiceObject serviceObject, IEndpointFormatter endpointFormatter, MethodInfo methodInfo, bool isToSerializedItem)
        {
            string methodName;

            string methodDisplayName;

            if (isToSerializedItem)
            {
                methodName = "ListToSerializedItem";
                methodDisplayName = Properties.Resources.ListToSerializedItem_Method_DisplayName;
            }
            else
            {
                methodName = "List";
                methodDisplayName = Properties.Resources.List_Method_DisplayName;
            }

            var method = new Method
                          {
                              Type = MethodType.List,
                              Name = methodName,
                              MetaData = { DisplayName = methodDisplayName }
                          };
            method.AddResolvedMethod(methodInfo);

            serviceObject.Methods.Create(method);

            AddProperties(method, methodInfo, endpointFormatter, isToSerializedItem);
        }

        /// <summary>
        /// Adds the service methods to the specified service object.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info.</param>
        private static void AddMethods(ServiceObject serviceObject, IEndpointFormatter endpointFormatter, MethodInfo methodInfo)
        {
            var methodReturnTypes = methodInfo.GetReturnTypes().ToArray();

            // With no return types the method only gets Execute. Every other branch produces at
            // least one Read or List method, and which ones depend on the shape of the returned
            // value.
            if (methodReturnTypes.Length == 0)
            {
                AddExecuteMethod(serviceObject, endpointFormatter, methodInfo);
            }
            else if (methodReturnTypes.Length == 1 && methodReturnTypes.Any(i => i.IsValidArrayOrEnumerable()))
            {
                AddListMethod(serviceObject, endpointFormatter, methodInfo, false);

                if (methodReturnTypes.Any(i => i.GetArrayOrEnumerableElementType().IsValidComplexType(endpointFormatter)))
                {
                    AddListMethod(serviceObject, endpointFormatter, methodInfo, true);
                }

                AddReadMethod(serviceObject, endpointFormatter, methodInfo, true);
            }
            else if (methodReturnTypes.Length > 1 || methodReturnTypes.Any(i => !i.IsValidArrayOrEnumerable() && i.IsValidComplexType(endpointFormatter) && !i.HasProperties(endpointFormatter)))
            {
                AddReadMethod(serviceObject, endpointFormatter, methodInfo, true);
            }
            else if (methodReturnTypes.Any(i => (!i.IsValidArrayOrEnumerable() && i.IsValidComplexType(endpointFormatter) && i.HasProperties(endpointFormatter)) || i.IsEnum))
            {
                AddReadMethod(serviceObject, endpointFormatter, methodInfo, false);
                AddReadMethod(serviceObject, endpointFormatter, methodInfo, true);
            }
            else
            {
                AddReadMethod(serviceObject, endpointFormatter, methodInfo, false);
            }

            var methodInfoParameters = methodInfo.GetParameters();

            // This runs only after every method has been created, so each generated method (Read,
            // ReadToSerializedItem, List, ListToSerializedItem or Execute) gets the same input
            // parameters from the .NET signature.
            foreach (var serviceObjectMethod in serviceObject.Methods)
            {
                AddInputParameters(serviceObjectMethod, endpointFormatter, methodInfoParameters);
            }
        }

        /// <summary>
        /// Adds all the required properties to the specified method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="endpointFormatter">The endpoint format.</param>
        /// <param name="isToSerializedItem">True if the method is a ToSerializedItem method</param>
        private static void AddProperties(Method method, MethodInfo methodInfo, IEndpointFormatter endpointFormatter, bool isToSerializedItem)
        {
            var parameters = methodInfo.GetParameters();

            AddInputProperties(method, endpointFormatter, parameters);

            foreach (var parameter in parameters)
            {
                if (parameter.IsReturnProperty())
                {
                    var type = parameter.ParameterType.GetUnderlyingType();
                    // In the serialized variant, or for an enum or simple type, the out/ref
                    // parameter becomes a single return property. Otherwise its complex type is
                    // expanded into one property per member.
                    if (isToSerializedItem || type.IsEnum || type.IsSimpleType())
                    {
                        method.AddReturnProperty(endpointFormatter, parameter);
                    }
                    else
                    {
                        method.AddReturnProperties(endpointFormatter, parameter.ParameterType.GetComplexType());
                    }
                }
            }

            // The return type follows the same rule: one serialized property, or one property per
            // member of its complex type.
            if (methodInfo.ReturnType != typeof(void))
            {
                if (isToSerializedItem)
                {
                    method.AddReturnProperty(endpointFormatter, methodInfo.ReturnType);
                }
                else
                {
                    method.AddReturnProperties(endpointFormatter, methodInfo.ReturnType.GetComplexType());
                }
            }
        }

        /// <summary>
        /// Adds the read method to the service object.
        /// </summary>
        /// <param name="serviceObject">The service object to add the method to.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="isToSerializedItem">True if it is to be a To SerializedItem method, otherwise false.</param>
        private static void AddReadMethod(ServiceObject serviceObject, IEndpointFormatter endpointFormatter, MethodInfo methodInfo, bool isToSerializedItem)
        {
            string methodName;

            string methodDisplayName;

            if (isToSerializedItem)
            {
                methodName = "ReadToSerializedItem";
                methodDisplayName = Properties.Resources.ReadToSerializedItem_Method_DisplayName;
            }
            else
            {
                methodName = "Read";
                methodDisplayName = Properties.Resources.Read_Method_DisplayName;
            }

            var method = new Method
            {
                Type = MethodType.Read,
                Name = methodName,
                MetaData = { DisplayName = methodDisplayName }
            };

            method.AddResolvedMethod(methodInfo);

            serviceObject.Methods.Create(method);

            AddProperties(method, methodInfo, endpointFormatter, isToSerializedItem);
        }
    }
}
