/*
 * Serializes entity resources so that stream-typed properties come out as named stream links
 * rather than inline values. Every other structural property is serialized by the base serializer.
 * For a stream property, a read link is built from the request URI, the entity type name, the
 * entity's key value and the property name. If the key value cannot be read, the link is left
 * null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Security.AntiXss;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Formatter.Serialization;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace SmartObjectService.Web.OData
{
    public class NamedStreamEntityTypeSerializer : ODataResourceSerializer
    {
        #region Constructors and Destructors

        public NamedStreamEntityTypeSerializer(ODataSerializerProvider serializerProvider)
            : base(serializerProvider)
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Override the creation of stream properties so they are written as named stream links.
        /// </summary>
        /// <param name="structuralProperty">The structural property.</param>
        /// <param name="entityInstanceContext">The entity instance context.</param>
        /// <returns></returns>
        public override ODataProperty CreateStructuralProperty(IEdmStructuralProperty structuralProperty, ResourceContext entityInstanceContext)
        {
            ODataProperty odataProperty = null;
            // Stream properties never go to the base serializer. They always get a stream
            // reference value.
            if (structuralProperty.Type.IsStream())
            {
                odataProperty = ToNamedStreamProperty(entityInstanceContext, structuralProperty);
            }
            else
            {
                // A MissingMethodException from the base serializer is swallowed, so that property
                // comes back as null.
                try
                {
                    odataProperty = base.CreateStructuralProperty(structuralProperty, entityInstanceContext);
                }
                catch (MissingMethodException)
                {
                }
            }
            return odataProperty;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generates the link.
        /// </summary>
        /// <param name="entityContext">The entity context.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        private static string GenerateLink(ResourceContext entityContext, string propertyName)
        {
            string returnValue = null;
            // Key() includes inherited key properties, and only the first one is used in the link.
            var primaryKey = ((IEdmEntityType)entityContext.StructuredType).Key().FirstOrDefault();
            object value;
            // Without a value for the key property there is nothing to address, so no link is
            // built.
            if (!entityContext.EdmObject.TryGetPropertyValue(primaryKey.Name, out value))
            {
                return null;
            }
            var uri = entityContext.Url.Request.RequestUri;
            var ub = new UriBuilder(uri.Scheme, uri.Host);
            ub.Port = uri.Port;
            ub.Path = uri.Segments[1] + uri.Segments[2];
            returnValue = ub.ToString() +
                   "resources/" +
                   AntiXssEncoder.UrlEncode(((IEdmEntityType)entityContext.StructuredType).Name) +
                   "(" +
                   AntiXssEncoder.UrlEncode(value.ToString()) +
                   ")/" +
                   AntiXssEncoder.UrlEncode(propertyName);
            
            return returnValue;
        }

        /// <summary>
        /// Converts to namedstreamproperty.
        /// </summary>
        /// <param name="entityContext">The entity context.</param>
        /// <param name="streamProperty">The stream property.</param>
        /// <returns></returns>
        private static ODataProperty ToNamedStreamProperty(ResourceContext entityContext, IEdmStructuralProperty streamProperty)
        {
            ODataProperty returnValue = new ODataProperty();
            returnValue.Name = streamProperty.Name;
            string link = GenerateLink(entityContext, streamProperty.Name);
            // A null link yields a stream reference with no read link rather than an invalid Uri.
            returnValue.Value = new ODataStreamReferenceValue
            {
                ReadLink = link == null ? null : new Uri(link)
            };
            return returnValue;
        }
        #endregion
    }
}
