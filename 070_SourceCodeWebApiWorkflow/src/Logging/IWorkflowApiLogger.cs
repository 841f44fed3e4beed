/*
 * Declares the logging contract for the workflow web API. Each traced operation has a Start method
 * that returns a WorkflowApiLoggingScope and a matching Stop method that takes that scope back
 * with the outcome, such as a status code and body, a count or a success flag. Exceptions are
 * recorded on their own, as errors or as warnings.
 */
using System;
using System.Net;

namespace SourceCode.Web.Api.Workflow.Logging {

    public interface IWorkflowApiLogger {

        Guid EnvironmentID { get; }

        #region Controller

        /// <summary>
        /// Pass the returned scope to the paired Stop method. When caller is omitted, the compiler
        /// fills it with the invoking member's name.
        /// </summary>
        WorkflowApiLoggingScope ExecuteRequestStart<T>(string url, string method, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void ExecuteRequestStop(WorkflowApiLoggingScope scope, HttpStatusCode responseCode, string responseBody);
        /// <summary>
        /// The type argument T here corresponds to the Type source parameter of the overload below.
        /// </summary>
        void RecordExceptionInfo<T>(Exception exception);
        /// <summary>
        /// source defaults to null, so an exception can be logged without naming any type.
        /// </summary>
        void RecordExceptionInfo(Exception exception, Type source = null);
        /// <summary>
        /// actionTaken records what was done after the exception, and it is logged as a warning
        /// rather than an error.
        /// </summary>
        void RecordExceptionInfoAsWarning<T>(Exception exception, string actionTaken, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);

        #endregion Controller

        #region Request Data

        WorkflowApiLoggingScope ParseJsonStart<T>(string json, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void ParseJsonStop(WorkflowApiLoggingScope scope);
        WorkflowApiLoggingScope ParseXmlStart<T>(string xml, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void ParseXmlStop(WorkflowApiLoggingScope scope);

        #endregion Request Data

        #region V1 Related

        WorkflowApiLoggingScope CheckAuthStart<T>(string login, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void CheckAuthStop(WorkflowApiLoggingScope scope, bool success, string message);
        WorkflowApiLoggingScope ExecuteSmartObjectStart<T>(string smartObjectName, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void ExecuteSmartObjectStop(WorkflowApiLoggingScope scope, int count);
        WorkflowApiLoggingScope AccessTaskStart<T>(string serialNumber, string action, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void AccessTaskStop(WorkflowApiLoggingScope scope);
        WorkflowApiLoggingScope AccessTaskListStart<T>(string platform, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void AccessTaskListStop(WorkflowApiLoggingScope scope, int count);
        WorkflowApiLoggingScope GetProcessListStart<T>([System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void GetProcessListStop(WorkflowApiLoggingScope scope, int count);
        WorkflowApiLoggingScope CreateProcessInstanceStart<T>(int id, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        /// <summary>
        /// processName and processInstanceID are reported at Stop because they become known only
        /// once the create call has run.
        /// </summary>
        void CreateProcessInstanceStop(WorkflowApiLoggingScope scope, bool success, string processName, int processInstanceID);
        WorkflowApiLoggingScope StartProcessInstanceStart<T>(int id, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        void StartProcessInstanceStop(WorkflowApiLoggingScope scope, bool success);

        #endregion V1 Related

    }

}
