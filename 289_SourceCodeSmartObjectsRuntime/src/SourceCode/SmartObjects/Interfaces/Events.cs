using System;

namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// The events a SmartObject server raises to the event recorders that subscribe to it.
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Raised when a broker package has been executed.
        /// </summary>
        public event EventHandler<ExecuteEventArgs> Execute;

        public void RaiseExecute(ExecuteEventArgs e)
        {
            Execute?.Invoke(this, e);
        }
    }
}
