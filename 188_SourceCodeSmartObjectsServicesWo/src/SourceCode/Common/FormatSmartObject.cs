/*
 * Turns a display name into a system name by replacing each non-word character with an underscore,
 * and carries a dispose pattern whose overridable Dispose(bool) hook is empty.
 */
using System;
using System.Text.RegularExpressions;

namespace SourceCode.Common
{
    /// <summary>
    /// This class formats a SmartObject.
    /// </summary>
    internal class FormatSmartObject : IDisposable
    {
        private bool _isDisposed;
        public static string FormatSystemName(string displayname)
        {
            // Each \W match, meaning anything but a letter, digit or underscore, is replaced
            // everywhere it occurs: "Order Item-2" becomes "Order_Item_2".
            foreach (Match r in Regex.Matches(displayname, @"\W"))
                displayname = displayname.Replace(r.Value, @"_");
            return displayname;
        }

        #region IDisposable Members

 
        ~FormatSmartObject()
        {
            Dispose(false);
            _isDisposed = true;
        }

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

        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
  
}
