/*
 * Models one run of an Activity: its dates, status, outcome, data items and participants, and a
 * link back to the parent Activity. RunningTime uses EndDate only for status 3 or 4 and otherwise
 * measures up to the current time. Refresh asks each Data item to load its icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Viewflow.Controls
{
    public class ActivityInstance
    {
        /// <summary>
        /// Both collections are created here, and their private setters mean they are never
        /// replaced; HasData and HasParticipants stay null until set.
        /// </summary>
        public ActivityInstance()
        {
            ActInsData = new ObservableCollection<Data>();
            Participants = new List<Participant>();
        }

        public void Refresh()
        {
            foreach (Data data in ActInsData)
            {
                // SetImage sets an icon only for DataField and XmlField items.
                data.SetImage();
            }
        }

        public int ID
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public TimeSpan RunningTime
        {
            get
            {
                long ticks;

                // With Status 4, a start at 10:00 and an end at 10:30, the result is 30 minutes.
                // With Status 2, or with EndDate left at MinValue, the result is the time from
                // StartDate to now.
                if (EndDate == DateTime.MinValue ||
                    Status < 3 ||
                    Status > 4)
                {
                    ticks = DateTime.Now.Subtract(StartDate).Ticks;
                }
                else
                {
                    ticks = EndDate.Subtract(StartDate).Ticks;
                }

                return TimeSpan.FromTicks(ticks);
            }
        }

        public string Outcome
        {
            get;
            set;
        }

        #region Observable Collections
        public ObservableCollection<Data> ActInsData
        {
            get;
            private set;
        }

        public bool? HasData
        {
            get;
            set;
        }
        #endregion

        #region List
        public List<Participant> Participants
        {
            get;
            private set;
        }

        public bool? HasParticipants
        {
            get;
            set;
        }
        #endregion

        #region Parent
        public Activity Activity
        {
            get;
            set;
        }
        #endregion
    }
}
