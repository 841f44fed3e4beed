namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider
{
    /// <summary>
    /// Contract of the object model's AssetItem.
    /// </summary>
    public interface IAssetItem
    {
    }
}
