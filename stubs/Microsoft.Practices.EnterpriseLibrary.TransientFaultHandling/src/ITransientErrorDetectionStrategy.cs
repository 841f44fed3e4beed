// Stand-in for the Enterprise Library transient fault handling block (not served here): see the project file.
namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Tells whether a failure is worth another try.
    /// </summary>
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(System.Exception ex);
    }
}
