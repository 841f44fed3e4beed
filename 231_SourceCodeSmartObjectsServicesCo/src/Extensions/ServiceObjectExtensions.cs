/*
 * Adds properties built from an XML property's schema to a service object. It also finds or
 * creates the serialization property of a given kind, which is identified by metadata rather than
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class ServiceObjectExtensions
    {

        /// <summary>
        /// The element properties are built once into an array, and all of them are returned. That
        /// includes properties not added because one of the same name already existed, and the
        /// returned instances are not the ones held in the collection.
        /// </summary>
        public static IEnumerable<Property> AddElementProperties(this ServiceObject serviceObject, XmlProperty xmlProperty)
        {
            Property[] properties = xmlProperty.GetElementProperties().ToArray();

            foreach (var property in properties)
            {
                if (!serviceObject.Properties.Contains(property.Name))
                    serviceObject.Properties.Add(property);
            }

            return properties;
        }

        /// <summary>
        /// Creates a property only when none of this serialization type exists; an existing match
        /// is returned unchanged.
        /// </summary>
        public static Property AddSerializationProperty(this ServiceObject serviceObject, SerializationPropertyType serializationPropertyType, XmlProperty xmlProperty)
        {
            Property property = serviceObject.GetSerializationProperty(serializationPropertyType);
            if (property == null)
            {
                property = xmlProperty.ConvertToProperty(serializationPropertyType);
                serviceObject.Properties.Add(property);
            }
            return property;
        }

        public static Property GetSerializationProperty(this ServiceObject serviceObject, SerializationPropertyType serializationPropertyType)
        {
            return 
                serviceObject.Properties
                .OfType<Property>()
                .Where(i => i.MetaData.GetSerializationPropertyType() == serializationPropertyType)
                .FirstOrDefault();
        }

        public static ServiceInstance GetServiceInstance(this ServiceObject serviceObject)
        {
            return serviceObject.Parent.Parent;
        }

    }
}
