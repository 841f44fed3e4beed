/*
 * Produces a name for an item reference property. The interface has no access modifier, so it is
 * internal to its assembly.
 */
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    interface IItemReferenceNameGenerator
    {
        string GetName(ItemReferenceProperty property);
    }
}
