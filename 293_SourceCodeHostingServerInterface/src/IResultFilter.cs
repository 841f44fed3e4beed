/*
 * Declares a filter, set up with service marshalling, that filters one cached identity or a
 * collection of them.
 */
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface IResultFilter
    {
        void Initialize(IServiceMarshalling serviceMarshal);
        ICollection<ICachedIdentity> ApplyFilter(ICollection<ICachedIdentity> result);
        ICachedIdentity ApplyFilter(ICachedIdentity result);
    }
}
