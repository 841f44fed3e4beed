/*
 * A WPF user control that displays one workflow event. Its settable values (ID, instance number,
 * icon, name, website, event object and a numeric status) are dependency properties, and the
 * control becomes its own DataContext so its markup can bind to them. Setting Status runs a change
 * callback, which repaints the control's two named colour elements from a fixed table of state
 * colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace SourceCode.Viewflow.Controls.MelneLin
{
    public partial class StudioEvent : UserControl
    {
        public StudioEvent()
        {
            InitializeComponent();
            // Setting DataContext after InitializeComponent lets bindings in the markup resolve
            // against this control's own properties, such as EventDisplayName or IconURL.
            DataContext = this;
        }

        #region Dependency Properties

        #region ID

        /// <summary>
        /// Passing null metadata gives the property its type's default value (0) and no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register(
            "ID",
            typeof(int),
            typeof(StudioEvent),
            null);

        public int ID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        #endregion

        #region InstanceID

        public static readonly DependencyProperty InstanceIDProperty =
            DependencyProperty.Register(
            "InstanceID",
            typeof(int),
            typeof(StudioEvent),
            null);

        public int InstanceID
        {
            get { return (int)GetValue(InstanceIDProperty); }
            set { SetValue(InstanceIDProperty, value); }
        }

        #endregion

        #region IconURL

        /// <summary>
        /// Despite its name, this holds an ImageSource object rather than a URL string.
        /// </summary>
        public static readonly DependencyProperty IconURLProperty =
            DependencyProperty.Register(
            "IconURL",
            typeof(ImageSource),
            typeof(StudioEvent),
            null);

        public ImageSource IconURL
        {
            get { return (ImageSource)GetValue(IconURLProperty); }
            set { SetValue(IconURLProperty, value); }
        }

        #endregion

        #region Status

        /// <summary>
        /// The metadata supplies only a change callback, so the default is 0. WPF runs the callback
        /// only when the value actually changes, so leaving Status at 0 never calls ChangeColor,
        /// and the markup's own colours stay in place.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(
            "Status",
            typeof(int),
            typeof(StudioEvent),
        new PropertyMetadata(StatusChanged));

        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// The callback is static and shared by every instance. The as-cast recovers the instance
        /// that changed, and the null check skips any object that is not a StudioEvent.
        /// </summary>
        private static void StatusChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioEvent control = dobj as StudioEvent;

            if (control != null)
                control.ChangeColor();
        }

        /// <summary>
        /// Maps Status to a start and end colour pair. For example, Status = 3 sets StartColor to
        /// (206, 237, 159) and EndColor to white, while Status = 4 sets StartColor to (174, 203,
        /// 229) and EndColor to white.
        /// </summary>
        private void ChangeColor()
        {
            switch (Status)
            {
                case 0: // default, empty
                    StartColor.Color = _startEmpty;
                    EndColor.Color = _endEmpty;
                    break;
                case 1: // waiting state
                    StartColor.Color = _startWaiting;
                    EndColor.Color = _endWaiting;
                    break;
                // Status 2 reuses the empty colour pair, so it looks the same as 0.
                case 2:
                    StartColor.Color = _startEmpty;
                    EndColor.Color = _endEmpty;
                    break;
                case 3: // completed state
                    StartColor.Color = _startCompleted;
                    EndColor.Color = _endCompleted;
                    break;
                case 4: // active
                    StartColor.Color = _startActive;
                    EndColor.Color = _endActive;
                    break;
                // Any value outside 0 to 4, such as -1 or 5, falls back to the empty colours
                // rather than throwing.
                default:
                    StartColor.Color = _startEmpty;
                    EndColor.Color = _endEmpty;
                    break;
            }
        }

        #endregion

        #region DisplayName

        /// <summary>
        /// The name registered here is "EventDisplayName", the CLR property's name, so bindings and
        /// styles must use that name rather than "DisplayName".
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register(
            "EventDisplayName",
            typeof(string),
            typeof(StudioEvent),
            null);

        public string EventDisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        #endregion

        #region Website 

        public static readonly DependencyProperty WebsiteProperty =
            DependencyProperty.Register(
            "Website",
            typeof(string),
            typeof(StudioEvent),
            null);

        public string Website
        {
            get { return (string)GetValue(WebsiteProperty); }
            set { SetValue(WebsiteProperty, value); }
        }

        #endregion

        #region Event

        /// <summary>
        /// The property type is this namespace's Event type, so the control can carry the full
        /// event object alongside its display fields.
        /// </summary>
        public static readonly DependencyProperty EventProperty =
            DependencyProperty.Register(
            "Event",
            typeof(Event),
            typeof(StudioEvent),
            null);

        public Event Event
        {
            get { return (Event)GetValue(EventProperty); }
            set { SetValue(EventProperty, value); }
        }

        #endregion

        #endregion

        // defaults and state changes
        Color _startEmpty = Color.FromArgb(255, 233, 234, 229);
        /// <summary>
        /// Each state has a start and end colour, plus highlight and line shades. Every colour uses
        /// alpha 255, so it is fully opaque.
        /// </summary>
        Color _endEmpty = Color.FromArgb(255, 255, 255, 255);
        Color _HLEmpty = Color.FromArgb(255, 207, 212, 189);
        Color _outerLineEmpty = Color.FromArgb(255, 197, 198, 190);
        Color _innerLineEmpty = Color.FromArgb(255, 171, 174, 157);
        Color _startWaiting = Color.FromArgb(255, 246, 141, 16);
        Color _endWaiting = Color.FromArgb(255, 182, 72, 16);
        Color _HLWaiting = Color.FromArgb(255, 250, 200, 141);
        Color _innerLineWaiting = Color.FromArgb(255, 255, 28, 28);
        Color _startActive = Color.FromArgb(255, 174, 203, 229);
        Color _endActive = Color.FromArgb(255, 255, 255, 255);
        Color _HLActive = Color.FromArgb(255, 125, 170, 211);
        Color _innerLineActive = Color.FromArgb(255, 0, 84, 169);
        Color _startCompleted = Color.FromArgb(255, 206, 237, 159);
        Color _endCompleted = Color.FromArgb(255, 255, 255, 255);
        Color _HLCompleted = Color.FromArgb(255, 139, 202, 36);
        Color _innerLineCompleted = Color.FromArgb(255, 95, 148, 8);

        private void HitRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            return;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            return;
        }
    }
}
