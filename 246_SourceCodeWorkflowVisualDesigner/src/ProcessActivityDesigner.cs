/*
 * Draws one workflow activity as a WPF canvas element on a process designer surface, handing most
 * painting and input work to a main-area child and forwarding mouse, key, colour and icon calls to
 * it. Layout state such as location, size, colours, strip visibility and minimized mode is kept in
 * the process view's per-activity layout data. The constructor subscribes to that data's change
 * notifications and then replays the current values through the same handler, so loading and later
 * edits follow one path. Writes back to the layout data are wrapped in flags so their echoed
 * notifications do not re-enter. Drag-over records where a dropped event wizard should go, and
 * drop inserts the new event at that recorded index.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Drawing.Design;
using SourceCode.Workflow.VisualDesigners;
using Color = System.Windows.Media.Color;
using sdpoint = System.Drawing.Point;
using sdsize = System.Drawing.Size;
using wpoint = System.Windows.Point;
using sdcolor = System.Drawing.Color;
using wcolor = System.Windows.Media.Color;
using Microsoft.Win32;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Derives from BaseActivityDesigner, which supplies the _parentDesigner and _activity fields
    /// used throughout, and is placed on a Canvas by the Canvas.SetLeft and Canvas.SetTop calls.
    /// </summary>
    public class ProcessActivityDesigner : BaseActivityDesigner, IResizable
    {
        /// <summary>
        /// Child element that does the actual drawing and input handling; most members of this
        /// class only forward to it, and Dispose sets it to null, so calls made after disposal
        /// fail.
        /// </summary>
        ProcessActivityDesignerMainArea _mainArea;
        /// <summary>
        /// Copied once from the parent designer's activity layout data in the constructor; SetWidth
        /// raises smaller widths to this unless the override flag is passed.
        /// </summary>
        double _minimumWidth;
        /// <summary>
        /// Starts at -1 so that the first comparison in OnHeightChanged differs from any real
        /// height; the constructor later resets it to the loaded height so minimizing reports a
        /// change from that value.
        /// </summary>
        double _previousHeight = -1;
        /// <summary>
        /// Base minimum height copied at construction; SetHeight adds the heights of visible strips
        /// to it before clamping.
        /// </summary>
        double _minimumHeight;
        /// <summary>
        /// Set only by SaveHeight around its UserSize write, so pvald_PropertyChanged ignores every
        /// notification raised while the write is in progress.
        /// </summary>
        bool _skipPropertyChangedEvent;
        /// <summary>
        /// While true, icgs_ComponentChanged ignores component changes for every member except
        /// Name.
        /// </summary>
        bool _designedChangedValue;
        bool _isSelected;
        bool _wasJustDraggedAndDropped;
        /// <summary>
        /// Result of the most recent IsMouseOverOnDrag hit test, also settable from outside through
        /// WasMouseOverOnDrag.
        /// </summary>
        bool _wasMouseOverOnDrag;
        /// <summary>
        /// Event designer that CheckOnDragOver found under the pointer, below which a dropped event
        /// wizard is inserted; null when no designer was found.
        /// </summary>
        ProcessEventDesigner _newEventWizardInsertBelowLocation;
        /// <summary>
        /// Index of _newEventWizardInsertBelowLocation among the event designers, or -1 when none
        /// was found; CheckOnDrop inserts the new event at this index plus one, so -1 means the top
        /// of the list.
        /// </summary>
        int _mostRecentEventInsertLocation;
        /// <summary>
        /// This events signals when the activity designer's main area is resized and the icons and such resize to fit
        /// </summary>
        public event EventHandler OnActivityMoved;
        /// <summary>
        /// this event is raised from the main area's resizing
        /// </summary>
        public event EventHandler<ProcessActivityDesignerHeightChangedEventArgs> HeightChanged;
        /// <summary>
        /// Only stored and returned through the InsertEvent property; nothing in this class reads
        /// it otherwise.
        /// </summary>
        Event _insertEvent;
        /// <summary>
        /// True only while the constructor runs; it lets pvald_PropertyChanged skip its
        /// current-view check and stops the UserSize case from adding the events height before the
        /// strips are restored.
        /// </summary>
        bool _isLoading;

        /// <summary>
        /// True only inside MoveActivity's update block; MoveActivity returns at once while it is
        /// set, and its finally block clears it.
        /// </summary>
        bool _selfCausedActivityLocationChangeFromView;
        /// <summary>
        /// Remembers that CheckOnDragEnter expanded a minimized designer, so CheckOnDragLeave can
        /// minimize it again when the pointer leaves.
        /// </summary>
        bool _wasMinimized;

        #region Constructor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessActivityDesigner"/> class.
        /// </summary>
        /// <param name="parentDesigner">The parent designer.</param>
        /// <param name="activity">The activity.</param>
        public ProcessActivityDesigner(ProcessDesigner parentDesigner, Activity activity)
            : base(parentDesigner, activity)
        {
            // Must be set before any replayed notification below, because pvald_PropertyChanged
            // changes its checks and the UserSize height while this is true.
            _isLoading = true;

            // Starts at the canvas origin; the Location replay later moves it through
            // MoveActivity, which compares against these values, so a stored location of (0,0)
            // causes no move and no write back.
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);

            _designedChangedValue = false;
            _wasJustDraggedAndDropped = false;

            // The parent is cast to ProcessDesigner here and throughout; the minimum sizes are
            // read once and not refreshed if the parent's layout data changes later.
            ProcessActivityDesignerLayoutData pdld = (_parentDesigner as ProcessDesigner).ActivityLayoutData;
            _minimumHeight = pdld.MinimumHeight;
            _minimumWidth = pdld.MinimumWidth;

            _skipPropertyChangedEvent = false;

            // The main area is created and added before the start or interop setup and the layout
            // replay, since all of them forward to it.
            _mainArea = new ProcessActivityDesignerMainArea(this);
            Children.Add(_mainArea);
            // Main area resizes are relayed to OnActivityMoved listeners and trigger a refresh of
            // note line links in the parent.
            _mainArea.OnMainAreaResized += new EventHandler(_mainArea_OnMainAreaResized);

            //the start activity is not visually represented on the designer so adjustments have to be made
            if (activity is StartActivity)
                this.SetAsStartActivity();
            else if (activity is InteropActivity)
                this.SetAsInteropActivity();

            // Enables WPF drag and drop events on this element; the drag methods below are called
            // with those events' arguments.
            AllowDrop = true;

            // Read-only designers get a read-only main area and never subscribe to component
            // changes.
            if ((_parentDesigner as ProcessDesigner).IsReadOnly)
                _mainArea.DoReadOnlyLoad();

            // The change service is mandatory only for editable designers: a missing service
            // throws here when the parent is not read-only, and is tolerated otherwise.
            IComponentChangeService icgs = _activity.Process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

            if (icgs == null && !(_parentDesigner as ProcessDesigner).IsReadOnly)
                throw new InvalidOperationException(string.Format(VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));

            if (!(_parentDesigner as ProcessDesigner).IsReadOnly)
                icgs.ComponentChanged += new ComponentChangedEventHandler(icgs_ComponentChanged);

            // Layout data may be absent for this activity in the current view; the whole replay is
            // then skipped and the designer keeps its constructor size at the origin.
            ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);

            if (pvald != null)
            {
                //listening so any layout changed on the view will be immediately reflected in the designer
                pvald.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(pvald_PropertyChanged);

                //initial values
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "IsActivityStripOpen", pvald.IsActivityStripOpen, false));
                // The three strip states are replayed first because SetHeight adds the height of
                // each visible strip to the minimum it clamps against.
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "IsActionStripOpen", pvald.IsActionStripOpen, false));
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "IsEventStripOpen", pvald.IsEventStripOpen, false));

                // A minimized activity skips the stored size; otherwise the stored width and
                // height are applied, with no events height added while loading.
                if (!pvald.IsMinimized)
                    pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "UserSize", pvald.UserSize, System.Windows.Size.Empty));

                // Routed through MoveActivity, which writes the same location back into the layout
                // data and raises OnActivityMoved when it differs from the origin.
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "Location", pvald.Location, new System.Windows.Point()));

                // The Icon case of the handler reads the icon from the layout data itself,
                // choosing XAML or base64 form, so the arguments passed here only trigger it.
                if (pvald.HasCustomIcon)
                {
                    pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "Icon", null, Utilities.GetImageFromBase64(pvald.Icon)));
                }

                if (!pvald.IsMinimized)
                {
                    // Reapplies width and height now that the events strip state is known; for
                    // example a stored height of 120 with a visible 40-high events strip becomes
                    // SetHeight(160), before the minimum clamp.
                    SetWidth(Width);
                    SetHeight(Height + GetEventsHeight());
                }

                // Sets the height baseline so that minimizing on the next line reports a change
                // from the loaded height.
                _previousHeight = Height;
                // Minimized state and its floating label are replayed last, after the size, so
                // minimizing works on the restored layout; only a true value acts.
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "IsMinimized", pvald.IsMinimized, false));
                pvald_PropertyChanged(this, new PropertyChangedEventArgs(_activity, "IsMinimizedLabelVisible", pvald.IsMinimizedLabelVisible, false));
            }

            //initial lock
            if (((PersistableObject)_activity).Locked)
                _mainArea.SetLocked(true);

            ((PersistableObject)_activity).PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);

            // From here on pvald_PropertyChanged applies its current-view check and adds the
            // events height to replayed UserSize values.
            _isLoading = false;
        }

        /// <summary>
        /// Keeps the main area's labels and strips in step with the activity's own property
        /// notifications; property names other than the four listed are ignored.
        /// </summary>
        private void _activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is matched by Guid, so notifications from other objects or non-activity
            // senders fall through with no effect.
            if (sender is Activity && ((Activity)sender).Guid == _activity.Guid)
            {
                switch (e.PropertyName)
                {
                    case "Name":
                        // The new value is cast directly, so a non-string value throws; for Name
                        // and Description the cast is the only conversion.
                        _mainArea.UpdateName((string)e.NewValue);
                        break;
                    case "Description":
                        _mainArea.UpdateDescription((string)e.NewValue);
                        break;
                    case "DisplayName":
                        {
                            _mainArea.UpdateDisplayName((string)e.NewValue);
                            break;
                        }
                    case "WizardName":
                        {
                            // A wizard name change can alter which strip items and whether the
                            // rotate button apply, so both are recomputed.
                            _mainArea.ToolbarArea.RefreshActivityStripItems();
                            _mainArea.SetRotateButtonEnabled();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The component change service reports changes for components across the process, so this
        /// handler filters to this activity by name and updates the lock state and labels.
        /// </summary>
        void icgs_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            try
            {
                // While DesignerChangedValue is true, only Name changes get through; all other
                // members are skipped.
                if (!_designedChangedValue || e.Member.Name == "Name")
                {
                    // Matching is by Name; for a rename the component already carries the new
                    // name, and since it is the same object as _activity the names still match.
                    if (e.Component is Activity && ((Activity)e.Component).Name == _activity.Name)
                    {
                        switch (e.Member.Name)
                        {
                            case "Locked":
                                // Locked is the only case here not also handled by
                                // _activity_PropertyChanged; the new value is unboxed directly as
                                // a bool.
                                _mainArea.SetLocked((bool)e.NewValue);
                                break;
                            case "Name":
                                _mainArea.UpdateName(e.NewValue as string);
                                break;
                            case "DisplayName":
                                _mainArea.UpdateDisplayName(e.NewValue as string);
                                break;
                            case "Description":
                                _mainArea.UpdateDescription(e.NewValue as string);
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are shown to the user and swallowed, so a failing update never propagates
                // back into the change service.
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// Applies layout data changes (location, size, colours, icon, strip visibility, minimized
        /// state) to the designer; the constructor also calls it directly to replay the stored
        /// values.
        /// </summary>
        void pvald_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                //this check is mainly to disable listening when in the tree view and stuff
                if (!_isLoading)
                    if (_parentDesigner.View.Guid.ToString("B") != _parentDesigner.View.Process.CurrentView.Guid.ToString("B"))
                        return;

                // SaveHeight sets this flag while writing UserSize, so the echoed notification is
                // not applied back onto the designer.
                if (!_skipPropertyChangedEvent)
                    switch (e.PropertyName)
                    {
                        case "Location":
                            {
                                // The stored System.Drawing point is converted and passed to
                                // MoveActivity, which returns early when the position is
                                // unchanged.
                                MoveActivity(((sdpoint)e.NewValue).ConvertToSystemWindowsPoint());
                                break;
                            }
                        case "UserSize":
                            {
                                // The stored UserSize height excludes the events strip, so the
                                // events height is added back here; while loading, the
                                // constructor adds it afterwards.
                                System.Windows.Size size = ((sdsize)e.NewValue).ConvertToSystemWindowsSize();
                                // For a stored 200 by 120 size and a visible 40-high events strip,
                                // this gives SetHeight(160) after loading and SetHeight(120) while
                                // loading.
                                SetWidth(size.Width);
                                SetHeight(size.Height + (_isLoading ? 0 : GetEventsHeight()));
                                break;
                            }
                        case "MainColor":
                            {
                                // Each colour case rebuilds the full colour set from the layout
                                // data and substitutes only the changed value; the font colour is
                                // used for both the name and the description text.
                                ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
                                ChangeColor(((sdcolor)e.NewValue).ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.ButtonsColor.ConvertToSystemWindowsMediaColor(), pvald.SelectionColor.ConvertToSystemWindowsMediaColor());
                                break;
                            }
                        case "FontColor":
                            {
                                ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
                                // A font colour change passes the new value twice, once for the
                                // name text and once for the description text.
                                ChangeColor(pvald.MainColor.ConvertToSystemWindowsMediaColor(), ((sdcolor)e.NewValue).ConvertToSystemWindowsMediaColor(), ((sdcolor)e.NewValue).ConvertToSystemWindowsMediaColor(), pvald.ButtonsColor.ConvertToSystemWindowsMediaColor(), pvald.SelectionColor.ConvertToSystemWindowsMediaColor());
                                break;
                            }
                        case "ButtonsColor":
                            {
                                ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
                                ChangeColor(pvald.MainColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), ((sdcolor)e.NewValue).ConvertToSystemWindowsMediaColor(), pvald.SelectionColor.ConvertToSystemWindowsMediaColor());
                                break;
                            }
                        case "SelectionColor":
                            {
                                ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
                                ChangeColor(pvald.MainColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.ButtonsColor.ConvertToSystemWindowsMediaColor(), ((sdcolor)e.NewValue).ConvertToSystemWindowsMediaColor());
                                break;
                            }
                        case "Icon":
                            {
                                ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
                                // Only custom icons are applied; when HasCustomIcon is false the
                                // current icon is left as it is.
                                if (pvald.HasCustomIcon)
                                {
                                    if (pvald.IsCustomIconXAML)
                                        ChangeIcon(pvald.Icon);
                                    else
                                        ChangeIcon(Utilities.GetImageFromBase64(pvald.Icon));
                                }
                                break;
                            }
                        case "IsActivityStripOpen":
                            {
                                // Each strip call is made only when the stored state differs from
                                // what the main area currently shows, so a repeated notification
                                // with the same value does nothing.
                                if ((bool)e.NewValue != _mainArea.IsActivityStripVisible)
                                    _mainArea.ShowToolbar(false);

                                break;
                            }
                        case "IsActionStripOpen":
                            {
                                if ((bool)e.NewValue != _mainArea.IsActionsVisible)
                                    _mainArea.ShowActions(false);

                                break;
                            }
                        case "IsEventStripOpen":
                            {
                                if ((bool)e.NewValue != _mainArea.IsEventsVisible)
                                    _mainArea.ShowEvents(true, false);
                                break;
                            }
                        case "IsMinimized":
                            {
                                // Only true is acted on; a false value does not restore the
                                // maximized layout here.
                                if ((bool)e.NewValue)
                                    _mainArea.MakeMinimized();
                                break;
                            }
                        case "IsMinimizedLabelVisible":
                            {
                                // The floating label for the minimized state is shown or hidden to
                                // match the stored flag.
                                if ((bool)e.NewValue == true)
                                    _mainArea.ShowFloatingLabel();
                                else
                                    _mainArea.HideFloatingLabel();

                                break;
                            }
                    }
            }
            catch (Exception exc)
            {
                // Any exception from a case is shown to the user and not rethrown, so the rest of
                // the constructor continues after a failed replay.
                Utilities.DisplayError(exc);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the current height of the events strip, or 0 when it is hidden; SetHeight
        /// callers and SaveHeight use it to convert between the stored height, which excludes
        /// events, and the drawn height.
        /// </summary>
        internal double GetEventsHeight()
        {
            // Items are refreshed first so the height reflects the activity's current events, even
            // when the strip is hidden and 0 is returned.
            _mainArea.EventsArea.RefreshEventsStripItems();
            if (_mainArea.IsEventsVisible)
                return _mainArea.EventsArea.Height;

            return 0;
        }

        /// <summary>
        /// This method selects this activity designer.  This changes its visual aspects.
        /// </summary>
        internal void Select()
        {
            try
            {
                _isSelected = true;
                // Selection visuals are drawn by the main area; this class only keeps the flag
                // read by IsSelected.
                _mainArea.ShowSelected();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// This method deselects this activity designer.  This changes its visual aspects.
        /// </summary>
        internal void Deselect()
        {
            try
            {
                // Name and description are refreshed before the selection visuals are removed, so
                // any pending text appears in the unselected look.
                _mainArea.UpdateNameAndDescription();
                _isSelected = false;
                _mainArea.HideSelected();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// This property just returns if this is an activity designer that is selected
        /// </summary>
        internal bool IsSelected
        {
            get
            {
                return _isSelected;
            }
        }

        /// <summary>
        /// This property returns the value of a boolean that tells the designer to allow changes to activity instances in the designer to be retained in the designer
        /// </summary>
        internal bool DesignerChangedValue
        {
            get
            {
                // Read by icgs_ComponentChanged: while true, it handles only Name changes.
                return _designedChangedValue;
            }
            set
            {
                _designedChangedValue = value;
            }
        }

        /// <summary>
        /// This method sets the top level control's width, not the main area's
        /// </summary>
        /// <param name="newWidth">new width of the designer's top level control</param>
        public void SetWidth(double newWidth)
        {
            // Public entry point: always applies the minimum width clamp.
            SetWidth(newWidth, false);
        }
        
        /// <summary>
        /// This method sets the top level control's width, not the main area's
        /// </summary>
        /// <param name="newWidth">new width of the designer's top level control</param>
        /// <param name="overrideMinimumWidth">sets the width, overriding the minimum width</param>
        private void SetWidth(double newWidth, bool overrideMinimumWidth)
        {
            try
            {
                ProcessActivityDesignerLayoutData pdld = (_parentDesigner as ProcessDesigner).ActivityLayoutData;
                // Requests below the minimum are raised to it: with a minimum of 150,
                // SetWidth(100) gives 150, while SetWidth(100, true) keeps 100.
                if (newWidth < _minimumWidth && !overrideMinimumWidth)
                    newWidth = _minimumWidth;

                this.Width = newWidth;

                // This control and its main area always get the same width.
                _mainArea.SetWidth(newWidth);
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// Only sets the main area's height, not the top level control
        /// accounts for toolbars and actions being shown or not
        /// </summary>
        /// <param name="newHeight">new height for the designer's main area</param>
        public void SetHeight(double newHeight)
        {
            // Public entry point: always applies the minimum height clamp.
            SetHeight(newHeight, false);
        }

        /// <summary>
        /// Only sets the main area's height, not the top level control
        /// accounts for toolbars and actions being shown or not
        /// </summary>
        /// <param name="newHeight">new height for the designer's main area</param>
        /// <param name="overrideMinimumHeight">sets the height overriding the minimum height</param>
        private void SetHeight(double newHeight, bool overrideMinimumHeight)
        {
            try
            {
                ProcessActivityDesignerLayoutData pdld = (_parentDesigner as ProcessDesigner).ActivityLayoutData;
                // Start activities use a minimum 6 smaller, matching the height SetAsStartActivity
                // forces; each visible strip adds its own height plus 2.
                double minHeight = _minimumHeight - (_activity is StartActivity ? 6 : 0);
                if (_mainArea.IsToolbarVisible)
                    minHeight += _mainArea.ToolbarArea.Height + 2;
                if (_mainArea.IsActionsVisible)
                    minHeight += _mainArea.ActionsArea.Height + 2;
                // For example, a minimum of 80 with a 30-high toolbar and a 40-high events strip
                // visible gives 80 + 32 + 42 = 154, so SetHeight(100) becomes 154.
                if (_mainArea.IsEventsVisible)
                    minHeight += _mainArea.EventsArea.Height + 2;
                if (newHeight < minHeight && !overrideMinimumHeight)
                    newHeight = minHeight;

                double newHeightToUse = newHeight;
                // Both this control and the main area get the same height.
                this.Height = newHeightToUse;

                _mainArea.SetHeight(newHeightToUse);

                // save the height of the activity
                SaveHeight();

                OnHeightChanged();
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// This event is triggered by the main area being resized and this updates the top level user control
        /// and then tells it to recalculate its own size so that the top level user control sizes around it
        /// </summary>
        /// <param name="sender">designer .mainArea</param>
        /// <param name="e"></param>
        void _mainArea_OnMainAreaResized(object sender, EventArgs e)
        {
            // Relays main area resizes to OnActivityMoved listeners and has the parent refresh
            // note line links; errors are shown and swallowed.
            try
            {
                if (OnActivityMoved != null)
                    OnActivityMoved(this, EventArgs.Empty);

                (_parentDesigner as ProcessDesigner).RefreshNoteLinesLinks();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal ProcessViewActivityLayoutData LayoutData
        {
            get
            {
                // Fetched from the parent's process view on every access rather than cached.
                return (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
            }
        }
        #region Highlight Stuff

        /// <summary>
        /// Animates opacity to fully visible over 200 ms; the completion handler then pins the
        /// final value.
        /// </summary>
        public void FadeToNonTransparent()
        {
            try
            {
                // HoldEnd keeps the animated value after completion, and Compose hands off from
                // any fade already running without a jump.
                DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(200)), FillBehavior.HoldEnd);
                animation.Completed += new EventHandler(FadedToNonTransparent);
                this.BeginAnimation(UIElement.OpacityProperty, animation, HandoffBehavior.Compose);
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// This event follows the activity fading
        /// This stops the fading animation to retain the values after the fading and also updates the designer with a new opacity value
        /// </summary>
        /// <param name="sender">DoubleAnimation, designer's opacity change</param>
        /// <param name="e"></param>
        private void FadedToNonTransparent(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method; this stops the handler running again for the same animation.
            if (sender is DoubleAnimation)
                ((DoubleAnimation)sender).Completed -= new EventHandler(FadedToNonTransparent);

            try
            {
                // The local value is set before the animation is removed so that, once the
                // animation no longer overrides it, opacity stays at 1 and later direct sets take
                // effect.
                this.Opacity = 1;
                this.BeginAnimation(UIElement.OpacityProperty, null);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        /// <summary>
        /// Fades to 30 percent opacity over 200 ms, used with FadeToNonTransparent to dim and
        /// restore the designer.
        /// </summary>
        public void FadeToSemiTransparent()
        {
            try
            {
                DoubleAnimation animation = new DoubleAnimation(.3, new Duration(TimeSpan.FromMilliseconds(200)), FillBehavior.HoldEnd);
                animation.Completed += new EventHandler(FadedToSemiTransparent);
                this.BeginAnimation(UIElement.OpacityProperty, animation, HandoffBehavior.Compose);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        private void FadedToSemiTransparent(object sender, EventArgs e)
        {
            if (sender is DoubleAnimation)
                ((DoubleAnimation)sender).Completed -= new EventHandler(FadedToSemiTransparent);

            try
            {
                // Same pinning as FadedToNonTransparent, with 0.3 as the retained local value.
                this.Opacity = .3;
                this.BeginAnimation(UIElement.OpacityProperty, null);
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }
        #endregion

        /// <summary>
        /// Moves the activity to a new top left coordinate
        /// </summary>
        /// <param name="newLocation"></param>
        internal void MoveActivity(System.Windows.Point newLocation)
        {
            try
            {
                // While the flag is set the call returns immediately; the finally block still runs
                // on this path.
                if (_selfCausedActivityLocationChangeFromView)
                    return;

                // Nothing happens when the requested point equals the current canvas position, so
                // no write back and no events occur.
                if (newLocation.X != Canvas.GetLeft(this) || newLocation.Y != Canvas.GetTop(this))
                {
                    (_parentDesigner.View as ProcessView).ActivityLayoutData(_activity).Location = newLocation.ConvertToSystemDrawingPoint();
                    _selfCausedActivityLocationChangeFromView = true;
                    Canvas.SetLeft(this, newLocation.X);
                    Canvas.SetTop(this, newLocation.Y);

                    if (OnActivityMoved != null)
                        OnActivityMoved(this, EventArgs.Empty);

                    (_parentDesigner as ProcessDesigner).RefreshNoteLinesLinks();
                }
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
            finally
            {
                // Cleared on every exit from the method, including the early return and
                // exceptions.
                _selfCausedActivityLocationChangeFromView = false;
            }
        }

        internal ProcessActivityDesignerMainArea MainArea
        {
            // The child main area, exposed to other designer classes that act on it directly.
            get
            {
                return _mainArea;
            }
        }

        #region Methods        
        /// <summary>
        /// This event is called when the designer is set up as a start activity and sets the start activity up as start activities to amend for not being visible in the process workspace
        /// </summary>
        internal void SetAsStartActivity()
        {
            try
            {
                // The start activity is drawn in a reduced form, and its size is forced past the
                // clamps.
                _mainArea.SetAsStartActivity();

                ProcessActivityDesignerLayoutData pdld = (_parentDesigner as ProcessDesigner).ActivityLayoutData;
                SetWidth(pdld.MinimumWidth, true);
                // Uses the override so the height can be 6 below the minimum; SetHeight's start
                // activity minimum is reduced by the same 6.
                SetHeight(pdld.MinimumHeight - 6, true);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void SetAsInteropActivity()
        {
            try
            {
                // Interop activities only change the main area's presentation; size is left to the
                // normal layout replay.
                _mainArea.SetAsInteropActivity();
            }
            catch (Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        #endregion
        #region MouseMove, MouseLeftButtonDown, MouseLeftButtonUp
        internal void CheckMouseMovement(MouseEventArgs e)
        {
            try
            {
                // Mouse methods forward to the main area and show any exception to the user rather
                // than rethrowing.
                _mainArea.CheckMouseMovement(e);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                _mainArea.CheckMouseLeftButtonDown(e);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void CheckMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
               // Marking the event handled when the pointer is over this control stops it from
               // routing further; the main area still receives it below.
               if (IsMouseOver)
                {
                    e.Handled = true;
                }

                _mainArea.CheckMouseLeftButtonUp(e);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }
        #endregion

        #region DragOver & Drop

        /// <summary>
        /// This method just sees if the mouse is over the top level user control of this designer
        /// </summary>
        /// <param name="e"></param>
        /// <returns>bool if the mouse is over the designer's top level control or not</returns>
        internal bool IsMouseOverOnDrag(DragEventArgs e)
        {
            // Hit test against this control's bounds using strict inequalities, so the edges count
            // as outside: with a width of 200, X of 0 or 200 is outside and 199.5 is inside.
            wpoint mousePosition = e.GetPosition(this);
            if (mousePosition.X > 0 && mousePosition.X < Width &&
                mousePosition.Y > 0 && mousePosition.Y < Height)
            {
                _wasMouseOverOnDrag = true;
            }
            else
            {
                _wasMouseOverOnDrag = false;
            }

            // Every call also records the result in _wasMouseOverOnDrag.
            return _wasMouseOverOnDrag;
        }

        /// <summary>
        /// This drag over event is set up so that when a component is going to be dropped, drops can only occur in the region of the designer.
        /// It also sets up components to draw the insert line at the bottom of the exact predecessor of where the mouse currently is hovering
        /// </summary>
        /// <param name="e"></param>
        internal void CheckOnDragOver(DragEventArgs e)
        {
            // Decides the drop effect while something is dragged over the designer and, for event
            // wizards, records where the new event would be inserted.
            try
            {
                if (IsMouseOverOnDrag(e))
                {
                     // A locked activity refuses drops unless the main area itself is dragging;
                     // the effect is set to None and the event is marked handled.
                     if (!_mainArea.IsDragging && ((PersistableObject)_activity).Locked)
                     {
                         e.Effects = DragDropEffects.None;
                         e.Handled = true;
                         return;
                     }
                     else
                     {
                         // The main area gets the first chance; if it handles the event, or the
                         // parent is dragging activities, the checks below are skipped.
                         _mainArea.CheckOnDragOver(e);

                         if (!e.Handled && !(_parentDesigner as ProcessDesigner).IsDraggingActivities)
                         {
                             bool wizardFormat = false;
                             bool persistableObjectFormat = false;

                             // Scans the offered formats for a toolbox wizard item and for a
                             // persistable object list.
                             foreach (string format in e.Data.GetFormats())
                             {
                                 if (string.Compare(format, typeof(WizardToolboxItem).FullName) == 0)
                                     wizardFormat = true;
                                 if (string.Compare(format, ClipBoardFormats.CF_PersistableObjectFormatList) == 0)
                                     persistableObjectFormat = true;
                             }

                             //persistables cannot be dropped on activities... wizards can, so check if a wizard is being dragged over
                             ToolboxItemWizard itemRetrieved = null;
                             // When neither known format is present, the toolbox service is asked
                             // to deserialize the data, and a resulting ToolboxItemWizard counts
                             // as a wizard.
                             if (!persistableObjectFormat && !wizardFormat)
                             {
                                 IToolboxService toolboxService = _parentDesigner.View.Process.GetService(typeof(IToolboxService)) as IToolboxService;
                                 if (toolboxService != null)
                                 {
                                     itemRetrieved = toolboxService.DeserializeToolboxItem(e.Data) as ToolboxItemWizard;
                                     if (itemRetrieved != null)
                                     {
                                         wizardFormat = true;
                                     }
                                 }
                             }

                             if (wizardFormat)
                             {
                                 //if the wizard requested is not the supported (specified) wizard in the attributes, then do not allow drop
                                 IWizard wizard = null;

                                 if (itemRetrieved != null)
                                 {
                                     wizard = itemRetrieved.CreateWizardInstance();
                                 }
                                 else
                                 {
                                     // With the WizardToolboxItem format the wizard instance is
                                     // read from the data; with a deserialized item a new instance
                                     // is created.
                                     wizard = (e.Data.GetData(typeof(WizardToolboxItem)) as WizardToolboxItem).WizardInstance;
                                 }

                                 //shows all events to tell the user where the event is going to be dropped
                                 if (!_mainArea.IsEventsVisible && _mainArea.EventsArea.EventDesigners.Count > 0)
                                     _mainArea.ShowEvents();

                                 // Only a wizard that can configure this activity gets the Copy
                                 // effect; any other wizard is refused with None.
                                 if (wizard.CanConfigureInstance(_activity))
                                 {
                                     e.Effects = DragDropEffects.Copy;

                                     // The event designer under the pointer is stored with its
                                     // index; -1 when none is found. For example, pointing below
                                     // the event designer at index 1 stores 1, so a drop inserts
                                     // at 2.
                                     _newEventWizardInsertBelowLocation = _mainArea.EventsArea.GetEventInsertLocation(e.GetPosition(_mainArea.EventsArea));
                                     if (_newEventWizardInsertBelowLocation != null)
                                         _mostRecentEventInsertLocation = _mainArea.EventsArea.EventDesigners.IndexOf(_newEventWizardInsertBelowLocation);
                                     else
                                         _mostRecentEventInsertLocation = -1;

                                     // Draws the insertion marker at the pointer's position within
                                     // the events area.
                                     _mainArea.ShowEventInsertLocation(e.GetPosition(_mainArea.EventsArea));
                                 }
                                 else
                                 {
                                     e.Effects = DragDropEffects.None;
                                 }
                             }
                             else if (persistableObjectFormat)
                             {
                                 (_parentDesigner as ProcessDesigner).DeselectAll();
                                 (_parentDesigner as ProcessDesigner).SelectObject(this);

                                 // Dragging persistable objects over the activity makes it the
                                 // only selection and allows copying.
                                 e.Effects = DragDropEffects.Copy;
                             }
                                
                             else if (_activity.WizardDefinition != null ? _activity.WizardDefinition.CanAcceptDataObject(new WizardDataObject(e.Data.ConvertDataObjectForWizardDataObject())) : false)
                             {
                                 // Data the activity's wizard definition accepts is allowed as a
                                 // copy; without a wizard definition this branch is skipped.
                                 e.Effects = DragDropEffects.Copy;
                             }

                             else if (!MelneLinHelper.PerformDragTestForActivity(e))
                             {
                                 // Only a failed MelneLinHelper test changes the effect; otherwise
                                 // the effect proposed by WPF is kept.
                                 e.Effects = DragDropEffects.None;
                             }


                             // do base drag over
                             base.OnDragOver(e);
                             // Marked handled after the base handler so the event does not route
                             // further.
                             e.Handled = true;

                         }

                     }
                }
            }
            catch (Exception exc)
            {
                // Errors during drag-over are shown and swallowed, leaving whatever effect was
                // already set.
                Utilities.DisplayError(exc);
            }
        }

        // The file name is infront of the last backward slash
        #region file
        public static string FileName2(string path)
        {
            // Splits on backslashes and returns the last segment: "C:\Dir\File.txt" gives
            // "File.txt", and a path with no backslash comes back whole.
            try
            {
                // Detect Seprator
                String[] splitPath = path.Split('\\');

                // File name are the last part splited by '\\'
                return splitPath[splitPath.Length - 1];
            }
            catch
            {
                // Any exception, including the one from a null path, returns the input unchanged.
                return path;

            }
        }
        #endregion

        #region FilePath
        /// <summary>
        /// Returns the folder part of a backslash-separated path in lower case, by removing the
        /// file name found by FileName2.
        /// </summary>
        public static string FilePath(string path)
        {
            try
            {
                // Lower-casing comes first, so the result is always lower case: "C:\Dir\File.txt"
                // gives "c:\dir\".
                path = path.ToLower();
                // Get File Name
                string fileName = FileName2(path);

                // Get pure folder path by removing the file name
                return path.Replace(fileName, "");
            }
            catch
            {
                return path;
            }

        }
        #endregion

				/// <summary>
				/// Checks whether the toolbox item being dragged is an interop line component.
				/// </summary>
				internal bool IsInteropLineComponent(DragEventArgs e)
				{
					// Reads the dragged item through the toolbox service; when the service returns
					// no ToolboxItemWizard the item is not an interop line.
					ToolboxItemWizard itemRetrieved = null;
					IToolboxService toolboxService = _parentDesigner.View.Process.GetService(typeof(IToolboxService)) as IToolboxService;
					if (toolboxService != null)
					{
						itemRetrieved = toolboxService.DeserializeToolboxItem(e.Data) as ToolboxItemWizard;
						if (itemRetrieved == null)
							return false;
					}

					bool isInteropLine = false;
					string category = string.Empty;

					// InteropCategory stays empty when the setting is missing, which makes the
					// result false.
					if (itemRetrieved.Settings.ContainsKey("InteropCategory"))
						category = itemRetrieved.Settings["InteropCategory"];

					if (itemRetrieved.Settings.ContainsKey("IsInterop"))
					{
                        // bool.Parse accepts only "true" or "false" text, ignoring case, and
                        // throws otherwise; the exception reaches the caller's catch.
                        isInteropLine = bool.Parse(itemRetrieved.Settings["IsInterop"]);
                    }

					// True only when IsInterop parses to true and the category is exactly "Line",
					// compared case-sensitively.
					if (isInteropLine && category == "Line")
						return true;

					return false;

				}


        /// <summary>
        /// Drop event, will not raise for activity drops or not instantiated wizards (hence event wizards)
        /// </summary>
        /// <param name="e"></param>
        internal void CheckOnDrop(DragEventArgs e)
        {
            try
            {
                // Drop handling runs only when the pointer is inside the designer's bounds, and
                // MelneLinHelper's result decides the initial Handled value.
                if (IsMouseOverOnDrag(e))
                {
                    // Process Activity Drag
                    e.Handled = MelneLinHelper.CheckProcessHelperActivityOnDrop(e, _activity, _parentDesigner as ProcessDesigner);

                    // Allow Start event to accept interop component
                    if (_activity is StartActivity && !IsInteropLineComponent(e))
                        return;

                    // Only non-start activities, or a start activity receiving an interop line
                    // component, reach the main area's drop handling.
                    _mainArea.CheckOnDrop(e);

                    // As in drag-over, the main area's handling or an activity drag in the parent
                    // skips the rest.
                    if (!e.Handled && !(_parentDesigner as ProcessDesigner).IsDraggingActivities)
                    {
                        bool wizardFormat = false;
                        bool persistableObjectFormat = false;
                        bool designersPersistableObjectFormat = false;

                        // The scan stops at the wizard format; the designer's own list format also
                        // counts as a persistable object list.
                        foreach (string format in e.Data.GetFormats())
                        {
                            if (string.Compare(format, typeof(WizardToolboxItem).FullName) == 0)
                            {
                                wizardFormat = true;
                                break;
                            }
                            else
                            {
                                if (string.Compare(format, ClipBoardFormats.CF_PersistableObjectFormatList) == 0)
                                    persistableObjectFormat = true;

                                if (string.Compare(format, ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner) == 0)
                                {
                                    designersPersistableObjectFormat = true;
                                    persistableObjectFormat = true;
                                }
                            }
                        }

                        //persistables cannot be dropped on activities... wizards can, so check if a wizard is being dragged over
                        ToolboxItemWizard itemRetrieved = null;
                        // Same fallback as drag-over: data in no known format is tried as a
                        // serialized toolbox wizard item.
                        if (!persistableObjectFormat && !wizardFormat)
                        {
                            IToolboxService toolboxService = _parentDesigner.View.Process.GetService(typeof(IToolboxService)) as IToolboxService;
                            if (toolboxService != null)
                            {
                                itemRetrieved = toolboxService.DeserializeToolboxItem(e.Data) as ToolboxItemWizard;
                                if (itemRetrieved != null)
                                {
                                    wizardFormat = true;
                                }
                            }
                        }

                        if (wizardFormat)
                        {
                            //if the wizard requested is not the supported (specified) wizard in the attributes, then do not allow drop
                            IWizard wizard = null;

                            if (itemRetrieved != null)
                            {
                                wizard = itemRetrieved.CreateWizardInstance();
                            }
                            else
                            {
                                wizard = (e.Data.GetData(typeof(WizardToolboxItem)) as WizardToolboxItem).WizardInstance;
                            }

                            // Holding Ctrl during the drop asks the wizard to copy properties.
                            bool copyPropertiesNeeded = (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey ? true : false;

                            if (wizard.CanConfigureInstance(_activity))
                            {
                                IWizard wizScoped = wizard;
                                // Caps the recorded index at the last event: with 3 events and a
                                // recorded 5, it becomes 2 and the event is inserted at 3, the
                                // end; a recorded -1 inserts at 0.
                                if ((_mostRecentEventInsertLocation + 1) > _activity.Events.Count) _mostRecentEventInsertLocation = _activity.Events.Count - 1;
                                // The insert position passed to the wizard is the recorded index
                                // plus one, so the new event lands below the designer found in
                                // drag-over.
                                WizardInitializeArgs wizArgs = new WizardInitializeArgs(_activity, copyPropertiesNeeded, _mostRecentEventInsertLocation + 1);
                                (_parentDesigner as ProcessDesigner).RunWizard(wizScoped, wizArgs as object, _activity, copyPropertiesNeeded, new System.Windows.Point(), true, false);

                                // The events strip is opened so the new event is visible, then the
                                // size is persisted excluding the events height.
                                if (!_mainArea.IsEventsVisible)
                                    _mainArea.ShowEvents();

                                SaveHeight();
                            }
                        }
                        else if (persistableObjectFormat)
                        {
                            (_parentDesigner as ProcessDesigner).DeselectAll();
                            (_parentDesigner as ProcessDesigner).SelectObject(this);

                            // For the designer's own format, the object list is taken from
                            // Utilities.GetSelectedItemsDataObject instead of the dropped data;
                            // either list is dropped at the pointer position relative to this
                            // control.
                            if (designersPersistableObjectFormat)
                            {
                                (_parentDesigner as ProcessDesigner).DropPersistableObjectList(Utilities.GetSelectedItemsDataObject().GetData(ClipBoardFormats.CF_PersistableObjectFormatList) as List<Stream>,
                                    e.GetPosition(this), 0);
                            }
                            else
                            {
                                (_parentDesigner as ProcessDesigner).DropPersistableObjectList(e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormatList) as List<Stream>,
                                    e.GetPosition(this), 0);
                            }
                        }
                        else if (_activity.WizardDefinition != null)
                        {
                            // Anything else is handed to the activity's wizard definition when it
                            // has one; without one only the base handler runs.
                            _activity.WizardDefinition.DataObjectReceived(new WizardDataObject(e.Data.ConvertDataObjectForWizardDataObject()));
                        }

                        // Marked handled after the base drop so the event does not route further.
                        base.OnDrop(e);
                        e.Handled = true;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors from a drop, including those from the wizard run, are shown and
                // swallowed.
                Utilities.DisplayError(exc);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// This method is the one firing off when a user press right click over an activity designer or over nothing.
        /// It fires off the event that the process designer is listening to.
        /// </summary>
        /// <param name="e"></param>
        internal void CheckMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                // Right clicks are handled by the main area; exceptions are shown and swallowed.
                _mainArea.CheckMouseRightButtonDown(e);
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void SetAsNonPrimarySelected()
        {
            try
            {
                if (_mainArea != null)
                    _mainArea.SetAsNonPrimarySelected();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void SetAsPrimarySelected()
        {
            try
            {
                _mainArea.SetAsPrimarySelected();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal void FullyUnbind()
        {
            try
            {
                // Errors raised while disposing are shown instead of thrown.
                Dispose();
            }
            catch (System.Exception exc)
            {
                Utilities.DisplayError(exc);
            }
        }

        internal Grid Icon
        {
            get
            {
                return _mainArea.Icon;
            }
        }

        internal System.Windows.Media.Color MainColor
        {
            get
            {
                // Read from the layout data on every access and converted to a WPF colour.
                return (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity).MainColor.ConvertToSystemWindowsMediaColor();
            }

        }

        internal void ChangeColor(System.Windows.Media.Color newMainColor)
        {
            ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
            // Repaints with a new main colour and the stored font, button and selection colours;
            // nothing is written to the layout data here.
            _mainArea.ChangeColor(newMainColor, pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.FontColor.ConvertToSystemWindowsMediaColor(), pvald.ButtonsColor.ConvertToSystemWindowsMediaColor(), pvald.SelectionColor.ConvertToSystemWindowsMediaColor());
        }

        internal void ChangeColor(System.Windows.Media.Color newColor, System.Windows.Media.Color fontNameColor, System.Windows.Media.Color fontDescriptionColor, System.Windows.Media.Color buttonsColor, System.Windows.Media.Color selectionColor)
        {
            // Repaints only; SaveColorChanges is the separate call that stores colours in the
            // layout data.
            _mainArea.ChangeColor(newColor, fontNameColor, fontDescriptionColor, buttonsColor, selectionColor);
        }

        internal void SaveColorChanges(System.Windows.Media.Color newMainColor)
        {
            ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
            // Stores only the main colour; the other stored colours are left as they are.
            pvald.MainColor = newMainColor.ConvertToSystemDrawingColor();
        }

        /// <summary>
        /// One font colour is stored for both the name and the description text; the layout data
        /// holds a single FontColor.
        /// </summary>
        internal void SaveColorChanges(System.Windows.Media.Color newColor, System.Windows.Media.Color fontNameColor, System.Windows.Media.Color buttonsColor, System.Windows.Media.Color newSelectionColor)
        {
            ProcessViewActivityLayoutData pvald = (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity);
            pvald.MainColor = newColor.ConvertToSystemDrawingColor();
            pvald.FontColor = fontNameColor.ConvertToSystemDrawingColor();
            pvald.ButtonsColor = buttonsColor.ConvertToSystemDrawingColor();
            pvald.SelectionColor = newSelectionColor.ConvertToSystemDrawingColor();
        }

        /// <summary>
        /// Shows a new image icon on the main area; SaveIcon is the separate call that stores one.
        /// </summary>
        internal void ChangeIcon(Image newIcon)
        {
            _mainArea.ChangeIcon(newIcon);
        }

        /// <summary>
        /// String form of ChangeIcon, paired with the XAML icon case in pvald_PropertyChanged.
        /// </summary>
        internal void ChangeIcon(string newIcon)
        {
            _mainArea.ChangeIcon(newIcon);
        }

        /// <summary>
        /// Image and XAML string icons are saved through the main area.
        /// </summary>
        internal void SaveIcon(Image newIcon)
        {
            _mainArea.SaveIcon(newIcon);
        }

        internal void SaveIcon(string newXamlIcon)
        {
            _mainArea.SaveIcon(newXamlIcon);
        }

        /// <summary>
        /// Line mode switching is done entirely by the main area.
        /// </summary>
        internal void SwitchToLineMode(bool forced)
        {
            _mainArea.SwitchToLineMode(forced);
        }

        internal void SwitchToNonLineMode(bool forced)
        {
            _mainArea.SwitchToNonLineMode(forced);
        }

        internal void SaveHeight()
        {
            // The flag keeps pvald_PropertyChanged from applying the UserSize notification this
            // write causes back onto the designer.
            _skipPropertyChangedEvent = true;
            (_parentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_activity).UserSize = new sdsize((int)Width, (int)Height - (int)GetEventsHeight());
            _skipPropertyChangedEvent = false;

            // Raises HeightChanged when the height differs from the last reported value.
            OnHeightChanged();
        }

        internal bool WasJustDraggedAndDropped
        {
            get
            {
                // Only stored and returned; nothing in this class reads it.
                return _wasJustDraggedAndDropped;
            }
            set
            {
                _wasJustDraggedAndDropped = value;
            }
        }

        #region Key Events
        internal bool WasMouseOverOnDrag
        {
            get
            {
                return _wasMouseOverOnDrag;
            }
            set
            {
                _wasMouseOverOnDrag = value;
            }
        }

        internal void CheckKeyDown(KeyEventArgs e)
        {
            // Key events are handled by the main area.
            _mainArea.CheckKeyDown(e);
        }

        internal void CheckKeyUp(KeyEventArgs e)
        {
            _mainArea.CheckKeyUp(e);
        }
        #endregion

        internal ProcessEventDesigner NewEventWizardInsertBelowLocation
        {
            get
            {
                // Written by CheckOnDragOver and readable from outside; CheckOnDrop uses only the
                // index recorded with it.
                return _newEventWizardInsertBelowLocation;
            }
            set
            {
                _newEventWizardInsertBelowLocation = value;
            }
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor, disposes the main area and clears
        /// references so later calls on this designer fail.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_mainArea != null)
                {
                    // The resize handler is removed before the main area is disposed.
                    _mainArea.OnMainAreaResized -= _mainArea_OnMainAreaResized;
                    _mainArea.Dispose();
                }

                if (_activity != null)
                {
                    _activity.PropertyChanged -= _activity_PropertyChanged;

                    if (_activity.Site != null)
                    {
                        // The change service is looked up through the activity's site here; when
                        // there is no site or no service, that handler is left attached.
                        IComponentChangeService icgs = _activity.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                        if (icgs != null)
                        {
                            icgs.ComponentChanged -= icgs_ComponentChanged;
                            icgs = null;
                        }
                    }

                    if (_parentDesigner != null && _parentDesigner is ProcessDesigner && _parentDesigner.View != null)
                    {
                        // Layout data is fetched again from the parent's process view, and its
                        // handler is removed only when the data exists.
                        ProcessViewActivityLayoutData pvald = ((ProcessDesigner)_parentDesigner).ProcessView.ActivityLayoutData(_activity);
                        if (pvald != null)
                            pvald.PropertyChanged -= pvald_PropertyChanged;
                    }
                }

                _newEventWizardInsertBelowLocation = null;

                _mainArea = null;
                _activity = null;
                _parentDesigner = null;
                _insertEvent = null;

                // Clearing both events drops every outside subscriber held by this designer.
                HeightChanged = null;
                OnActivityMoved = null;
            }

            // The base class is disposed last, after this class's references are already cleared.
            base.Dispose(disposing);
        }

        internal Event InsertEvent
        {
            get
            {
                return _insertEvent;
            }
            set
            {
                _insertEvent = value;
            }
        }

        internal void LockMovement()
        {
            _mainArea.LockMovement();
        }

        internal void DisableLineDrawing()
        {
            _mainArea.DisableLineDrawing();
        }

        /// <summary>
        /// True as soon as one of the activity's events is a ClientEvent; an activity with no
        /// events gives false.
        /// </summary>
        internal bool HasClientEvent
        {
            get
            {
                foreach (Event e in _activity.Events)
                {
                    if (e is ClientEvent)
                        return true;
                }

                return false;
            }
        }

        #region Height changed
        /// <summary>
        /// Reports the previous and current height and then moves the baseline; with no subscribers
        /// the baseline is not updated.
        /// </summary>
        internal void OnHeightChanged()
        {
            // For example, a baseline of 120 and a height of 160 raise the event with (120, 160)
            // and set the baseline to 160, so a repeated call raises nothing.
            if (HeightChanged != null && _previousHeight != Height)
            {
                HeightChanged(this, new ProcessActivityDesignerHeightChangedEventArgs(_previousHeight, Height));
                _previousHeight = Height;
            }
        }
        #endregion


        /// <summary>
        /// Finds the event designer drawn for a given event by comparing Guids in "B" form; returns
        /// null when no designer matches.
        /// </summary>
        protected internal ProcessEventDesigner GetProcessEventDesigner(Event @event)
        {
            foreach (ProcessEventDesigner ped in _mainArea.EventsArea.EventDesigners)
            {
                if (ped.Event.Guid.ToString("B") == @event.Guid.ToString("B"))
                {
                    return ped;
                }
            }

            return null;
        }


        #region Public Methods

        /// <summary>
        /// Layer setup is delegated to the main area.
        /// </summary>
        internal void SetupForCurrentLayer(bool isOverridden)
        {
            _mainArea.SetupForCurrentLayer(isOverridden);
        }

        internal void HideOverriddenForCurrentLayer()
        {
            _mainArea.HideOverriddenForCurrentLayer();
        }

        #endregion

        /// <summary>
        /// Creates a note for this activity when it has none; otherwise shows or hides all of its
        /// notes together.
        /// </summary>
        internal void ToggleNotes()
        {
            List<TextLabel> notes = (_parentDesigner as ProcessDesigner).GetNotesForK2Object(_activity);

            // The new note is placed at the activity's top-left corner with the default note size
            // and scrolled into view.
            if (notes.Count == 0)
            {
                TextLabel newNote = (_parentDesigner as ProcessDesigner).AddNote(Guid.NewGuid().ToString(), _activity.Guid.ToString("B"), VisualDesigners.Resources.NewNote,
                    new Point(Canvas.GetLeft(this), Canvas.GetTop(this)), ProcessViewNoteLayoutData.DefaultSize.ConvertToSystemWindowsSize(), true, true);

                if (newNote != null)
                    newNote.BringIntoView();
            }
            else
            {
                bool? someNotVisible = null;
                TextLabel lastTextLabelInEnumeration = null;
                foreach (TextLabel textLabel in notes)
                {
                    ProcessViewNoteLayoutData noteLayout = (lastTextLabelInEnumeration = textLabel).Tag as ProcessViewNoteLayoutData;

                    // The first note decides for all of them: if it is hidden, every note is
                    // shown, and if it is visible, every note is hidden. Notes [hidden, visible]
                    // become both visible.
                    if (someNotVisible == null)
                        someNotVisible = !noteLayout.Visible;

                    noteLayout.Visible = someNotVisible ?? true;
                }

                // The last note is brought into view even when the notes were just hidden.
                if (lastTextLabelInEnumeration != null)
                    lastTextLabelInEnumeration.BringIntoView();
            }
        }

        /// <summary>
        /// Keeps the designer inside a lane spanning left to left plus width, moving it to the
        /// lane's left edge at the same top when it crosses either side.
        /// </summary>
        internal void CheckLeftForSwimlanes(double left, double width)
        {
            // With a lane at 100 of width 300, a 50-wide activity at 380 ends at 430, past 400, so
            // it moves to x 100.
            if (Canvas.GetLeft(this) < left || (Canvas.GetLeft(this) + this.Width) > (left + width))
            {
                MoveActivity(new Point(left, Canvas.GetTop(this)));
            }
        }

        /// <summary>
        /// Refuses drag entry on locked or start activities unless the main area is dragging, and
        /// temporarily expands a minimized designer so its drop targets show.
        /// </summary>
        internal void CheckOnDragEnter(DragEventArgs e)
        {
            if (IsMouseOverOnDrag(e))
            {
                if(!_mainArea.IsDragging)
                {
                    // Marking the event handled without changing the effect stops further routing
                    // of the entry.
                    if (((PersistableObject)_activity).Locked || _activity is StartActivity)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // if the activity is minimizeed then make it to the maximized mode
                if (_mainArea.IsMinimized)
                {
                    // The flag lets CheckOnDragLeave restore the minimized state when the pointer
                    // leaves.
                    _mainArea.MakeMaximized();
                    _wasMinimized = true;
                }
            }
        }

        /// <summary>
        /// While the pointer is still inside the bounds, locked and start activities mark the leave
        /// handled; once outside, a designer expanded on entry is minimized again.
        /// </summary>
        internal void CheckOnDragLeave(DragEventArgs e)
        {
            if (IsMouseOverOnDrag(e))
            {
                if (!_mainArea.IsDragging)
                {
                    if (((PersistableObject)_activity).Locked || _activity is StartActivity)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            else
            {
                // if the activity was minimized back to minimized mode
                if (_wasMinimized)
                {
                    // Cleared before minimizing so a later leave does not minimize it again.
                    _wasMinimized = false;
                    _mainArea.MakeMinimized();
                }
            }
        }

        internal void StopDragging()
        {
            // Stops the main area's drag state.
            _mainArea.StopDraggin();
        }

        /// <summary>
        /// Hides every note attached to this activity by setting each note's layout data to not
        /// visible.
        /// </summary>
        internal void HideNotes()
        {
            foreach (TextLabel textLabel in (_parentDesigner as ProcessDesigner).GetNotesForK2Object(_activity))
            {
                (textLabel.Tag as ProcessViewNoteLayoutData).Visible = false;
            }
        }

    }
}
