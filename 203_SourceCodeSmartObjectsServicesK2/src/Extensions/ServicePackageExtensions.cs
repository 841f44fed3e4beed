namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Extensions for the <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServicePackage"/> class.
    /// </summary>
    internal static class ServicePackageExtensions
    {
        /// <summary>
        /// Gets the page index based on the <see cref="ServicePackage.PageNumber"/> and <see cref="ServicePackage.PageSize"/> properties.
        /// </summary>
        /// <param name="servicePackage">The <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServicePackage"/> object.</param>
        /// <returns>PageIndex value</returns>
        internal static int GetPageIndex(this ServicePackage servicePackage)
        {
            servicePackage.ThrowIfNull(nameof(servicePackage));

            // PageNumber is 1-based and the result is a row offset: page 3 with size 20 gives 40.
            // A page number of 0 or less, or a negative size, gives 0.
            return servicePackage.PageNumber > 0
                && servicePackage.PageSize >= 0
                ? (servicePackage.PageNumber - 1) * servicePackage.PageSize
                : 0;
        }
    }
}
