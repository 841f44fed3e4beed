namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// One change the designer queues against a solution.
    /// </summary>
    public interface IInstruction
    {
        void Execute(ISolution solution);
    }
}
