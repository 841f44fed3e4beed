/*
 * Serializer provider that hands every entity type to the named-stream serializer and leaves all
 * other EDM types to the default provider.
 */
using Microsoft.OData.Edm;
using System;
using System.Web;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Formatter.Serialization;

namespace SmartObjectService.Web.OData
{
    public  class NamedStreamPropertiesSerializerProvider : DefaultODataSerializerProvider
    {
        #region Fields

        private readonly NamedStreamEntityTypeSerializer _customEntityTypeSerializer;
        private readonly IServiceProvider _rootContainer;
        #endregion

        #region Constructors and Destructors

        public NamedStreamPropertiesSerializerProvider(IServiceProvider rootContainer) : base(rootContainer)
        {
            _rootContainer = rootContainer;
            // The serializer is built once and given this provider, so the serializers it needs
            // for nested values are resolved through the same provider.
            _customEntityTypeSerializer = new NamedStreamEntityTypeSerializer(this);
        }

        #endregion

        #region Public Methods
        public override ODataEdmTypeSerializer GetEdmTypeSerializer(IEdmTypeReference edmType)
        {
            // Every entity type reference gets the same shared serializer instance.
            if (edmType.IsEntity())
            {
                return _customEntityTypeSerializer;
            }
            return base.GetEdmTypeSerializer(edmType);
        }
        #endregion
    }
}
