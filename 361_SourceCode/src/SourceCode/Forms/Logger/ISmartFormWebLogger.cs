namespace SourceCode.Forms.Logger
{
    using System;

    /// <summary>
    /// Contract for an io smartform logger implementation.
    /// </summary>
    /// <remarks>
    /// The ipmlementation should depend on configuration.
    /// </remarks>
    internal interface ISmartFormWebLogger
    {
        /// <summary>
        /// Logs the beginning of a form being loaded.
        /// </summary>
        /// <param name="requestedBy">The user id requesting it.</param>
        /// <param name="formId">The form id.</param>
        /// <param name="formName">The form name.</param>
        /// <param name="isSystem">If the form is system form.</param>
        /// <param name="clientOrigin">The client origin.</param>
        /// <returns>An IDisposable instance to take down the form log.</returns>
        FormLoggingScope RequestFormStart(string requestedBy, Guid formId, string formName, bool isSystem, string clientOrigin);

        /// <summary>
        /// Disposes the formscíope to stop the form logging.
        /// </summary>
        /// <param name="scope">The form scope.</param>
        void RequestFormStop(FormLoggingScope scope);

        /// <summary>
        /// Logs the beginning of a view being loaded, as part of the form log.
        /// </summary>
        /// <param name="requestedBy">The user id requesting it.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="viewName">The view name.</param>
        /// <param name="isSystem">If the view is system view.</param>
        /// <param name="clientOrigin">The client origin.</param>
        /// <returns>An IDisposable instance to take down the view log.</returns>
        ViewLoggingScope RequestViewStart(string requestedBy, Guid viewId, string viewName, bool isSystem, string clientOrigin);

        /// <summary>
        /// Disposes the viewscope to stop the view logging.
        /// </summary>
        /// <param name="scope">The view scope.</param>
        void RequestViewStop(ViewLoggingScope scope);
    }
}
