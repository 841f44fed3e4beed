/*
 * Extension methods that build and read back the SDK description of an endpoint method from .NET
 * reflection data. The Add methods turn PropertyInfo, ParameterInfo and Type values into method
 * parameters, input properties and return properties. They register each one on the owning service
 * object and give it a name and display name that no other property or parameter there already
 * uses. Each element is tagged in its metadata service properties with the reflected member or
 * parameter name, and the resolved method's name and parameter types are stored too. At run time,
 * GetResolvedMethod, GetValue and PopulatePropertyValues use those tags to find the .NET method
 * again and move values between it and the SDK objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    public static class MethodExtensions
    {
        /// <summary>
        /// Stores the enum's text form under the same key that GetEndpointMethodType reads back.
        /// </summary>
        public static void AddEndpointMethodType(this Method method, EndpointMethodType endpointMethodType)
        {
            method.MetaData.ServiceProperties.Add("endpointMethodType", endpointMethodType.ToString());
        }

        /// <summary>
        /// Returns null for a property without a setter, because an input property must be
        /// assignable on the instance. Otherwise it registers a service-object property under the
        /// reflected name and tags it with the PropertyInfo name. PopulatePropertyValues later
        /// matches on that tag.
        /// </summary>
        public static Property AddInputProperty(this Method method, IEndpointFormatter endpointFormatter, PropertyInfo propertyInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException("endpointFormatter");
            }

            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            if (propertyInfo.CanWrite == false)
            {
                return null;
            }

            string displayName = GetServiceInstance(method).GetPropertyDisplayName(propertyInfo.Name, propertyInfo.PropertyType);
            var property = method.AddInputProperty(endpointFormatter, propertyInfo.PropertyType, propertyInfo.Name, displayName);
            property.AddPropertyInfoName(propertyInfo);
            return property;
        }

        /// <summary>
        /// Unlike the PropertyInfo overload, this one has no null check for endpointFormatter. The
        /// resulting property is tagged with the parameter's name, which GetParameterProperty uses
        /// to find it again.
        /// </summary>
        public static Property AddInputProperty(this Method method, IEndpointFormatter endpointFormatter, ParameterInfo parameterInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterInfo == null)
            {
                throw new ArgumentNullException("parameterInfo");
            }

            string displayName = GetServiceInstance(method).GetPropertyDisplayName(parameterInfo.Name, parameterInfo.ParameterType);
            var property = method.AddInputProperty(endpointFormatter, parameterInfo.ParameterType, parameterInfo.Name, displayName);
            property.AddParameterInfoName(parameterInfo);
            return property;
        }

        /// <summary>
        /// Returns null for a void-typed parameter. A parameter is marked required unless it is
        /// optional in the reflected signature, so a parameter declared with a default value
        /// becomes a non-required method parameter.
        /// </summary>
        public static MethodParameter AddParameter(this Method method, IEndpointFormatter endpointFormatter, ParameterInfo parameterInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterInfo == null)
            {
                throw new ArgumentNullException("parameterInfo");
            }

            var parameterType = parameterInfo.ParameterType;

            if (parameterType == typeof(void))
            {
                return null;
            }

            var methodParameter = method.AddParameter(endpointFormatter, parameterInfo.Name, parameterType);
            methodParameter.AddParameterInfoName(parameterInfo);
            methodParameter.IsRequired = !parameterInfo.IsOptional;
            return methodParameter;
        }

        /// <summary>
        /// Derives the display name from the service instance and the system name from
        /// FormatText.SystemName, and makes each unique across the service object. For example, if
        /// a property already shows "Order", the display name becomes "Order (1)".
        /// </summary>
        public static MethodParameter AddParameter(this Method method, IEndpointFormatter endpointFormatter, string parameterName, Type type)
        {
            string displayName = GetServiceInstance(method).GetPropertyDisplayName(parameterName, type);
            displayName = method.GetUniqueParameterDisplayName(displayName);

            string name = FormatText.SystemName(parameterName);
            name = method.GetUniquePropertyName(name);

            return method.AddParameter(endpointFormatter, name, displayName, type);
        }

        /// <summary>
        /// All parameter overloads end here. Both the SDK type and the SoType come from the type's
        /// underlying type, and the resolved type is recorded through the formatter so it can be
        /// mapped back later.
        /// </summary>
        public static MethodParameter AddParameter(this Method method, IEndpointFormatter endpointFormatter, string name, string displayName, Type type)
        {
            var underlyingType = type.GetUnderlyingType();

            var methodParameter = new MethodParameter();
            methodParameter.Name = name;
            methodParameter.MetaData.DisplayName = displayName;
            methodParameter.Type = underlyingType.GetServiceSDKType();
            methodParameter.SoType = underlyingType.GetSoType();
            methodParameter.MetaData.AddResolvedType(endpointFormatter, underlyingType);
            method.MethodParameters.Create(methodParameter);
            return methodParameter;
        }

        /// <summary>
        /// The lookup at the top means repeated calls for the same endpoint property type return
        /// the existing parameter rather than adding a second one. When a new parameter is created,
        /// the soType argument replaces the SoType that AddParameter derived from the type.
        /// </summary>
        public static MethodParameter AddParameter(this Method method, IEndpointFormatter endpointFormatter, EndpointPropertyType endpointPropertyType, Type type, SoType soType)
        {
            var methodParameter = method.GetParameter(endpointPropertyType);

            if (methodParameter == null)
            {
                string displayName = type.GetPropertyDisplayName(endpointPropertyType);
                string name = method.GetUniquePropertyName(displayName);
                string parameterName = method.GetUniqueParameterDisplayName(displayName);
                // The name goes in the name slot and the unique display name in the display-name
                // slot, despite the local variable names.
                methodParameter = method.AddParameter(endpointFormatter, name, parameterName, type);
                methodParameter.MetaData.ServiceProperties.Add("endpointPropertyType", endpointPropertyType.ToString());
                methodParameter.SoType = soType;
            }

            return methodParameter;
        }

        /// <summary>
        /// Follows the same find-or-create pattern as the parameter overload, but at service-object
        /// level. The property is not added to this method's input or return lists; the caller must
        /// do that.
        /// </summary>
        public static Property AddProperty(this Method method, IEndpointFormatter endpointFormatter, EndpointPropertyType endpointPropertyType, Type type, SoType soType)
        {
            var serviceObject = method.GetServiceObject();
            var property = serviceObject.GetProperty(endpointPropertyType);

            if (property == null)
            {
                string displayName = type.GetPropertyDisplayName(endpointPropertyType);
                string name = method.GetUniquePropertyName(displayName);
                string propertyName = method.GetUniqueParameterDisplayName(displayName);
                property = serviceObject.AddProperty(endpointFormatter, type, name, propertyName);
                property.MetaData.ServiceProperties.Add("endpointPropertyType", endpointPropertyType.ToString());
                property.SoType = soType;
            }

            return property;
        }

        /// <summary>
        /// Records what GetResolvedMethod needs to find the method again by overload. For Foo(int,
        /// string), it stores "Foo" plus the assembly-qualified names of Int32 and String joined by
        /// "|". A method with no parameters stores an empty string.
        /// </summary>
        public static void AddResolvedMethod(this Method method, MethodInfo methodInfo)
        {
            method.MetaData.ServiceProperties.Add("methodInfoName", methodInfo.Name);
            var methodParameters = methodInfo.GetParameters().Select(i => i.ParameterType.AssemblyQualifiedName).ToArray();
            var value = String.Join("|", methodParameters);
            method.MetaData.ServiceProperties.Add("methodparameters", value);
        }

        /// <summary>
        /// A simple or enum return type becomes a single return property. A complex type
        /// contributes one return property per valid readable member. If none of them yields a
        /// property, the whole method is removed from the service object, because it would return
        /// nothing.
        /// </summary>
        public static void AddReturnProperties(this Method method, IEndpointFormatter endpointFormatter, Type type)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type.IsSimpleType() || type.IsEnum)
            {
                method.AddReturnProperty(endpointFormatter, type);
            }
            else
            {
                var noValidProperties = true;

                foreach (PropertyInfo propertyInfo in type.GetComplexType().GetValidProperties(endpointFormatter))
                {
                    // Every property is still visited after the flag flips; the flag only records
                    // whether at least one was added.
                    var property = method.AddReturnProperty(endpointFormatter, propertyInfo);

                    if (noValidProperties && property != null)
                    {
                        noValidProperties = false;
                    }
                }

                if (noValidProperties)
                {
                    method.GetServiceObject().Methods.Remove(method);
                }
            }
        }

        /// <summary>
        /// Returns null for a property without a getter, because its value could never be read back
        /// into the return property.
        /// </summary>
        public static Property AddReturnProperty(this Method method, IEndpointFormatter endpointFormatter, PropertyInfo propertyInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            if (propertyInfo.CanRead == false)
            {
                return null;
            }

            var serviceInstance = GetServiceInstance(method);

            var displayName = serviceInstance.GetPropertyDisplayName(propertyInfo.Name, propertyInfo.PropertyType);
            var property = method.AddReturnProperty(endpointFormatter, propertyInfo.PropertyType, propertyInfo.Name, displayName);
            property.AddPropertyInfoName(propertyInfo);
            return property;
        }

        /// <summary>
        /// Returns null unless the parameter counts as a return property. The underlying type, not
        /// the declared parameter type, decides both the display name and the property type.
        /// </summary>
        public static Property AddReturnProperty(this Method method, IEndpointFormatter endpointFormatter, ParameterInfo parameterInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterInfo == null)
            {
                throw new ArgumentNullException("parameterInfo");
            }

            var serviceInstance = GetServiceInstance(method);

            if (parameterInfo.IsReturnProperty())
            {
                var parameterType = parameterInfo.ParameterType.GetUnderlyingType();
                var displayName = serviceInstance.GetPropertyDisplayName(parameterInfo.Name, parameterType);
                var property = method.AddReturnProperty(endpointFormatter, parameterType, parameterInfo.Name, displayName);
                property.AddParameterInfoName(parameterInfo);
                return property;
            }

            return null;
        }

        /// <summary>
        /// Read methods use the type's underlying type; every other method type uses the complex
        /// type. The name is made unique within this method's return properties before the property
        /// is registered.
        /// </summary>
        public static void AddReturnProperty(this Method method, IEndpointFormatter endpointFormatter, Type returnType)
        {
            Type returnElementType;

            if (method.Type == MethodType.Read)
            {
                returnElementType = returnType.GetUnderlyingType();
            }
            else
            {
                returnElementType = returnType.GetComplexType();
            }

            var returnPropertyName = method.GetReturnPropertyName(returnElementType);
            var returnMethodDisplayName = GetServiceInstance(method).GetPropertyDisplayName(returnPropertyName, returnElementType);
            method.AddReturnProperty(endpointFormatter, returnElementType, returnPropertyName, returnMethodDisplayName);
        }

        /// <summary>
        /// Defaults to EndpointMethodType.Method when no type was stored by AddEndpointMethodType.
        /// </summary>
        public static EndpointMethodType GetEndpointMethodType(this Method method)
        {
            var endpointMethodType = EndpointMethodType.Method;

            if (method.MetaData.ServiceProperties.Contains("endpointMethodType"))
            {
                var methodEndpointMethodType = method.MetaData.ServiceProperties["endpointMethodType"] as string;
                endpointMethodType.TryParse(methodEndpointMethodType, out endpointMethodType);
            }

            return endpointMethodType;
        }

        /// <summary>
        /// Normally picks the last return property. If that one is the HTTP headers property and
        /// there is more than one return property, it takes the one before it instead, so the
        /// headers entry is skipped.
        /// </summary>
        public static Property GetMethodInfoReturnTypeProperty(this Method method)
        {
            var countMinusOne = method.ReturnProperties.Count - 1;
            var returnProperty = method.GetServiceObject().Properties[method.ReturnProperties[countMinusOne]];

            if (returnProperty == method.GetServiceObject().GetProperty(EndpointPropertyType.HttpHeaders) && method.ReturnProperties.Count > 1)
            {
                returnProperty = method.GetServiceObject().Properties[method.ReturnProperties[countMinusOne - 1]];
            }

            return returnProperty;
        }

        /// <summary>
        /// Matches on the endpoint property type tag, so it finds parameters made by the
        /// endpoint-property-type AddParameter overload.
        /// </summary>
        public static MethodParameter GetParameter(this Method method, EndpointPropertyType endpointPropertyType)
        {
            return method.MethodParameters.OfType<MethodParameter>().Where(i => i.GetEndpointPropertyType() == endpointPropertyType).FirstOrDefault();
        }

        public static MethodParameter GetParameter(this Method method, ParameterInfo parameterInfo)
        {
            // Matches on the ParameterInfo name tag set by AddParameter, not on the parameter's
            // possibly renamed system name.
            return method.MethodParameters.FirstOrDefault(i => i.GetParameterInfoName() == parameterInfo.Name);
        }

        /// <summary>
        /// Searches in two passes. It first looks for the ParameterInfo name tag, then falls back
        /// to a case-sensitive match on the property's own name for properties without a tag.
        /// </summary>
        public static Property GetParameterProperty(this Method method, ParameterInfo parameterInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterInfo == null)
            {
                throw new ArgumentNullException("parameterInfo");
            }

            var properties = method.GetServiceObject().Properties.OfType<Property>().ToList();
            var property = properties.FirstOrDefault(p => p.GetParameterInfoName() == parameterInfo.Name);

            if (property != null)
            {
                return property;
            }

            return properties.FirstOrDefault(p => p.Name == parameterInfo.Name);
        }

        /// <summary>
        /// Reverses AddResolvedMethod. It returns null when no method name was stored. Each stored
        /// type name is resolved through the formatter, and Type.GetMethod then picks the overload
        /// whose parameter types match exactly and in order.
        /// </summary>
        public static MethodInfo GetResolvedMethod(this Method method, IEndpointFormatter endpointFormatter, Type type)
        {
            var methodInfoName = method.MetaData.ServiceProperties["methodInfoName"] as string;

            if (String.IsNullOrEmpty(methodInfoName))
            {
                return null;
            }

            var methodParameters = method.MetaData.ServiceProperties["methodparameters"] as string;

            var types = new List<Type>();
            
            if (String.IsNullOrEmpty(methodParameters) == false)
            {
                // RemoveEmptyEntries, together with the IsNullOrEmpty check, makes a parameterless
                // method resolve with an empty type array.
                foreach (var parameterType in methodParameters.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    types.Add(endpointFormatter.GetResolvedType(parameterType));
                }
            }

            return type.GetMethod(methodInfoName, types.ToArray());
        }

        /// <summary>
        /// Adds a numeric suffix until the name is free among this method's return properties. If
        /// "Customer" and "Customer_1" are taken, the result is "Customer_2".
        /// </summary>
        public static string GetReturnPropertyName(this Method method, Type returnElementType)
        {
            var baseName = returnElementType.ToGenericTypeString();
            var name = baseName;

            var indexer = 1;

            while (method.ReturnProperties.Contains(name))
            {
                name = String.Format("{0}_{1}", baseName, indexer);
                indexer++;
            }

            return name;
        }

        /// <summary>
        /// Walks four Parent levels up from the method to reach the service instance, which
        /// supplies display names. The method must already be attached to that hierarchy.
        /// </summary>
        public static ServiceInstance GetServiceInstance(this Method method)
        {
            return method.Parent.Parent.Parent.Parent;
        }

        /// <summary>
        /// Two Parent levels up from the method is the service object that owns all properties and
        /// methods.
        /// </summary>
        public static ServiceObject GetServiceObject(this Method method)
        {
            return method.Parent.Parent;
        }

        /// <summary>
        /// Compares without regard to case against the display names of every property and of every
        /// parameter of every method on the service object. For example, "Name" clashing with
        /// "name" becomes "Name (1)".
        /// </summary>
        public static string GetUniqueParameterDisplayName(this Method method, string displayName)
        {
            var count = 1;
            var serviceObject = method.GetServiceObject();
            var newDisplayName = displayName;

            // These queries are deferred and capture newDisplayName. Each Any() in the loop
            // re-runs them with the latest candidate, so the loop stops at the first free name.
            var findProperty = serviceObject.Properties.OfType<Property>().Where(p => String.Compare(p.MetaData.DisplayName, newDisplayName, true) == 0);
            var findMethodParameter = serviceObject.Methods.OfType<Method>().SelectMany(m => m.MethodParameters.OfType<MethodParameter>(), (m, p) => new { m, p }).Where(a => String.Compare(a.p.MetaData.DisplayName, newDisplayName, true) == 0).Select(a => a.p);

            while (findProperty.Any() || findMethodParameter.Any())
            {
                newDisplayName = String.Format("{0} ({1})", displayName, count);
                count++;
            }

            return newDisplayName;
        }

        /// <summary>
        /// Works like GetUniqueParameterDisplayName, but on system names and with "_n" suffixes.
        /// The input is normalized with SystemName first, so "Order" clashing with an existing
        /// "order" becomes "Order_1".
        /// </summary>
        public static string GetUniquePropertyName(this Method method, string name)
        {
            name = FormatText.SystemName(name);

            var count = 1;
            var serviceObject = method.GetServiceObject();
            var newName = name;

            var findProperty = serviceObject.Properties.OfType<Property>().Where(p => String.Compare(p.Name, newName, true) == 0);
            var findMethodParameter = serviceObject.Methods.OfType<Method>().SelectMany(m => m.MethodParameters.OfType<MethodParameter>(), (m, p) => new { m, p }).Where(a => String.Compare(a.p.Name, newName, true) == 0).Select(a => a.p);

            while (findProperty.Any() || findMethodParameter.Any())
            {
                newName = String.Format("{0}_{1}", name, count);
                count++;
            }

            return newName;
        }

        /// <summary>
        /// Supplies the argument for one reflected parameter. A matching method parameter wins over
        /// a service-object property with the same name, and null is returned when neither exists.
        /// </summary>
        public static object GetValue(this Method method, ParameterInfo parameterInfo)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterInfo == null)
            {
                throw new ArgumentNullException("parameterInfo");
            }

            var methodParameter = method.GetParameter(parameterInfo);

            if (methodParameter != null)
            {
                return methodParameter.GetFormattedValue();
            }

            var property = method.GetParameterProperty(parameterInfo);

            if (property != null)
            {
                return property.GetFormattedValue();
            }

            return null;
        }

        /// <summary>
        /// Copies a result object into the service object's properties. Null does nothing. A simple
        /// or enum value goes straight into simpleProperty. For a complex object, each readable
        /// valid member is matched to a property through the PropertyInfo name tag.
        /// </summary>
        public static void PopulatePropertyValues(this Method method, IEndpointFormatter endpointFormatter, Property simpleProperty, object instance)
        {
            if (instance == null)
            {
                return;
            }

            var instanceType = instance.GetType();

            if (instanceType.IsSimpleType() || instanceType.IsEnum)
            {
                simpleProperty.Value = instance;
                return;
            }

            foreach (var propertyInfo in instanceType.GetValidProperties(endpointFormatter))
            {
                if (propertyInfo.CanRead == false)
                {
                    continue;
                }

                Property property = method.GetServiceObject().Properties.OfType<Property>().FirstOrDefault(i => i.GetPropertyInfoName() == propertyInfo.Name);

                if (property != null)
                {
                    var propertyValue = propertyInfo.GetValue(instance, null);

                    // Null is assigned directly because the non-null branch needs the value's
                    // runtime type to serialize it.
                    if (propertyValue == null)
                    {
                        property.Value = propertyValue;
                    }
                    else
                    {
                        // Serializes by the runtime type, so a value of a derived type is
                        // serialized as that type rather than as the declared property type.
                        property.Value = propertyValue.GetType().GetSerializedItem(endpointFormatter, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// The private core of the input-property path. It registers the property on the service
        /// object and lists it as an input only once by name, so two parameters that map to the
        /// same property do not create a duplicate input.
        /// </summary>
        private static Property AddInputProperty(this Method method, IEndpointFormatter endpointFormatter, Type type, string name, string displayName)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var serviceObject = method.GetServiceObject();

            if (serviceObject == null)
            {
                throw new NullReferenceException("serviceObject");
            }

            var property = serviceObject.AddProperty(endpointFormatter, type, name, displayName);

            if (property != null && method.InputProperties.Contains(property.Name) == false)
            {
                method.InputProperties.Add(property);
            }

            return property;
        }

        /// <summary>
        /// The private core of the return-property path, which every AddReturnProperty overload
        /// reaches. It requires a formatter and checks ReturnProperties by name, so a property
        /// shared by several result members is listed once.
        /// </summary>
        private static Property AddReturnProperty(this Method method, IEndpointFormatter endpointFormatter, Type type, string name, string displayName)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException("endpointFormatter");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var serviceObject = method.GetServiceObject();

            if (serviceObject == null)
            {
                throw new NullReferenceException("serviceObject");
            }

            var property = serviceObject.AddProperty(endpointFormatter, type, name, displayName);

            if (property != null && method.ReturnProperties.Contains(property.Name) == false)
            {
                method.ReturnProperties.Add(property);
            }

            return property;
        }
    }
}
