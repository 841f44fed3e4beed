namespace SourceCode.Install.Windows
{
    /// <summary>
    /// The action IISController.ExecuteIIS performs on the IIS service.
    /// </summary>
    public enum IISAction
    {
        Reset,
        Start,
        Stop
    }
}
