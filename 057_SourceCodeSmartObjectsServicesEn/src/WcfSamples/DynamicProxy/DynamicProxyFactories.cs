namespace WcfSamples.DynamicProxy
{
    using System.Collections.Generic;

    /// <summary>
    /// The proxy factories of the process, one per metadata URL.
    /// </summary>
    public static class DynamicProxyFactories
    {
        static readonly Dictionary<string, DynamicProxyFactory> _factories = new Dictionary<string, DynamicProxyFactory>();

        /// <summary>
        /// The factory built for the URL, or null.
        /// </summary>
        public static DynamicProxyFactory GetDynamicProxyFactory(string serviceMetadataUrl)
        {
            lock (_factories)
            {
                _factories.TryGetValue(serviceMetadataUrl, out var factory);
                return factory;
            }
        }

        /// <summary>
        /// Replaces the URL's factory.
        /// </summary>
        public static void Update(string serviceMetadataUrl, DynamicProxyFactory factory)
        {
            lock (_factories)
            {
                _factories[serviceMetadataUrl] = factory;
            }
        }
    }
}
