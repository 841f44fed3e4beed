/*
 * Fluent extension methods that build up a ServiceObject by adding service-level metadata,
 * properties and methods, and that look methods up by name. Each Add method returns the same
 * ServiceObject, so calls can be chained. The AddProperty overloads for definitions and fields
 * turn their input into a Property and pass it to the Property overload, which alone enforces
 * unique display names. AddMethod checks every input and return property name against the object's
 * properties, so properties must be added before the methods that use them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    /// <summary>
    /// Extension to the <see cref="ServiceObject"/> class
    /// </summary>
    public static class ServiceObjectExtensions
    {
        /// <summary>
        /// Adds a collection of ServiceProperties to the <see cref="ServiceObject"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="servicePropertyDefinitions"></param>
        /// <returns></returns>
        public static ServiceObject AddServiceObjectProperties(this ServiceObject serviceObject, IEnumerable<IServicePropertyDefinition> servicePropertyDefinitions)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            // A null collection is treated as empty, so the object comes back unchanged; a null
            // entry inside the collection throws instead.
            foreach (var serviceProperty in servicePropertyDefinitions ?? Enumerable.Empty<IServicePropertyDefinition>())
            {
                if (serviceProperty == null)
                    throw new ArgumentNullException(nameof(serviceProperty));

                // Duplicate service property names are rejected rather than overwritten, and the
                // clashing name is passed as the exception's parameter name.
                if (serviceObject.MetaData.ServiceProperties.Contains(serviceProperty.PropertyName))
                    throw new ArgumentException(Resources.error_ServicePropertyExists, serviceProperty.PropertyName);

                serviceObject.MetaData.ServiceProperties.Add(serviceProperty.PropertyName, serviceProperty.PropertyValue);
            }

            return serviceObject;
        }

        /// <summary>
        /// <para>Adds a property to the service object</para>
        /// You will be able to retrieve the property inside a method
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static ServiceObject AddProperty(this ServiceObject serviceObject, Property property)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            if (property == null)
                throw new ArgumentNullException(nameof(property));

            // A property whose name is already present is skipped silently and keeps its existing
            // metadata, unlike duplicate methods and service properties, which throw.
            if (serviceObject.Properties.Contains(property.Name))
                return serviceObject;

            if (!serviceObject.Properties.Contains(property.Name))
            {
                // Display names must also be unique: a clash is resolved by appending the property
                // name in brackets and then a counter.
                string uniqueName = property.MetaData.DisplayName;
                var existingDisplayName = serviceObject.Properties.Where(f => f.MetaData.DisplayName.Equals(uniqueName, StringComparison.OrdinalIgnoreCase));
                var attempt = 0;
                // Worked example: display name Title with property name Title_1, when Title is
                // taken, first tries 'Title (Title_1)'; if that is taken too, attempt is already
                // 1, so the next try is 'Title (Title_1) 2', then 'Title (Title_1) 3', and so on
                // until no property has that display name.
                while (existingDisplayName.Any())
                {
                    uniqueName = property.MetaData.DisplayName + " (" + property.Name + ")" + (attempt++ > 0 ? " " + attempt.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    // The first check ignores case, while these retries compare with default
                    // string equality.
                    existingDisplayName = serviceObject.Properties.Where(f => f.MetaData.DisplayName.Equals(uniqueName));
                }

                // The caller's Property object is renamed in place before it is added.
                property.MetaData.DisplayName = uniqueName;
            }

            serviceObject.Properties.Create(property);

            return serviceObject;
        }

        /// <summary>
        /// Add Property based on <see cref="IPropertyDefinition"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="propertyDefinition"></param>
        /// <returns></returns>
        public static ServiceObject AddProperty(this ServiceObject serviceObject, IPropertyDefinition propertyDefinition)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            if (propertyDefinition == null)
                throw new ArgumentNullException(nameof(propertyDefinition));

            // The definition is converted through PropertyDefinition.GetProperty and then gets the
            // same duplicate-name and display-name handling as the Property overload.
            return serviceObject.AddProperty(PropertyDefinition.GetProperty(propertyDefinition));
        }

        /// <summary>
        /// Adds property based on a <see cref="ISmoSPField"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public static ServiceObject AddProperty(this ServiceObject serviceObject, ISmoSPField field)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            if (field == null)
                throw new ArgumentNullException(nameof(field));

            // The field builds its own Property, and the same duplicate-name and display-name
            // rules then apply to it.
            return serviceObject.AddProperty(field.GetProperty());
        }

        /// <summary>
        /// Adds a collection of <see cref="Property"/> to a <see cref="ServiceObject"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static ServiceObject AddProperties(this ServiceObject serviceObject, IEnumerable<Property> properties)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            // Null is treated as empty. Each property goes through AddProperty, so duplicate names
            // are skipped and display-name clashes are renamed one by one, in input order.
            foreach (var property in properties ?? Enumerable.Empty<Property>())
            {
                serviceObject.AddProperty(property);
            }

            return serviceObject;
        }

        /// <summary>
        /// Adds a method to the <see cref="ServiceObject"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static ServiceObject AddMethod(this ServiceObject serviceObject, Method method)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            if (method == null)
                throw new ArgumentNullException(nameof(method));

            // Method names must be unique, so a second method with the same name throws instead of
            // replacing the first.
            if (serviceObject.Methods.Contains(method.Name))
                throw new ArgumentException(Resources.error_MethodExists, method.Name);

            // Union merges the input and return names and drops duplicates, so a name used in both
            // lists is checked once.
            var properties = method.InputProperties.Union(method.ReturnProperties);
            foreach (var propertyName in properties)
            {
                // The lookup ignores case, so an input named 'title' is accepted when the object
                // holds 'Title'. Any missing name aborts before the method is created, leaving the
                // object unchanged.
                if (!serviceObject.Properties.Any(property => StringComparer.OrdinalIgnoreCase.Equals(property.Name, propertyName)))
                {
                    throw new KeyNotFoundException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.error_ServicePropertyNotExistInServiceObject,
                        propertyName,
                        method.Name));
                }
            }

            serviceObject.Methods.Create(method);

            return serviceObject;
        }

        /// <summary>
        /// Extension method to Add methods to a <see cref="ServiceObject"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="methods"></param>
        public static void AddMethods(this ServiceObject serviceObject, IEnumerable<Method> methods)
        {
            // Methods are added one at a time, so if one fails, the methods added before it stay
            // on the object.
            foreach (var method in methods)
            {
                serviceObject.AddMethod(method);
            }
        }

        /// <summary>
        /// Gets an existing method from the <see cref="ServiceObject"/>
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static Method GetMethod(this ServiceObject serviceObject, string methodName)
        {
            if (serviceObject == null)
                throw new ArgumentNullException(nameof(serviceObject));

            // An empty name is reported with ArgumentNullException, just like a null one.
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentNullException(nameof(methodName));

            if (serviceObject.Methods.Contains(methodName))
                return serviceObject.Methods[methodName];

            // Unknown names throw KeyNotFoundException instead of returning null, so callers need
            // not null-check the result.
            throw new KeyNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.error_MethodDoesNotExist, methodName));
        }
    }
}
