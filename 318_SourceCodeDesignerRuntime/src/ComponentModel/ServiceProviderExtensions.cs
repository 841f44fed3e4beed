using System;

namespace SourceCode.Designer.ComponentModel
{
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// The service of type T, or an InvalidOperationException when the provider has none.
        /// </summary>
        public static T GetRequiredService<T>(this IServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            object service = provider.GetService(typeof(T));
            if (service == null)
                throw new InvalidOperationException(string.Format("No service of type {0} is available.", typeof(T)));

            return (T)service;
        }
    }
}
