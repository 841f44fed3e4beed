/*
 * Builds the parameter lists for the service's reporting methods and the base address of the
 * ViewFlow page. GetMethodParameters maps a method name to a fresh MethodParameters collection;
 * each name gets its own name, .NET type, SmartObject type and display label per entry. Both
 * GetViewFlowValue overloads fetch one environment field through the server context's
 * SessionMarshal under the default server session, trim one trailing slash and append the ViewFlow
 * page path. Both read the shared _serverContext field, so it must be set before either is called.
 */
using System;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Service;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using System.Collections.Generic;
using System.IO;
using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        //--- Method Parameters
        private MethodParameters GetMethodParameters(string methodName)
        {
            // A new collection is built on every call, so callers can change the result without
            // affecting later calls; Create adds entries in the order written below.
            MethodParameters retVal = new MethodParameters();
            // Names must match exactly, because C# string switches compare by ordinal and are
            // case-sensitive; any other name falls through to the null return at the end.
            switch (methodName)
            {
                // Six parameters: a process count, the full process name, a date range, a numeric
                // process status and a yes/no flag.
                case "ListProcessActivityInstances":
                    retVal.Create(new MethodParameter("Procs", "System.Int32", SoType.Number, new MetaData("Process Count", "")));
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Proc Full Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ProcStatus", "System.Int32", SoType.Number, new MetaData("Process Status", "")));
                    retVal.Create(new MethodParameter("StartedOnly", "System.bool", SoType.YesNo, new MetaData("Started Only", "")));
                    return retVal;
                // Same six parameters as ListProcessActivityInstances in the same order, with
                // SelectedUser as a text parameter added last.
                case "ListProcessActivityInstancesUser":
                    retVal.Create(new MethodParameter("Procs", "System.Int32", SoType.Number, new MetaData("Process Count", "")));
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Proc Full Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ProcStatus", "System.Int32", SoType.Number, new MetaData("Process Status", "")));
                    retVal.Create(new MethodParameter("StartedOnly", "System.bool", SoType.YesNo, new MetaData("Started Only", "")));
                    retVal.Create(new MethodParameter("SelectedUser", "System.String", SoType.Text, new MetaData("SelectedUser", "")));
                    return retVal;
                // Shares the first five parameters with ListProcessActivityInstances; a numeric
                // EventType takes the place of StartedOnly.
                case "ListProcessGraph":
                    retVal.Create(new MethodParameter("Procs", "System.Int32", SoType.Number, new MetaData("Process Count", "")));
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Proc Full Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ProcStatus", "System.Int32", SoType.Number, new MetaData("Process Status", "")));
                    retVal.Create(new MethodParameter("EventType", "System.Int32", SoType.Number, new MetaData("Event Type", "")));
                    return retVal;
                // No Procs count here; the list starts at FullName, and Period is numeric
                // (Int32/Number).
                case "ListIntervalGraph":
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Proc Full Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ProcStatus", "System.Int32", SoType.Number, new MetaData("Process Status", "")));
                    retVal.Create(new MethodParameter("Period", "System.Int32", SoType.Number, new MetaData("Period", "")));
                    return retVal;
                // Same as ListProcessGraph without the leading Procs parameter, so FullName comes
                // first.
                case "ListActivityGraph":
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Proc Full Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ProcStatus", "System.Int32", SoType.Number, new MetaData("Process Status", "")));
                    retVal.Create(new MethodParameter("EventType", "System.Int32", SoType.Number, new MetaData("Event Type", "")));
                    return retVal;
                // Here Period is text (String/Text), unlike the numeric Period of
                // ListIntervalGraph. The method takes both a FromDate/ToDate range and a
                // FromMonth/FromYear/TotalMonths window, and it identifies the process by separate
                // name and folder instead of a full name.
                case "ListProcessStatisticGraph":
                    retVal.Create(new MethodParameter("ProcName", "System.String", SoType.Text, new MetaData("Process Name", "")));
                    retVal.Create(new MethodParameter("ProcFolder", "System.String", SoType.Text, new MetaData("Process Folder", "")));
                    retVal.Create(new MethodParameter("Period", "System.String", SoType.Text, new MetaData("Period", "")));
                    retVal.Create(new MethodParameter("ValueType", "System.Int32", SoType.Number, new MetaData("Value Type", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("FromMonth", "System.Int32", SoType.Number, new MetaData("From Month", "")));
                    retVal.Create(new MethodParameter("FromYear", "System.Int32", SoType.Number, new MetaData("From Year", "")));
                    retVal.Create(new MethodParameter("TotalMonths", "System.Int32", SoType.Number, new MetaData("Total Months", "")));
                    return retVal;
                // The process is named by ProcessFullName, not FullName, and Version is passed as
                // text; status is filtered by activity rather than by process.
                case "ListActivityStatisticsGraph":
                    retVal.Create(new MethodParameter("ProcessFullName", "System.String", SoType.Text, new MetaData("Process Full Name", "")));
                    retVal.Create(new MethodParameter("Version", "System.String", SoType.Text, new MetaData("Version", "")));
                    retVal.Create(new MethodParameter("ValueType", "System.Int32", SoType.Number, new MetaData("Value Type", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ActivityStatus", "System.Int32", SoType.Number, new MetaData("Activity Status", "")));
                    retVal.Create(new MethodParameter("EventType", "System.Int32", SoType.Number, new MetaData("Event Type", "")));
                    return retVal;
                // The process is identified by name and folder plus an activity name, with a date
                // range and a numeric ValueType.
                case "ListUserPerformanceGraph":
                    retVal.Create(new MethodParameter("ProcName", "System.String", SoType.Text, new MetaData("Process Name", "")));
                    retVal.Create(new MethodParameter("ProcFolder", "System.String", SoType.Text, new MetaData("Process Folder", "")));
                    retVal.Create(new MethodParameter("ActName", "System.String", SoType.Text, new MetaData("Activity Name", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ValueType", "System.Int32", SoType.Number, new MetaData("Value Type", "")));
                    return retVal;
                // EventType and Status are text here, although EventType is numeric in
                // ListProcessGraph, ListActivityGraph and ListActivityStatisticsGraph; anything
                // that reads these values must use the matching type for each method.
                case "ListProcessInformation":
                    retVal.Create(new MethodParameter("Procs", "System.Int32", SoType.Number, new MetaData("Process Count", "")));
                    retVal.Create(new MethodParameter("FullName", "System.String", SoType.Text, new MetaData("Process Full Name", "")));
                    retVal.Create(new MethodParameter("EventType", "System.String", SoType.Text, new MetaData("Event Type", "")));
                    retVal.Create(new MethodParameter("FromDate", "System.DateTime", SoType.DateTime, new MetaData("From Date", "")));
                    retVal.Create(new MethodParameter("ToDate", "System.DateTime", SoType.DateTime, new MetaData("To Date", "")));
                    retVal.Create(new MethodParameter("ValueType", "System.Int32", SoType.Number, new MetaData("Value Type", "")));
                    retVal.Create(new MethodParameter("Status", "System.String", SoType.Text, new MetaData("Status", "")));
                    return retVal;
                // Takes only a numeric ProcSetID.
                case "ListProcessVersionCount":
                    retVal.Create(new MethodParameter("ProcSetID", "System.Int32", SoType.Number, new MetaData("ProcSet ID", "")));
                    return retVal;
            }

            // Reached only for names not listed above, so callers must check for null before using
            // the result.
            return null;
        }

        //--- Views Flow
        private string GetViewFlowValue(int procInstId)
        {
            // The service and operation names are passed as strings to SessionMarshal, which
            // resolves the hosted server and method at run time.
            string service = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";
            string operation = "GetDefaultEnvironmentFieldData";
            // One fixed identifier string is the only argument to the operation.
            object[] parameters = { "4CF1378B-533D-488F-B9F2-D72EA578EEA9" };
            string strURL = string.Empty;
            // The result is cast straight to string, so a non-string return throws
            // InvalidCastException, and a null return would throw at the EndsWith call below.
            strURL = (string)_serverContext.SessionMarshal(service, operation, parameters, _serverContext.GetSecurityManagerContext().GetDefaultServerSession());

            // Remove trailing '/' if exists
            if (strURL.EndsWith("/"))
                strURL = strURL.Remove(strURL.Length - 1);

            // Only one slash is trimmed; a returned "X/" becomes "X", and procInstId 42 gives
            // "X/ViewFlow/ViewFlow.aspx?ProcessID=42". A value ending in "//" keeps one slash.
            return strURL + "/ViewFlow/ViewFlow.aspx?ProcessID=" + procInstId;
        }
        /// <summary>
        /// Performs the same lookup and trimming as the private overload but returns the address
        /// with no process ID, so a caller can fetch it once and append IDs itself.
        /// </summary>
        internal string GetViewFlowValue()
        {
            // Same hosted service and operation as the private overload, so both return the same
            // base address.
            string service = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";
            string operation = "GetDefaultEnvironmentFieldData";
            object[] parameters = { "4CF1378B-533D-488F-B9F2-D72EA578EEA9" };
            string strURL = string.Empty;
            // Runs under the default server session from the security manager context, as the
            // private overload does.
            strURL = (string)_serverContext.SessionMarshal(service, operation, parameters, _serverContext.GetSecurityManagerContext().GetDefaultServerSession());

            // Remove trailing '/'
            if (strURL.EndsWith("/"))
                strURL = strURL.Remove(strURL.Length - 1);

            // The returned string ends with "ProcessID=", so the caller must append the process
            // instance ID, for example + 42, to get a complete address.
            return strURL + "/ViewFlow/ViewFlow.aspx?ProcessID=";
        }
    }
}
