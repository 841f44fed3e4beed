/*
 * Reference item types; the last three members take 3, 4 and 5 implicitly.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum ItemReferenceItemTypes { SmartObjectItem = 1, StaticItem = 2, SmartObjectProperty, ItemReference, SmartObjectPate }
}
