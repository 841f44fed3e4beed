using System.Collections.Generic;
using System;
using System.Windows.Media;

namespace SourceCode.Viewflow.Controls
{
    /// <summary>
    /// An event within an activity. Its instance list starts empty.
    /// </summary>
    public class Event
    {
        public Event()
        {
            this.EventInsts = new List<EventInstance>();
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public TimeSpan ExpectedDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the IPC to be used by the Worklist and Reporting Control.
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Template of the IPC to be used by the Worklist and Reporting Control.
        /// </summary>
        public string Template
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the IPC to be used by Task Viewer
        /// </summary>
        public string ViewType
        {
            get;
            set;
        }

        public ImageSource Icon
        {
            get;
            set;
        }

        public string Website
        {
            get;
            set;
        }

        #region List

        /// <summary>
        /// The setter is public, so callers can replace the whole list.
        /// </summary>
        public List<EventInstance> EventInsts
        {
            get;
            set;
        }
        #endregion

        #region Parents
        /// <summary>
        /// ActivityID and Activity are set separately, and nothing here keeps them in agreement.
        /// </summary>
        public int ActivityID
        {
            get;
            set;
        }

        public Activity Activity
        {
            get;
            set;
        }
        #endregion
    }
}
