/*
 * Holds a single item type, smartObjectItem, which is explicitly numbered 1.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum ItemReferenceItemTypes
    {
        smartObjectItem = 1
     }
}
