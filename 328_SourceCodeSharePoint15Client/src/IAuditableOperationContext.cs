/*
 * Declares a context interface that exposes only a logger for operations.
 */
namespace SourceCode.SharePoint15.Client
{
    #region SourceCode.SharePoint15.Client.Interface.IAuditableOperationContext

    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.Logging;

    public interface IAuditableOperationContext
    {
        /// <summary>
        /// Read-only, so implementers supply it.
        /// </summary>
        SourceCode.Logging.ILogger Logger { get; }
    }

    #endregion
}
