namespace SourceCode.Designer.Client.Exceptions.Deployment
{
    /// <summary>
    /// The parts of an exception that a deployment result carries back to the designer.
    /// </summary>
    public interface IDeploymentError
    {
        string Message { get; set; }

        string StackTrace { get; set; }

        string Source { get; set; }

        int HResult { get; set; }
    }
}
