/*
 * Event data whose IsAlive flag starts as true, so a handler only sets it to mark the session as
 * not alive.
 */
using System;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class SessionAliveEventArgs : EventArgs
    {
        private bool isAlive = true;

        public bool IsAlive
        {
            get { return isAlive; }
            set { isAlive = value; }
        }
    }
}
