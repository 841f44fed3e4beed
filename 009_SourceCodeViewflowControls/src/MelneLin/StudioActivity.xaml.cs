/*
 * Draws one process activity as a box whose gradient follows Status, whose error marker follows
 * EventInError and whose instance count comes from the bound Activity. Callers fill EventList;
 * ShowEvents then puts those tiles in the strip under the name, and HideEvents collapses the
 * strip, each setting Max. Lines are handled in two steps. CalculateAttachedLines first picks the
 * lines whose start or end ID equals ID. Only after that can AdjustForActivityStrip move their
 * bottom ends down by the strip height and have each line recompute its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceCode.Viewflow.Controls.MelneLin
{
    /// <summary>
    /// An activity of a process drawn in the studio (the process view). Its place and size come
    /// from the layout's "x,y,width,height" coordinates; it holds its events, shows them in a strip
    /// when maximized, and knows the lines that leave or enter it.
    /// </summary>
    public partial class StudioActivity : UserControl
    {
        /// <summary>The height of the open activity strip, taken off the stored height.</summary>
        private const double ActivityStripHeight = 22;

        /// <summary>
        /// This is the same list EventList hands out, so callers add tiles to it directly, and
        /// ShowEvents copies it into the panel each time the strip opens.
        /// </summary>
        private readonly List<StudioEvent> _eventList = new List<StudioEvent>();
        /// <summary>
        /// Each CalculateAttachedLines call replaces this list rather than adding to it. It is
        /// empty until the first call, so AdjustForActivityStrip moves nothing before then.
        /// </summary>
        private List<StudioLine> _attachedLines = new List<StudioLine>();

        public StudioActivity()
        {
            InitializeComponent();
            // The XAML binds IconURL and DisplayName without a source.
            DataContext = this;
        }

        #region Dependency Properties

        public static readonly DependencyProperty ActivityProperty =
            DependencyProperty.Register("Activity", typeof(Activity), typeof(StudioActivity), new PropertyMetadata(ActivityChanged));

        public static readonly DependencyProperty ProcessProperty =
            DependencyProperty.Register("Process", typeof(Process), typeof(StudioActivity), null);

        /// <summary>
        /// Changing Status repaints the gradient through StatusChanged. The callback runs only when
        /// the value changes, so the default 0 never triggers it and the XAML colours stay until
        /// some other value is set.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(int), typeof(StudioActivity), new PropertyMetadata(StatusChanged));

        /// <summary>
        /// EventInError likewise drives ErrorMarker only on a change, so the marker keeps its XAML
        /// visibility while the value stays false.
        /// </summary>
        public static readonly DependencyProperty EventInErrorProperty =
            DependencyProperty.Register("EventInError", typeof(bool), typeof(StudioActivity), new PropertyMetadata(EventInErrorChanged));

        public static readonly DependencyProperty IconURLProperty =
            DependencyProperty.Register("IconURL", typeof(ImageSource), typeof(StudioActivity), null);

        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(StudioActivity), null);

        public Activity Activity
        {
            get { return (Activity)GetValue(ActivityProperty); }
            set { SetValue(ActivityProperty, value); }
        }

        public Process Process
        {
            get { return (Process)GetValue(ProcessProperty); }
            set { SetValue(ProcessProperty, value); }
        }

        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public bool EventInError
        {
            get { return (bool)GetValue(EventInErrorProperty); }
            set { SetValue(EventInErrorProperty, value); }
        }

        public ImageSource IconURL
        {
            get { return (ImageSource)GetValue(IconURLProperty); }
            set { SetValue(IconURLProperty, value); }
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        /// <summary>
        /// A new activity brings its instance count and its events' statuses.
        /// </summary>
        private static void ActivityChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioActivity control = dobj as StudioActivity;
            Activity activity = e.NewValue as Activity;
            // A null new Activity, or one whose ActInstances is null, leaves the previous count
            // text in place.
            if (control != null && activity != null && activity.ActInstances != null)
                control.InstanceCount.Text = activity.ActInstances.Count.ToString();
        }

        private static void StatusChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioActivity control = dobj as StudioActivity;
            if (control != null)
                control.ChangeColor();
        }

        private static void EventInErrorChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioActivity control = dobj as StudioActivity;
            if (control != null)
                control.ErrorMarker.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Properties

        public List<StudioEvent> EventList
        {
            get { return _eventList; }
        }

        public bool IsStart { get; set; }

        /// <summary>The activity's GUID in braces, as lines name their start and end activities.</summary>
        public string ID { get; set; }

        public string ActivityName { get; set; }

        public string Description { get; set; }

        public string Website { get; set; }

        /// <summary>"x,y,width,height" as the layout gives them.</summary>
        public string Coordinates { get; set; }

        /// <summary>
        /// Only callers set this flag; ShowEvents and HideEvents change Max, not this.
        /// </summary>
        public bool IsActivityStripOpen { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double ActivityWidth
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        /// <summary>
        /// The result is the name area height plus the strip's ActualHeight when the strip is
        /// visible. ActualHeight comes from the last layout pass, so right after ShowEvents it can
        /// still read 0. Example: a name area of 40 and a laid-out strip of 66 give 106, and a
        /// collapsed strip gives 40.
        /// </summary>
        public double ActivityHeight
        {
            get { return NameArea.Height + (EventsPanel.Visibility == Visibility.Visible ? EventsPanel.ActualHeight : 0); }
        }

        public bool Max { get; set; }

        public string Type { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Negative heights are clamped, so -5 sets the name area to 0.
        /// </summary>
        public void SetNameAreaHeight(double height)
        {
            NameArea.Height = Math.Max(0, height);
        }

        /// <summary>Opens the strip of events below the name.</summary>
        public void ShowEvents(bool animate)
        {
            // Clearing first detaches the tiles added by an earlier call, so opening the strip
            // again does not add the same element to the panel twice.
            EventsPanel.Children.Clear();
            foreach (StudioEvent studioEvent in _eventList)
                EventsPanel.Children.Add(studioEvent);
            EventsPanel.Visibility = Visibility.Visible;
            Max = true;
        }

        /// <summary>Closes the strip of events.</summary>
        public void HideEvents(bool animate)
        {
            // The tiles stay in the panel while it is hidden; only the next ShowEvents rebuilds
            // them.
            EventsPanel.Visibility = Visibility.Collapsed;
            Max = false;
        }

        /// <summary>The start activity shows only its icon, with no name area text or events.</summary>
        public void AdjustStartActivity()
        {
            // This collapses the panel without changing Max, and a later ShowEvents makes the
            // strip visible again.
            ActivityNameText.Visibility = Visibility.Collapsed;
            InstanceCount.Visibility = Visibility.Collapsed;
            EventsPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>Keeps the lines that start or end at this activity.</summary>
        public void CalculateAttachedLines(List<StudioLine> lines)
        {
            // IDs are compared by string equality, so both sides must have the same form, braces
            // included. A null list throws from Where.
            _attachedLines = lines.Where(l => l.StartActivityID == ID || l.EndActivityID == ID).ToList();
        }

        /// <summary>
        /// The open strip hangs below the stored height: lines that leave or enter at the bottom
        /// move down by the strip's height.
        /// </summary>
        public void AdjustForActivityStrip()
        {
            // Each call adds another 22 to the stored coordinates, so calling it twice for one
            // opening moves the ends by 44.
            foreach (StudioLine line in _attachedLines)
            {
                // Lines with no coordinates, or with a single value, are left as they are and not
                // recalculated.
                if (string.IsNullOrEmpty(line.Coordinates))
                    continue;
                string[] co = line.Coordinates.Split(',');
                if (co.Length < 2)
                    continue;
                // The second value is the first point's y and the last value is the last point's
                // y. For "10,20,30,40", a start at this activity's bottom gives "10,42,30,40" and
                // an end there gives "10,20,30,62". A part that is not a number makes double.Parse
                // throw.
                if (line.StartActivityID == ID && line.StartOrientation == "Bottom")
                    co[1] = (double.Parse(co[1]) + ActivityStripHeight).ToString();
                if (line.EndActivityID == ID && line.EndOrientation == "Bottom")
                    co[co.Length - 1] = (double.Parse(co[co.Length - 1]) + ActivityStripHeight).ToString();
                // Every line that reaches here is written back and recalculated, even when neither
                // of its ends was moved.
                line.Coordinates = string.Join(",", co);
                line.CalculatePoints();
            }
        }

        /// <summary>Each event tile takes the status of its event.</summary>
        public void UpdateEventStatus()
        {
            foreach (StudioEvent studioEvent in _eventList)
            {
                // Tiles without an Event keep their current status.
                if (studioEvent.Event != null)
                    studioEvent.Status = studioEvent.Event.Status;
            }
        }

        private void ChangeColor()
        {
            // The int is cast to ActivityStatus, and any value without a case below, including one
            // outside the enum, falls to the default gradient. Error and Expired share one
            // gradient, and every status except Waiting ends in the same colour.
            switch ((ActivityStatus)Status)
            {
                case ActivityStatus.Waiting:
                    StartColor.Color = Color.FromArgb(255, 246, 141, 16);
                    EndColor.Color = Color.FromArgb(255, 182, 72, 16);
                    break;
                case ActivityStatus.Active:
                    StartColor.Color = Color.FromArgb(255, 174, 203, 229);
                    EndColor.Color = Color.FromArgb(255, 255, 255, 255);
                    break;
                case ActivityStatus.Completed:
                    StartColor.Color = Color.FromArgb(255, 206, 237, 159);
                    EndColor.Color = Color.FromArgb(255, 255, 255, 255);
                    break;
                case ActivityStatus.Error:
                case ActivityStatus.Expired:
                    StartColor.Color = Color.FromArgb(255, 255, 28, 28);
                    EndColor.Color = Color.FromArgb(255, 255, 255, 255);
                    break;
                default:
                    StartColor.Color = Color.FromArgb(255, 233, 234, 229);
                    EndColor.Color = Color.FromArgb(255, 255, 255, 255);
                    break;
            }
        }

        #endregion
    }
}
