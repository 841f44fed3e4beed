using System;

namespace SourceCode.PdfConverter.Api.NetworkSecurity
{
    /// <summary>
    /// Network security filter provider interface
    /// </summary>
    public interface INetworkSecurityFilterProvider : IDisposable
    {
        /// <summary>
        /// Determines if a URL is allowed to be accessed by a rendering browser
        /// </summary>
        /// <param name="url">URL requested by the rendering browser</param>
        /// <returns>Result of the network security filter</returns>
        NetworkSecurityFilterResult IsRequestUrlAllowed(string url);
    }
}
