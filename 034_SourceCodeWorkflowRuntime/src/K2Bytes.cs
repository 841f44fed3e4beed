namespace SourceCode.Workflow.Runtime
{
    /// <summary>
    /// Holds no state and has no members beyond the constructor.
    /// </summary>
    public class K2Bytes
    {
        public K2Bytes()
        {
        }
    }
}
