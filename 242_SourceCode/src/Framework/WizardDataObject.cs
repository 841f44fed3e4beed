/*
 * Wraps a caller-supplied dictionary keyed by format name, which wizard definitions inspect
 * through HasData and GetData when asked whether they accept or receive a data object.
 */
namespace SourceCode.Framework
{
    using System.Collections.Generic;
    using System;

    public class WizardDataObject : IDisposable
    {
        #region Fields

        private Dictionary<string, object> _data;

        private bool _isDisposed;

        #endregion

        #region Constructors

        /// <summary>
        /// The dictionary is stored as given, not copied, so Dispose empties the caller's own
        /// instance.
        /// </summary>
        public WizardDataObject(Dictionary<string, object> data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        public bool HasData(string format)
        {
            return _data.ContainsKey(format);
        }

        /// <summary>
        /// Null means either that the format is absent or that null was stored under it; HasData
        /// tells the two apart.
        /// </summary>
        public object GetData(string format)
        {
            if(HasData(format))
                return _data[format];

            return null;
        }

        #endregion

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if(_data != null)
            {
                _data.Clear();
            }

            _data = null;
        }

        public bool IsDisposed => _isDisposed;
    }
}
