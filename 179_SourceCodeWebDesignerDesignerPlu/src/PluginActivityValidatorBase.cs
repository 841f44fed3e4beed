/*
 * Base for activity validators with a synchronous path and an event-driven asynchronous path. By
 * default the synchronous check passes every activity with an empty message. For the asynchronous
 * path, StartAsynchronousValidation only records the activity, and derived code later calls
 * OnAsynchronouseValidationCompleted. That call stores the messages and raises
 * AsynchronousValidationCompleted, and listeners then read AsychronousMessageResult.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public abstract class PluginActivityValidatorBase : IPluginActivityValidator, IDisposable
    {
        #region Members

        private bool _isDisposed = false;
        #endregion Members

        #region Public Methods

        public virtual bool IsActivityValid(Activity activity, out string message)
        {
            // The out parameter must be assigned before returning, so the base sets an empty
            // message alongside its valid result.
            message = string.Empty;
            return true;
        }

        public virtual bool IsAsynchronousValidation
        {
            get
            {
                return _isAsynchronousValidation;
            }
            set
            {
                _isAsynchronousValidation = value;
            }
        }

        public virtual void StartAsynchronousValidation(Activity activity)
        {
            _activity = activity;
        }

        public void OnAsynchronouseValidationCompleted(List<string> messages)
        {
            // A null argument keeps the earlier list. Otherwise the caller's list reference is
            // stored, not copied, so Dispose later empties that same list.
            if (messages != null)
                _asynchronousMessageResult = messages;

            // The event is raised even when messages was null, and handlers run on the thread that
            // made this call.
            if (AsynchronousValidationCompleted != null)
                AsynchronousValidationCompleted(this, EventArgs.Empty);
        }

        public List<string> AsychronousMessageResult
        {
            get { return _asynchronousMessageResult; }
        }

        public event EventHandler AsynchronousValidationCompleted;
        #endregion Public Methods

        public void Dispose()
        {
            this._isDisposed = true;
            _activity = null;
            // After Dispose, AsychronousMessageResult returns null rather than an empty list.
            _asynchronousMessageResult.Clear();
            _asynchronousMessageResult = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// This class never reads or writes ValidationId, so it stays 0 unless a caller sets it.
        /// </summary>
        public int ValidationId { get; set; }

        #region Protected Members
        protected List<string> _asynchronousMessageResult = new List<string>();
        protected Activity _activity;
        protected bool _isAsynchronousValidation = false;
        #endregion
    }
}
