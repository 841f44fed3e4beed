/*
 * Exposes an item-reference switch and a reference name on event items.
 */
namespace SourceCode.Workflow.Design.Common.ItemReferences
{
    public interface IFromReferenceEventItem
    {
        bool UseItemReference { get; set; }

        string ItemReferenceName { get; set; }
    }
}
