/*
 * Marks a service assembly as having handled paging when its service package asks for a page
 * number or a page size above zero.
 */
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class IServiceAssemblyBaseExtensions
    {
        public static void SetHandledPagingFlag(this IServiceAssemblyBase wrapper)
        {
            wrapper.CheckNull(nameof(wrapper));

            // When the package is null, both lifted comparisons are false, so the flag is set to
            // false.
            wrapper.HandledPaging = wrapper.ServicePackage?.PageNumber > 0 || wrapper.ServicePackage?.PageSize > 0;
        }
    }
}
