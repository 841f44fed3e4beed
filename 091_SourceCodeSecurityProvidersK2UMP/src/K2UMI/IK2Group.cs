namespace SourceCode.K2UMI
{
    /// <summary>
    /// A group of a user manager.
    /// </summary>
    public interface IK2Group
    {
        string Name { get; set; }

        string Description { get; set; }
    }
}
