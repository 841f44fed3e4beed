namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider
{
    /// <summary>
    /// Contract of the object model's ItemBase, an item of an item provider with child items of its own kind.
    /// </summary>
    public interface IItemBase<IItemImplementation, IItemTypeEnum>
    {
    }
}
