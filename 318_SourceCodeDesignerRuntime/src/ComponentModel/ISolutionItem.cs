namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// An item that is told which solution it belongs to when it is added or loaded.
    /// </summary>
    public interface ISolutionItem
    {
        ISolution Solution { get; set; }
    }
}
