/*
 * Base for process validators that mirrors the activity validator, adding XML data alongside the
 * Process. The default synchronous check passes every process with an empty message. For the
 * asynchronous path, StartAsynchronousValidation records the process and XML, and derived code
 * calls OnAsynchronouseValidationCompleted with its messages. That call stores them and raises
 * AsynchronousValidationCompleted for listeners to read AsychronousMessageResult. Dispose releases
 * the stored state and the message list.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public abstract class PluginProcessValidatorBase : IPluginProcessValidator, IDisposable
    {
        #region Fields

        private bool _isDisposed = false;
        #endregion Fields

        #region Protected Members
        protected bool _isAsynchronousValidation = false;
        protected Process _process;
        protected string _xmlData;
        #endregion Protected Members

        #region Events

        public event EventHandler AsynchronousValidationCompleted;

        #endregion Events

        #region Public methods

        public virtual bool IsProcessValid(Process process, string xmlData, out string message)
        {
            // The out string must be assigned, so an empty message goes with the always-true base
            // result.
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

        public virtual void StartAsynchronousValidation(Process process, string xmlData)
        {
            // Only records the inputs for derived code. No validation runs here and the completion
            // event is not raised.
            _process = process;
            _xmlData = xmlData;
        }

        public void OnAsynchronouseValidationCompleted(List<string> messages)
        {
            // Null leaves the current list in place. Otherwise the given list's reference replaces
            // it, so a later Dispose clears the caller's list.
            if (messages != null)
            {
                _asynchronousMessageResult = messages;
            }

            // The event fires regardless of whether messages was null.
            if (AsynchronousValidationCompleted != null)
                AsynchronousValidationCompleted(this, EventArgs.Empty);
        }

        public List<string> AsychronousMessageResult
        {
            get { return _asynchronousMessageResult; }
        }

        public virtual void Dispose()
        {
            this._isDisposed = true;
            _process = null;
            // Unlike the list, _xmlData is reset to an empty string rather than null.
            // AsychronousMessageResult returns null after this.
            _xmlData = string.Empty;
            _asynchronousMessageResult.Clear();
            _asynchronousMessageResult = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Not used anywhere in this class. It defaults to 0.
        /// </summary>
        public int ValidationId { get; set; }
        #endregion Public methods

        protected List<string> _asynchronousMessageResult = new List<string>();



    }
}
