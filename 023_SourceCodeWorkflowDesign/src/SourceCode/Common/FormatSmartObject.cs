using System;
using System.Text.RegularExpressions;

namespace SourceCode.Common
{
	/// <summary>
    /// Utility class for creating and formatting smartobject properties and methods
	/// </summary>
	internal class FormatSmartObject : IDisposable
    {
        #region Members

        private bool _isDisposed;
        #endregion

        #region Static methods

        /// <summary>
        /// Replace a character by an underscore
        /// </summary>
        /// <param name="displayname">Display name</param>
        /// <returns>System name</returns>
        public static string FormatSystemName(string displayname)
        {
            // \W matches any character that is not a letter, digit or underscore, so "Order
            // Date-1" becomes "Order_Date_1".
            Regex nonChar = new Regex(@"\W");

            MatchCollection matches = nonChar.Matches(displayname);
            foreach (Match matchedText in matches)
            {
                // Replace swaps every occurrence of the matched character at once; repeated
                // matches of the same character do no further work.
                displayname = displayname.Replace(matchedText.Value, "_");
            }
            return displayname;
        }
        #endregion

        #region Disposable methods
        /// <summary>
        /// Free the managed objects
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Free the managed and unmanaged resources
        /// </summary>
        ~FormatSmartObject()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Free the managed and unmanaged resources
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are ignored, so Dispose(true) runs at most once.
            if (_isDisposed) return;

            Dispose(true);

            // The finalizer is skipped after explicit disposal, since the work has been done.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        #endregion
    }
}
