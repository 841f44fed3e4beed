namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    /// <summary>
    /// The broker on which a method can be called
    /// </summary>
    public enum BrokerType
    {
        /// <summary> Workspace </summary>
        Workspace,
        /// <summary> Management </summary>
        Management
    }
}
