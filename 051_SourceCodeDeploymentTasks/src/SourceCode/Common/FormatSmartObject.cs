namespace SourceCode.Common
{
    #region Namespaces

    using System;
    using System.Text.RegularExpressions;
    #endregion Namespaces

    /// <summary>
    /// Formats SmartObject names.
    /// </summary>
    internal class FormatSmartObject : IDisposable
    {
        #region Fields (1) 

        private bool _isDisposed;

        #endregion Fields 

        #region Methods (3) 

        #region Public Methods (1) 

        /// <summary>
        /// Formats the name of the system.
        /// </summary>
        /// <param name="displayname">The displayname.</param>
        /// <returns></returns>
        public static string FormatSystemName(string displayname)
        {
            // \W matches anything but letters, digits and underscore. Example: "Sales Order-2"
            // becomes "Sales_Order_2". Repeated matches of the same character just replace again
            // with the same result.
            MatchCollection specialchars = Regex.Matches(displayname, @"\W");

            foreach (Match m in specialchars)
            {
                displayname = displayname.Replace(m.Value, "_");
            }

            return displayname;
        }

        #endregion Public Methods 

        #region Protected Methods (3) 

        /// <summary>
        /// Finalizes an instance of the <see cref="FormatSmartObject"/> class.
        /// </summary>
        ~FormatSmartObject()
        {
            // Finalizer path: Dispose(false) must not touch other managed objects.
            Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Disposes of any managed resources, and suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return early, so Dispose(true) runs at most once.
            if (this._isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Disposes any managed resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Protected Methods 

        #region Properties (1) 

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion Properties 

        #endregion Methods 
    }
}
