/*
 * Collects MSBuild error events into one text buffer. Initialize subscribes to the event source's
 * ErrorRaised event, each error appends a formatted line to RaisedError, and Shutdown
 * unsubscribes. Shutdown uses the stored source, so Initialize must have run before it.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace SourceCode.DeploymentTasks.Deployment.FormsGenerationClientEvent
{
    public class CustomEngineLogger : Logger
    {
        private IEventSource _eventSource;
        private string _raisedError;
        
        public CustomEngineLogger()
        {
            // RaisedError stays empty while no error event has fired.
            RaisedError = String.Empty;
        }

        public override void Initialize(IEventSource eventSource)
        {
            _eventSource = eventSource;
            // Only error events are collected.
            _eventSource.ErrorRaised += new BuildErrorEventHandler(eventSource_ErrorRaised);
        }

        void eventSource_ErrorRaised(object sender, BuildErrorEventArgs e)
        {
            string formattedMessage = String.Format("Logger Error: {0}({1},{2},{3}): ", e.File, e.LineNumber,e.ColumnNumber, e.Message);
            // Each error adds one line, and earlier lines are kept in arrival order.
            RaisedError = RaisedError + formattedMessage + Environment.NewLine;
        }
                
        public override void Shutdown()
        {
            _eventSource.ErrorRaised -= eventSource_ErrorRaised;
            _eventSource = null;
            base.Shutdown();
        }

        public string RaisedError
        {
            get
            {
                return _raisedError;
            }
            set
            {
                _raisedError = value;
            }
        }

    }
}
