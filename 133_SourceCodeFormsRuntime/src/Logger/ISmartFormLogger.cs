using System;
namespace SourceCode.Forms.Runtime.Logger
{
    /// <summary>
    /// Kind of item a logging scope covers; Form is 0 and View is 1.
    /// </summary>
    enum LoggingItemType
    {
        Form = 0,
        View = 1,
    }

    /// <summary>
    /// Each Start returns a scope that the caller passes to the matching Stop, so both events share
    /// one activity id.
    /// </summary>
    interface ISmartFormLogger
    {
        /// <summary>
        /// Log start of form execution
        /// </summary>
        FormLoggingScope GetFormStart(int serverId, string requestedBy);

        /// <summary>
        /// Log stop form execution
        /// </summary>
        void GetFormStop(FormLoggingScope scope, Guid formId, string formName, bool isSystem);

        /// <summary>
        /// Log start of view execution
        /// </summary>
        ViewLoggingScope GetViewStart(int serverId, string requestedBy);

        /// <summary>
        /// Log stop view execution
        /// </summary>
        void GetViewStop(ViewLoggingScope scope, Guid viewId, string viewName, bool isSystem);
    }
}
