/*
 * Holds one workflow activity for display: its identity and names, layout values (X, Y,
 * Coordinates), start and open flags, the owning Process, its events, and the instances it has
 * run. RunningTime is not stored; it adds up the RunningTime of every ActivityInstance in
 * ActInstances, so it follows each instance's own status rules. Percent and SkewedRunningTime are
 * the only properties that raise PropertyChanged, so only they refresh bindings when changed after
 * binding; all others are plain automatic properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;

namespace SourceCode.Viewflow.Controls
{
    public class Activity : INotifyPropertyChanged
    {
        /// <summary>
        /// ActInstances starts empty so RunningTime gives TimeSpan.Zero until instances are added.
        /// </summary>
        public Activity()
        {
            ActInstances = new List<ActivityInstance>();
        }

        public int ID
        {
            get;
            set;
        }

        public Guid Guid
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public TimeSpan RunningTime
        {
            get
            {
                // Ticks are summed because LINQ Sum has no TimeSpan overload; instances of 2 and 3
                // minutes give 5 minutes. The value is recomputed on each read, and instances
                // still running measure up to DateTime.Now, so it grows between reads.
                return TimeSpan.FromTicks(ActInstances.Sum(s => s.RunningTime.Ticks));
            }
        }

        /// <summary>
        /// Backing value for Percent; it is set from outside and never computed here.
        /// </summary>
        private double _percent;
        public double Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                OnPropertyChanged("Percent");
            }
        }

        /// <summary>
        /// The tick count as a double, for bindings that need a number; one second reads as
        /// 10,000,000.
        /// </summary>
        public double RunningTimeAsTicks
        {
            get
            {
                return RunningTime.Ticks;
            }
        }

        /// <summary>
        /// Backing value for SkewedRunningTime; the setter raises the change notification.
        /// </summary>
        private double _skewedRunningTime;
        public double SkewedRunningTime
        {
            get
            {
                return _skewedRunningTime;
            }
            set
            {
                _skewedRunningTime = value;
                OnPropertyChanged("SkewedRunningTime");
            }
        }

        public TimeSpan ExpectedDuration
        {
            get;
            set;
        }

        public bool IsStart
        {
            get;
            set;
        }

        public bool IsOpen
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public string Template
        {
            get;
            set;
        }

        public List<ActivityInstance> ActInstances
        {
            get;
            set;
        }

        public string ViewType
        {
            get;
            set;
        }

        public string Coordinates
        {
            get;
            set;
        }

        public ImageSource Icon
        {
            get;
            set;
        }

        public double X
        {
            get;
            set;
        }

        public double Y
        {
            get;
            set;
        }

        public bool Maximized
        {
            get;
            set;
        }

        public Process Proc
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public List<Event> Events
        {
            get;
            set;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is raised only when a handler is attached; the name passed must
            // match the property name exactly, or bound views will not refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
