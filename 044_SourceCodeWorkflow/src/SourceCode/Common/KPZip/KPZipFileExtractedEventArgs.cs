/*
 * Event data holding one KPZipEntry, fixed at construction, and a Cancel flag that starts false.
 */
using System;

namespace SourceCode.Common.KPZip
{
    internal class KPZipFileExtractedEventArgs : EventArgs
    {
        #region Fields

        private bool cancel = false;
        private KPZipEntry entry;

        #endregion Fields

        #region Contructors

        public KPZipFileExtractedEventArgs(KPZipEntry e)
        {
            entry = e;
        }

        #endregion

        #region Public Members

        public KPZipEntry Entry
        {
            get
            {
                return this.entry;
            }
        }

        /// <summary>
        /// Handlers may set this flag. It is only stored here, and nothing in this class acts on
        /// it.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return this.cancel;
            }
            set
            {
                this.cancel = value;
            }
        }

        #endregion Public Members
    }
}
