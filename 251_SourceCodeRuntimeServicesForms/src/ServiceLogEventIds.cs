namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Log message ids of the forms runtime services.
    /// </summary>
    internal static class ServiceLogEventIds
    {
        /// <summary>
        /// A deployment that failed after its item validated; the generic exception message id,
        /// as <see cref="Extensions.LogExceptionInfo(SourceCode.Logging.ILogger, System.Exception)"/> logs it.
        /// </summary>
        internal const int ServiceDeploymentError = 1;
    }
}
