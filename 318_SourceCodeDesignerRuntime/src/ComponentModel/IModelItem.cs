namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// An item of a designer solution, known by its identifier within the container that holds it.
    /// </summary>
    public interface IModelItem
    {
        string ItemId { get; set; }

        IModelItemContainer Container { get; set; }
    }
}
