/*
 * Runs an action on the thread that created this object. It calls the action directly when already
 * on that thread, and otherwise uses a blocking Dispatcher.Invoke.
 */
using System;
using System.Windows.Threading;

namespace SourceCode.Management.Controls
{
    public class CheckingDispatcher
    {
        #region Fields
        private Dispatcher _dispatcher;
        #endregion

        #region Constructors
        public CheckingDispatcher()
        {
            // Captures the dispatcher of the constructing thread, so the object should be built on
            // the UI thread it must marshal to.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }
        #endregion

        #region Public methods
        public void Dispatch(Action action)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }
        #endregion
    }
}
