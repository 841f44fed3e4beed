using System;
using System.Text.RegularExpressions;
using BO = SourceCode.SmartObjects.Authoring;

namespace SourceCode.Common
{
    /// <summary>
    /// Holds only a static helper; the dispose members manage nothing but the disposed flag.
    /// </summary>
    internal class FormatSmartObject : IDisposable
    {
        #region Private Class Properties

        private bool _isDisposed;

        #endregion
        /// <summary>
        /// Removes any invalid characters from the SmartObject's SystemName to conform to the naming convention.
        /// </summary>
        /// <param name="displayname">The displayname the will be converted to the systemname</param>
        /// <returns>Returns the systemname</returns>
        public static string FormatSystemName(string displayname)
        {
            // Each non-word character, meaning anything other than a letter, digit or underscore,
            // becomes an underscore, for example "Order Line-1" becomes "Order_Line_1". A null
            // argument throws, and an empty string comes back unchanged.
            foreach (Match m in Regex.Matches(displayname, @"\W"))
            {
                // Replace changes every copy of a matched character, so later matches of that same
                // character change nothing more.
                displayname = displayname.Replace(m.Value, "_");
            }
            return displayname;
        }

        #region IDisposable
        /// <summary>
        /// Clean up the destroyed object if the Dispose is not called.
        /// No class members access in here.
        /// </summary>
        ~FormatSmartObject()
        {
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Clean up the disposable objects resources.
        /// </summary>
        public void Dispose()
        {
            // Later calls return at once after the first dispose.
            if (this._isDisposed)
                return;

            //call the real function
            this.Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Clean up the disposable objects resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }


        /// <summary>
        /// Goes TRUE after obj.Dispose() been called. 
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion
    }
}
