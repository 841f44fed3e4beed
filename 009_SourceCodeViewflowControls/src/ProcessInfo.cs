/*
 * Shows a process's details in a templated child window with an overview tab and a data tab.
 * Callers set the dependency properties and ViewType first. OnApplyTemplate then finds the named
 * template parts, labels the tabs from resources and copies each value once into its text box,
 * formatting times for the current culture and status as an enum name. The properties are
 * registered without metadata or change callbacks, so values set after the template is applied
 * never reach the text boxes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public class ProcessInfo : ChildWindow
    {

        #region DependencyProperties
        #region Name (string)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Name" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NameProperty =
            System.Windows.DependencyProperty.Register(
                "Name",
                typeof(string),
                typeof(ProcessInfo),
                null);
        #endregion
        #region Description (string)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Description" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DescriptionProperty =
            System.Windows.DependencyProperty.Register(
                "Description",
                typeof(string),
                typeof(ProcessInfo),
                null);
        #endregion
        #region Folio (string)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Folio" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FolioProperty =
            System.Windows.DependencyProperty.Register(
                "Folio",
                typeof(string),
                typeof(ProcessInfo),
                null);
        #endregion
        #region Version (string)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Version" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty VersionProperty =
            System.Windows.DependencyProperty.Register(
                "Version",
                typeof(string),
                typeof(ProcessInfo),
                null);
        #endregion
        #region Originator (string)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Originator" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OriginatorProperty =
            System.Windows.DependencyProperty.Register(
                "Originator",
                typeof(string),
                typeof(ProcessInfo),
                null);
        #endregion
        #region ExpectedDuration (TimeSpan)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.ExpectedDuration" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ExpectedDurationProperty =
            System.Windows.DependencyProperty.Register(
                "ExpectedDuration",
                typeof(TimeSpan),
                typeof(ProcessInfo),
                null);
        #endregion
        #region StartDate (DateTime)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.StartDate" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StartDateProperty =
            System.Windows.DependencyProperty.Register(
                "StartDate",
                typeof(DateTime),
                typeof(ProcessInfo),
                null);
        #endregion
        #region EndDate (DateTime)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.EndDate" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EndDateProperty =
            System.Windows.DependencyProperty.Register(
                "EndDate",
                typeof(DateTime),
                typeof(ProcessInfo),
                null);
        #endregion
        #region RunningDuration (TimeSpan)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.RunningDuration" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty RunningDurationProperty =
            System.Windows.DependencyProperty.Register(
                "RunningDuration",
                typeof(TimeSpan),
                typeof(ProcessInfo),
                null);
        #endregion
        #region Status (int)
        /// <summary>
        /// Identifies the <see cref="ProcessInfo.Status" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StatusProperty =
            System.Windows.DependencyProperty.Register(
                "Status",
                typeof(int),
                typeof(ProcessInfo),
                null);
        #endregion
        #endregion

        /// <summary>
        /// Declared without override, it hides FrameworkElement.Name. Code holding this control as
        /// a ProcessInfo reads and writes the NameProperty registered here, while code holding it
        /// as a FrameworkElement uses the inherited element name.
        /// </summary>
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }


        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }


        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }


        public string Folio
        {
            get { return (string)GetValue(FolioProperty); }
            set { SetValue(FolioProperty, value); }
        }


        public string Originator
        {
            get { return (string)GetValue(OriginatorProperty); }
            set { SetValue(OriginatorProperty, value); }
        }


        public TimeSpan ExpectedDuration
        {
            get { return (TimeSpan)GetValue(ExpectedDurationProperty); }
            set { SetValue(ExpectedDurationProperty, value); }
        }


        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }


        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }


        public TimeSpan RunningDuration
        {
            get { return (TimeSpan)GetValue(RunningDurationProperty); }
            set { SetValue(RunningDurationProperty, value); }
        }

        /// <summary>
        /// Stored as an int; OnApplyTemplate turns it into a ProcessStatus name for display.
        /// </summary>
        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// Found in OnApplyTemplate and given localized headers; the template must contain both
        /// tabs, or setting the headers throws.
        /// </summary>
        private TabItem Overview { get; set; }
        private TabItem Data { get; set; }


        #region Constructor
        /// <summary>
        /// Selects the theme style keyed to this type, whose template must supply every part named
        /// in OnApplyTemplate.
        /// </summary>
        public ProcessInfo()
        {
            this.DefaultStyleKey = typeof(ProcessInfo);
        }
        #endregion

        /// <summary>
        /// Template text boxes, null until OnApplyTemplate runs.
        /// </summary>
        private TextBox procName, procDescription, procVersion, procFolio, procOriginator, procExpectedDuration, procStartDate, procEnddate, procRunningDuration, procStatus;
        /// <summary>
        /// Read only in OnApplyTemplate, so it must be set before the template is applied;
        /// "WebView" is the only value it is compared with.
        /// </summary>
        public string ViewType;
        /// <summary>
        /// Backing field for ExpectedDurationRow.
        /// </summary>
        private RowDefinition expectedDurationRow;

        /// <summary>
        /// Each part is fetched with an as-cast, so a missing or differently typed part comes back
        /// null and the assignments below throw NullReferenceException.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            procName = GetTemplateChild("Name") as TextBox;
            procDescription = GetTemplateChild("Description") as TextBox; 
            procVersion = GetTemplateChild("Version") as TextBox;
            procFolio = GetTemplateChild("Folio") as TextBox;
            procOriginator = GetTemplateChild("Originator") as TextBox;
            procExpectedDuration = GetTemplateChild("ExpectedDuration") as TextBox;
            procStartDate = GetTemplateChild("TimeStarted") as TextBox;
            procEnddate = GetTemplateChild("TimeEnded") as TextBox;
            procRunningDuration = GetTemplateChild("RunningTime") as TextBox;
            procStatus = GetTemplateChild("Status") as TextBox;
            ExpectedDurationRow = GetTemplateChild("ExpectedDurationRow") as RowDefinition;
            ExpectedDurationText = GetTemplateChild("ExpectedDurationText") as TextBlock;

            Overview = GetTemplateChild("ProcOverViewTab") as TabItem;
            Data = GetTemplateChild("ProcDataTab") as TabItem;

            Overview.Header = Resource.Overview;
            Data.Header = Resource.Data;

            procName.Text = Name;
            procDescription.Text = Description;
            procVersion.Text = Version;
            procFolio.Text = Folio;
            procOriginator.Text = Originator;


            // For "WebView" the box and its label are collapsed and the row height is set to 0, so
            // the layout closes the gap. Any other view type shows a 35-pixel row with the
            // duration.
            if (ViewType == "WebView")
            {
                procExpectedDuration.Visibility = System.Windows.Visibility.Collapsed;
                ExpectedDurationText.Visibility = System.Windows.Visibility.Collapsed;
                ExpectedDurationRow.Height = new GridLength(0);
            }
            else
            {
                procExpectedDuration.Visibility = System.Windows.Visibility.Visible;
                ExpectedDurationText.Visibility = System.Windows.Visibility.Visible;
                ExpectedDurationRow.Height = new GridLength(35);
                // Formatted through a parse round trip with the current culture; for example, 1
                // day, 2 hours, 3 minutes and 4 seconds shows as 1.02:03:04.
                procExpectedDuration.Text = TimeSpan.Parse(ExpectedDuration.ToString(), Thread.CurrentThread.CurrentCulture).ToString();
            }

            // ToLocalTime converts a Utc or Unspecified value from UTC and leaves a Local value
            // alone. The text is then the current culture's general date and time, so a Utc value
            // at 10:00 shows hour 12 in a zone two hours ahead.
            procStartDate.Text = DateTime.Parse(StartDate.ToLocalTime().ToString(), Thread.CurrentThread.CurrentCulture).ToString();

            // EndDate takes the same path as StartDate. RunningDuration takes the same path as
            // ExpectedDuration but is shown for every view type.
            procEnddate.Text = DateTime.Parse(EndDate.ToLocalTime().ToString(), Thread.CurrentThread.CurrentCulture).ToString();
            procRunningDuration.Text = TimeSpan.Parse(RunningDuration.ToString(), Thread.CurrentThread.CurrentCulture).ToString();

 
            // The int is cast to ProcessStatus and shown by member name; a number with no matching
            // member shows as the number itself.
            procStatus.Text = ((ProcessStatus)Status).ToString();
        }

        /// <summary>
        /// Holds the template's expected-duration row, assigned in OnApplyTemplate; the WebView
        /// height is applied to it only during OnApplyTemplate.
        /// </summary>
        public System.Windows.Controls.RowDefinition ExpectedDurationRow
        {
            get { return expectedDurationRow; }
            set { expectedDurationRow = value; }
        }

        private System.Windows.Controls.TextBlock expectedDurationText;

        /// <summary>
        /// The label next to the expected-duration box, found in the template and collapsed along
        /// with it for the WebView type.
        /// </summary>
        public System.Windows.Controls.TextBlock ExpectedDurationText
        {
            get { return expectedDurationText; }
            set { expectedDurationText = value; }
        }
    }
}
