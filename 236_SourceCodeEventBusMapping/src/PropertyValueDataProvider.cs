using SourceCode.Framework.Data;
using SourceCode.EventBus.Common;

namespace SourceCode.EventBus.Mapping
{
    class PropertyValueDataProvider : RuntimeDataProviderBase
    {
        public string PropertyName { get; set; }
        
        /// <summary>
        /// Must equal the identifier in PropertyValueDataResolver, because ResolverId is what pairs
        /// this provider with that resolver.
        /// </summary>
        const string _id = "EBC6C614-8240-4BFD-98D5-0D1B6CB6E1E4";

        public PropertyValueDataProvider()
        { }

        public PropertyValueDataProvider(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// <para>When inherited in a derived class, invokes the OnGetGetRuntimeData method of the providerBase class.</para>
        /// </summary>
        /// <returns>
        /// <para>The XML that defines the data or values that support the Get value.</para>
        /// </returns>
        public override string OnGetGetRuntimeData()
        {
            // The runtime data is the bare property name, which the resolver looks up by
            // reflection on the context.
            return PropertyName;
        }

        /// <summary>
        /// <para>When inherited in a derived class, invokes the OnGetSetRuntimeData method of the providerBase class.</para>
        /// </summary>
        /// <returns>
        /// <para>The XML that defines the data or values that support the Set value.</para>
        /// </returns>
        public override string OnGetSetRuntimeData()
        {
            return PropertyName;
        }

        /// <summary>
        /// <para>Gets the identifier of the resolver.</para>
        /// </summary>
        /// <value>
        /// <para>The resolver identifier.</para>
        /// </value>
        public override string ResolverId
        {
            get { return _id; }
        }
    }
}
