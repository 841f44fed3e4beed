/*
 * Holds one cached object along with the moment its wrapper was built, and answers whether that
 * age is under a given number of minutes. Disposing disposes the held object when it is
 * disposable, then clears it, so Loaded turns false.
 */
using System;
using Microsoft.VisualBasic;
namespace ADUM
{
    class CacheObj : IDisposable
    {
        private DateTime mTime;
        private object mObject;

        public CacheObj() : base()
        {
            disposedValue = false;
            mTime = DateAndTime.Now;
        }

        public bool IsStillValid(int minutes)
        {
            // True only while creation time plus minutes lies after now: with 5 it holds for just
            // under five minutes, while zero or negative minutes give false at once.
            return (System.DateTime.Compare(mTime.AddMinutes((double)minutes), DateAndTime.Now) > 0);
        }

        public bool Loaded
        {
            get
            {
                return Object != null;
            }
        }

        public object Object
        {
            get
            {
                return mObject;
            }
            set
            {
                mObject = value;
            }
        }

        #region " IDisposable Support "
        // To detect redundant calls
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.mObject is System.IDisposable)
                        ((System.IDisposable)this.mObject).Dispose();
                }
                this.mObject = null;
            }
            // Set even on a repeated call, so any later call skips all the work above.
            this.disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
