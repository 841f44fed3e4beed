using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// A runtime service the tests' catalog lists, as a runtime service part lists its own: it
    /// handles the items of one namespace, compares one type, and serves one base type.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("urn:Tests/Items")]
    [HandlesType("Thing", "urn:Tests", HandlesTypeFlags.Compare)]
    public class ItemsRuntimeService : RuntimeServiceBase
    {
        public bool Disposed;

        public override GetItemResult GetItem(GetItemOptions options)
        {
            return new GetItemResult();
        }

        public override FindItemsResult FindItems(QueryItemOptions options)
        {
            return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
        }

        public override IEnumerable<ComplexType> GetBaseTypes()
        {
            yield return new ComplexType("Widget", "urn:Tests");
        }

        protected override void Dispose(bool disposing)
        {
            Disposed = true;
            base.Dispose(disposing);
        }
    }
}
