namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010
{
    using System;

    /// <summary>
    /// An application domain that is unloaded when disposed, so each shell call runs isolated
    /// from the host and leaves nothing loaded behind.
    /// </summary>
    public sealed class DisposableAppDomain : IDisposable
    {
        private AppDomain _domain;

        public DisposableAppDomain(string friendlyName)
        {
            _domain = AppDomain.CreateDomain(friendlyName, null, AppDomain.CurrentDomain.SetupInformation);
        }

        /// <summary>
        /// Creates the type in this domain and returns its proxy.
        /// </summary>
        public T CreateInstanceAndUnwrap<T>()
        {
            return (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public void Dispose()
        {
            if (_domain != null)
            {
                AppDomain.Unload(_domain);
                _domain = null;
            }
        }
    }
}
