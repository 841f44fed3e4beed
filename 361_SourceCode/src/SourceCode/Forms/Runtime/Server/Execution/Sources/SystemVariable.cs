/*
 * Evaluates system variable sources by key. A key stored in the server data's system variables is
 * returned as stored. Otherwise, keys starting with "error" read from the runtime's most recent
 * Error result, and keys starting with "currentdate" or "currenttime" format the current UTC time.
 * Keys starting with "currentworkflow" are then resolved from a workflow process. During condition
 * evaluation that is the process loaded from the condition's serial number; otherwise it is the
 * execution data's broker process. A missing value at any step gives an empty string.
 */
using System;
using System.Linq;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Runtime.Server.Execution.Results;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class SystemVariable : BaseSource
    {
        internal override string Evaluate()
        {
            string value = string.Empty;
            var key = this.SourceModel.SourceID;
            if (this.ExecutionData.SystemVariables.ContainsKey(key))
            {
                value = this.ExecutionData.SystemVariables[key];
            }
            else if (key.StartsWith("error", StringComparison.InvariantCultureIgnoreCase))
            {
                value = this.GetErrorValue(key);
            }
            else if (key.StartsWith("currentdate", StringComparison.InvariantCultureIgnoreCase) ||
                     key.StartsWith("currenttime", StringComparison.InvariantCultureIgnoreCase))
            {
                // UTC time is used, which matches the Z suffix in the full date-time format below.
                value = this.GetSystemDateTimeValue(key, DateTime.UtcNow);
            }

            // This check sits outside the chain above, so a currentworkflow key replaces even a
            // value found among the stored system variables.
            if (key.StartsWith("currentworkflow", StringComparison.InvariantCultureIgnoreCase))
            {
                value = this.GetWorkflowValue(key);
            }

            return value;
        }

        /// <summary>
        /// The exact key, ignoring case, picks the format. "currenttime" gives hours through
        /// milliseconds, and "currentdate" gives the full date and time with a Z suffix. Any longer
        /// key that only starts with one of these names gets the date alone.
        /// </summary>
        internal string GetSystemDateTimeValue(string key, DateTime date)
        {
            var format = "yyyy-MM-dd";
            switch (key.ToLowerInvariant())
            {
                case "currenttime":
                    format = "HH:mm:ss.fff";
                    break;
                case "currentdate":
                    format = "yyyy-MM-dd HH:mm:ss'Z'";
                    break;
            }

            return date.ToString(format);
        }

        internal string GetErrorValue(string key)
        {
            string value = string.Empty;

            if (this.ExecutionContext.Errors.Count > 0)
            {
                // Takes the latest result whose type is Error. "errortype" and "errordetail"
                // select those fields, and any other error key, such as "error" or "errormessage",
                // returns the message.
                var error = this.ExecutionContext.Errors.LastOrDefault(r => r.ResultType == ResultType.Error) as Results.Error;

                if (error != null)
                {
                    switch (key.ToLowerInvariant())
                    {
                        case "errortype":
                            value = error.Type;
                            break;
                        case "errordetail":
                            value = error.Detail;
                            break;
                        default:
                            value = error.Message;
                            break;
                    }
                }
            }

            return value;
        }

        internal string GetWorkflowValue(string key)
        {
            string value = string.Empty;
            // Condition evaluation needs a process identified by the condition's serial number;
            // every other execution state reads the process data's broker process.
            if (this.ExecutionContext.ExecutionState == SourceCode.Forms.Runtime.Server.ExecutionState.Condition)
            {
                value = this.GetWorkflowValueFromConditionalProcess(key);
            }
            else
            {
                value = this.GetWorkflowValueFromProcess(key, this.ExecutionData.ProcessData.BrokerProcess);
            }

            return value;
        }

        private string GetWorkflowValueFromConditionalProcess(string key)
        {
            string value = string.Empty;
            SourceModel modelSN = this.ExecutionData.ProcessData.ConditionSerialNumber;
            // The serial number model recorded by BaseCondition.Initialize is evaluated like any
            // other source to get the serial number text.
            string resolvedSN = this.ExecutionData.EvaluateSource(modelSN, this.ExecutionContext);

            if (string.IsNullOrEmpty(resolvedSN) == false)
            {
                // The process is loaded only when none is cached or the cached one has a different
                // serial number, so repeated reads for the same serial number reuse the loaded
                // process.
                if (this.ExecutionData.ProcessData.ConditionProcess == null || this.ExecutionData.ProcessData.ConditionProcess.ProcessInstance.SerialNumber.Value != resolvedSN)
                {
                    this.LoadConditionalProcessData(resolvedSN);
                }

                value = this.GetWorkflowValueFromProcess(key, ExecutionData.ProcessData.ConditionProcess);
            }

            return value;
        }

        private void LoadConditionalProcessData(string resolvedSerialNumber)
        {
            // Builds a SetProcess action with the method LoadProcess that maps the serial number
            // onto the process SerialNumber target. The action is run through the context's action
            // resolver, and the caller then reads ProcessData.ConditionProcess.
            ActionModel am = new ActionModel();
            am.Properties.Add("Method", "LoadProcess");
            am.ActionType = SourceCode.Forms.Client.Eventing.ActionType.SetProcess;

            MappingModel mm = new MappingModel()
            {
                Target = { TargetID = "SerialNumber", TargetType = Client.Eventing.MappingTargetType.Process },
                Sources = { new SourceModel(resolvedSerialNumber) }
            };

            am.Parameters.Add(mm);

            var action = this.ExecutionContext.ActionResolver.Resolve(am);
            // If the action cannot be resolved, nothing runs and any earlier condition process
            // stays in place.
            if (action != null)
            {
                action.Initialize(am, this.ExecutionData, ExecutionContext);
                action.Execute();
            }
        }

        private string GetWorkflowValueFromProcess(string key, Runtime.Execution.BrokerProcess process)
        {
            string value = string.Empty;
            if (process != null)
            {
                // Only the destination activity's full name or display name is returned; any other
                // currentworkflow key gives an empty string.
                if (process.ActivityInstanceDestination != null)
                {
                    switch (key.ToLowerInvariant())
                    {
                        case "currentworkflowactivityname":
                            value = process.ActivityInstanceDestination.FullName;
                            break;
                        case "currentworkflowactivitydisplayname":
                            value = process.ActivityInstanceDestination.DisplayName;
                            break;
                    }
                }
            }

            return value;
        }

    }
}
