/*
 * Turns a display name into a system name, and carries an empty dispose pattern that subclasses
 * can extend through Dispose(bool).
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.Common
{
    class FormatSmartObject:IDisposable
    {
        private bool _isDisposed = false;
        public static string FormatSystemName(string displayname)
        {
            // \W matches any character that is not a letter, digit or underscore, so Order Form-1
            // becomes Order_Form_1. A null name makes Regex.Matches throw ArgumentNullException.
            string pattern = @"\W";
            MatchCollection matches = Regex.Matches(displayname, pattern);

            foreach (Match match in matches)
            {
                displayname = displayname.Replace(match.Value, "_");
            }

            return displayname;
        }

        ~FormatSmartObject()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // The flag makes repeated calls return early.
            if (_isDisposed)
                return;

            Dispose(true);

            // Take yourself off the finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }
}
