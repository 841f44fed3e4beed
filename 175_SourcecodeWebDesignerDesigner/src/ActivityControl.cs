using static Sourcecode.WebDesigner.Designer.MainApplication;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.ActivityIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// A step on the designer's canvas: its icon, name and destinations. Built on a line with no
    /// target it is that line's drop box instead, with no Activity: a step, a wizard or a
    /// destination dropped on it, or people picked in it, make the step the line leads to.
    /// </summary>
    public partial class ActivityControl : UserControl, IDragDrop, IDisposable
    {
        private const string c_userIcon = "<USER>";
        private const string c_groupIcon = "<GROUP>";
        private const string c_originatorIcon = "<ORIGINATOR>";
        private const string c_runtimeIcon = "<RUNTIME>";

        private DesignerControl _parentControl;
        private Activity _activity;
        private LineControl _parentLine;
        private ISelectionService _selectionService;
        private bool _isDisposed;
        private bool _isSelected;
        private bool _showName = true;
        private bool _showDestinations = true;
        private bool _isZoomedOut;
        private double _opacityTarget = 1;

        /// <summary>
        /// The drop box at the end of a line with no target.
        /// </summary>
        public ActivityControl(DesignerControl parentControl, LineControl parentLine)
        {
            _parentControl = parentControl;
            _parentLine = parentLine;
            InitializeComponent();
            Icon.Content = new DropZoneButton();
            BottomSection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The step's control; icon is the key GetProperIcon gives for the step. The control
        /// follows the step's name, destinations and selection until it is disposed.
        /// </summary>
        public ActivityControl(DesignerControl parentControl, Activity activity, string icon)
        {
            _parentControl = parentControl;
            _activity = activity;
            InitializeComponent();

            _activity.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(Activity_PropertyChanged);
            _activity.DestinationSets.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(DestinationSets_ItemAdded);
            _activity.DestinationSets.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(DestinationSets_ItemRemoved);
            _selectionService = (_activity.Parent as Process).SelectionService;
            _selectionService.SelectionChanged += new EventHandler(SelectionService_SelectionChanged);
            foreach (DestinationSet set in _activity.DestinationSets)
            {
                set.Destinations.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Destination>>(Destinations_Changed);
                set.Destinations.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Destination>>(Destinations_Changed);
            }

            Icon.Content = CreateIcon(icon);
            UpdateTexts();
        }

        #region Properties

        public Activity Activity
        {
            get { return _activity; }
        }

        /// <summary>
        /// The line whose drop box this is; null for a step.
        /// </summary>
        public LineControl ParentLine
        {
            get { return _parentLine; }
        }

        /// <summary>
        /// The element the step's menus open beside.
        /// </summary>
        public UIElement PopupMenuLocation
        {
            get { return ClickCanvas; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region Icons and texts

        /// <summary>
        /// A wizard step shows its wizard's image. A client step shows who does it: a user chosen
        /// at run time, the originator alone, a group (several people, or a group or role), or
        /// one user.
        /// </summary>
        internal static string GetProperIcon(Activity activity)
        {
            if (!string.IsNullOrEmpty(activity.WizardEventXml))
            {
                return activity.WizardDropImage;
            }
            if (activity.SpecifyUsersAtRuntime)
            {
                return c_runtimeIcon;
            }
            Destination[] destinations = activity.DestinationSets.SelectMany(set => set.Destinations).ToArray();
            if (destinations.Length > 1)
            {
                return c_groupIcon;
            }
            if (destinations.Length == 1)
            {
                switch ((destinations[0].Type ?? string.Empty).ToUpper())
                {
                    case "ORIGINATOR":
                        return c_originatorIcon;
                    case "GROUP":
                    case "ROLE":
                        return c_groupIcon;
                }
            }
            return c_userIcon;
        }

        private static UserControl CreateIcon(string icon)
        {
            switch (icon)
            {
                case c_runtimeIcon:
                    return new PeopleIcons.RuntimeUserIconBig();
                case c_groupIcon:
                    return new PeopleIcons.UserGroupIconBig();
                case c_originatorIcon:
                    return new PeopleIcons.OriginatorIconBig();
                case c_userIcon:
                    return new PeopleIcons.UserIconBig();
                default:
                    return new ServerWizardIcon(icon, ServerWizardIconSizes.s40);
            }
        }

        private void UpdateIcon()
        {
            Icon.Content = CreateIcon(GetProperIcon(_activity));
        }

        private void UpdateTexts()
        {
            NameText.Text = _activity.DisplayName;
            DestinationText.Text = _activity.SpecifyUsersAtRuntime
                ? Sourcecode.WebDesigner.Designer.Resources.Destination_RuntimeUser
                : string.Join(", ", _activity.DestinationSets.SelectMany(set => set.Destinations).Select(d => string.IsNullOrEmpty(d.DisplayName) ? d.Name : d.DisplayName).ToArray());
            UpdateNameDestVisiblity(_showName, _showDestinations);
        }

        /// <summary>
        /// Shows or hides the step's name and destinations, as the designer's options say. A
        /// zoomed out designer shows neither.
        /// </summary>
        internal void UpdateNameDestVisiblity(bool showName, bool showDestinations)
        {
            _showName = showName;
            _showDestinations = showDestinations;
            if (_activity == null)
            {
                return;
            }
            NameText.Visibility = showName && !_isZoomedOut ? Visibility.Visible : Visibility.Collapsed;
            DestinationText.Visibility = showDestinations && !_isZoomedOut && !string.IsNullOrEmpty(DestinationText.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A step with no destination gets the originator, the default destination, in its
        /// first task group.
        /// </summary>
        internal void CreateDefaultDestinationIcon()
        {
            if (_activity.DestinationSets.Count == 0)
            {
                _activity.DestinationSets.Add(new DestinationSet(Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultName));
            }
            if (_activity.DestinationSets[0].Destinations.Count == 0)
            {
                Destination originator = new Destination(Sourcecode.WebDesigner.Designer.Resources.Destination_Originator);
                originator.Name = Sourcecode.WebDesigner.Designer.Resources.Destination_Originator;
                originator.DisplayName = Sourcecode.WebDesigner.Designer.Resources.Destination_Originator;
                originator.Type = "ORIGINATOR";
                originator.DisplayType = "ORIGINATOR";
                originator.DestinationType = "ORIGINATOR";
                _activity.DestinationSets[0].Destinations.Add(originator);
            }
            UpdateIcon();
            UpdateTexts();
        }

        void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayName":
                    UpdateTexts();
                    break;
                case "SpecifyUsersAtRuntime":
                case "WizardEventXml":
                case "WizardDropImage":
                    UpdateIcon();
                    UpdateTexts();
                    break;
            }
        }

        void DestinationSets_ItemAdded(object sender, EventedListItemAddedEventArgs<DestinationSet> e)
        {
            e.Value.Destinations.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Destination>>(Destinations_Changed);
            e.Value.Destinations.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Destination>>(Destinations_Changed);
            UpdateIcon();
            UpdateTexts();
        }

        void DestinationSets_ItemRemoved(object sender, EventedListItemRemovedEventArgs<DestinationSet> e)
        {
            e.Value.Destinations.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<Destination>>(Destinations_Changed);
            e.Value.Destinations.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<Destination>>(Destinations_Changed);
            UpdateIcon();
            UpdateTexts();
        }

        void Destinations_Changed(object sender, EventArgs e)
        {
            UpdateIcon();
            UpdateTexts();
        }

        #endregion

        #region Selection and highlighting

        void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            if (_selectionService.Selection.Contains(_activity))
                Select();
            else
                Deselect();
        }

        internal void Select()
        {
            _isSelected = true;
            SelectionBorder.Visibility = Visibility.Visible;
        }

        internal void Deselect()
        {
            _isSelected = false;
            SelectionBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Instantly means zero time. Otherwise fading out uses the fade-out delay and fading back
        /// in uses the remove delay; the opacity stays at the target once the animation ends.
        /// </summary>
        internal void StartOpacityFade(double opacity, bool instantly, bool isFadeToTransparent)
        {
            _opacityTarget = opacity;
            double milliseconds = instantly ? 0 : (isFadeToTransparent ? MainApplicationControl.HighlighFadeout : MainApplicationControl.HighlightRemoveTimeDelay);
            DoubleAnimation fade = new DoubleAnimation(opacity, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            fade.Completed += delegate(object sender, EventArgs e)
            {
                LayoutRoot.BeginAnimation(OpacityProperty, null);
                LayoutRoot.Opacity = _opacityTarget;
            };
            LayoutRoot.BeginAnimation(OpacityProperty, fade);
        }

        /// <summary>
        /// Brings the step in front of its neighbours, so a panel it rolls out is not covered.
        /// </summary>
        internal void SetZOrder()
        {
            Panel.SetZIndex(this, 10000);
            if (Parent is UIElement)
                Panel.SetZIndex((UIElement)Parent, 10000);
        }

        internal void ResetZOrder()
        {
            Panel.SetZIndex(this, 0);
            if (Parent is UIElement)
                Panel.SetZIndex((UIElement)Parent, 0);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_parentControl == null)
                return;
            _parentControl.ShowActivityLines(this, _parentLine);
            _parentControl.HighlightActivity(this);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_parentControl == null)
                return;
            if (_activity != null)
                _parentControl.HideActivityLines(this);
            else
                _parentControl.ShowActivityLines(this, _parentLine);
            _parentControl.UnhighlightActivity();
        }

        /// <summary>
        /// A zoomed out designer shows only the icons.
        /// </summary>
        internal void ZoomOut()
        {
            _isZoomedOut = true;
            UpdateNameDestVisiblity(_showName, _showDestinations);
        }

        internal void ZoomIn()
        {
            _isZoomedOut = false;
            UpdateNameDestVisiblity(_showName, _showDestinations);
        }

        /// <summary>
        /// Lines that run back upward attach below the step's name and destinations.
        /// </summary>
        internal double GetBottomSectionHeightForLines()
        {
            return BottomSection.Visibility == Visibility.Visible ? BottomSection.ActualHeight : 0;
        }

        #endregion

        #region Mouse and keyboard

        /// <summary>
        /// Whether the pointer is over the step's icon.
        /// </summary>
        internal bool IsMouseOver(MouseEventArgs e)
        {
            Point p = e.GetPosition(ClickCanvas);
            return p.X > 0 && p.X < ClickCanvas.ActualWidth && p.Y > 0 && p.Y < ClickCanvas.ActualHeight;
        }

        /// <summary>
        /// A line's label may not be dropped onto a step.
        /// </summary>
        internal bool CanMoveLineTextToLocation(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            return !(p.X > 0 && p.X < ActualWidth && p.Y > 0 && p.Y < ActualHeight);
        }

        /// <summary>
        /// A click selects the step (Ctrl adds it to the selection) and starts dragging it; a
        /// drag dropped on an empty part of the canvas asks to delete it.
        /// </summary>
        private void ClickCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MainApplicationControl.IsLocked)
                return;
            MainApplicationControl.CheckNavigatorHide();
            if (_activity == null)
            {
                e.Handled = true;
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                _selectionService.Clear();
            if (!_selectionService.Selection.Contains(_activity))
                _selectionService.Add(_activity);

            Page.MainPage.PrepareForDragDrop(this, CreateIcon(GetProperIcon(_activity)), _activity, e, new Page.OnDragDropCompleted(OnDragDropCompleted));
            e.Handled = true;
        }

        /// <summary>
        /// A click on a drop box opens the people picker; people picked there make the step.
        /// </summary>
        private void ClickCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_activity != null || MainApplicationControl.IsLocked)
                return;

            ActivityWhoControl who = new ActivityWhoControl(false);
            who.Initialize(this, null);
            Popup popup = Page.MainPage.ShowPopup(who, PopupMenuLocation, false);
            EventHandler hidden = null;
            hidden = delegate(object a, EventArgs b)
            {
                who.Hidden -= hidden;
                who.Dispose();
                popup.IsOpen = false;
            };
            who.Hidden += hidden;
            who.Show();
            e.Handled = true;
        }

        private void OnDragDropCompleted(MouseEventArgs e)
        {
            _parentControl?.CancelDragging();
        }

        internal new void OnKeyDown(KeyEventArgs e)
        {
            if (_activity != null && _isSelected && e.Key == Key.Delete && _selectionService.Selection.Length == 1)
            {
                AskToDelete();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A step's menu opens when the right click lands on it; a drop box leaves the click to
        /// the line's menu.
        /// </summary>
        internal void OnContextMenu(ContextMenuEventArgs e)
        {
            if (_activity == null)
                return;

            ActivityPopupControl menu = new ActivityPopupControl(this, _activity);
            Popup popup = Page.MainPage.ShowPopup(menu, PopupMenuLocation, false, PopupAnimations.Normal, new Point(0, 0), false);
            EventHandler closed = null;
            closed = delegate(object a, EventArgs b)
            {
                menu.Closed -= closed;
                menu.Dispose();
                popup.IsOpen = false;
            };
            menu.Closed += closed;
            e.Handled = true;
        }

        #endregion

        #region Creating and deleting

        /// <summary>
        /// Makes the step this drop box stands for: a new step one level below the line's
        /// source, named after the first free "Activity", "Activity1", ..., with one task group.
        /// </summary>
        internal Activity CreateActivity()
        {
            Process process = MainApplicationControl.Process;
            Line line = _parentLine.Line;
            Activity activity = new Activity(process, line.From.Level + 1, line);

            string baseName = "Activity";
            string name = baseName;
            int counter = 0;
            while (process.Activities.Any(a => string.Compare(a.DisplayName, name, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                name = baseName + (++counter);
            }
            activity.DisplayName = name;
            activity.Name = name;
            activity.DestinationSets.Add(new DestinationSet(Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultName));

            _parentLine.SetToActivity(activity, false, false);
            return activity;
        }

        internal void AskToDelete()
        {
            MessageBoxControl mc = Page.MainPage.ShowMessage(_activity.FromLines.Count == 1 ? Sourcecode.WebDesigner.Designer.Resources.Message_DeleteActivityWithOneParent : Sourcecode.WebDesigner.Designer.Resources.Message_DeleteActivity, true);
            EventHandler yes = null;
            yes = delegate(object a, EventArgs b)
            {
                Delete();
                mc.YesClicked -= yes;
                mc.Dispose();
            };
            mc.YesClicked += yes;
        }

        /// <summary>
        /// Removes the step, reconnecting its children to its parent where it has only one.
        /// </summary>
        internal void Delete()
        {
            _activity.Delete(true);
            MainApplicationControl.Designer.Refresh();
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Over the icon a drop box takes a step, a wizard or a destination; a step takes a
        /// wizard, a destination or outcomes.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (!IsMouseOver(e))
            {
                DropHighlight.Visibility = Visibility.Collapsed;
                return null;
            }

            bool accepts = dragData is WizardTemplate || dragData is DestinationTemplate ||
                (_activity == null ? dragData is Activity : dragData is OutcomeTemplate);
            DropHighlight.Visibility = accepts ? Visibility.Visible : Visibility.Collapsed;
            return accepts ? this : null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            DropHighlight.Visibility = Visibility.Collapsed;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            DropHighlight.Visibility = Visibility.Collapsed;

            if (dragData is Activity)
                DropActivity(dragData as Activity);
            else if (dragData is WizardTemplate)
                DropWizard(dragData as WizardTemplate);
            else if (dragData is DestinationTemplate)
                DropDestination(dragData as DestinationTemplate);
            else if (dragData is OutcomeTemplate)
                DropOutcomes(dragData as OutcomeTemplate);
        }

        /// <summary>
        /// Moves the step to the end of this drop box's line, or, with Ctrl, puts a copy there.
        /// A move is refused when the step lies upstream of the line, which would make a cycle.
        /// </summary>
        private void DropActivity(Activity source)
        {
            Line line = _parentLine.Line;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Activity copy = source.Copy(line.From.Level + 1);
                _parentLine.SetToActivity(copy, false, false);
                if (!copy.FromLines.Contains(line))
                    copy.FromLines.Add(line);
            }
            else
            {
                if (IsUpstream(line.From, source))
                    return;
                while (source.FromLines.Count > 0)
                {
                    source.FromLines[0].To = null;
                }
                source.FromLines.Clear();
                long oldLevel = source.Level;
                long levelAdjust = line.From.Level + 1 - source.Level;
                source.Level = line.From.Level + 1;
                source.UpdateChildLevels(oldLevel, levelAdjust);
                _parentLine.SetToActivity(source, false, false);
                if (!source.FromLines.Contains(line))
                    source.FromLines.Add(line);
            }
            MainApplicationControl.Designer.Refresh();
        }

        private static bool IsUpstream(Activity from, Activity activity)
        {
            if (from == activity)
                return true;
            foreach (Line l in from.FromLines)
            {
                if (l.From != null && l.From.Level < from.Level && IsUpstream(l.From, activity))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches the wizard's event and opens its wizard: on a drop box for a new step that a
        /// cancel removes again, on a step for that step, which a cancel restores.
        /// </summary>
        private void DropWizard(WizardTemplate template)
        {
            FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
            client.GetWizardXmlCompleted += delegate(object sender, FrameworkInterop.GetWizardXmlCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + e.Error.Message);
                    return;
                }
                XDocument result = XDocument.Parse(e.Result);
                if (result.Root.Name == "Error" || result.Root.Name == "error")
                {
                    Page.MainPage.ShowMessage(Page.GetErrorMessage(result));
                    return;
                }

                bool isNew = _activity == null;
                Activity activity = isNew ? CreateActivity() : _activity;
                if (!isNew)
                    activity.BackupForOnDropRevert();
                activity.WizardEventXml = e.Result;
                activity.WizardDropImage = template.Image;
                activity.WizardWizardImage = template.Image;
                activity.CustomClient = template.WizardEventType == WizardTemplate.WizardEventTypes.Client;
                MainApplicationControl.ShowWizard(activity, true, isNew, true);
            };
            client.GetWizardXmlAsync(template.Id, MainApplicationControl.QueryString, template.WizardType);
        }

        /// <summary>
        /// The client step item makes a new client step; a person makes one for them on a drop
        /// box, or joins the step's first task group.
        /// </summary>
        private void DropDestination(DestinationTemplate template)
        {
            bool isNew = _activity == null;
            Activity activity = isNew ? CreateActivity() : _activity;
            if (template.Type == "<CLIENTSTEP>")
            {
                if (isNew)
                    CreateDefaultDestination(activity);
                MainApplicationControl.ShowWizard(activity, isNew, isNew, false);
                return;
            }

            if (template.Type == "RUNTIME" || template.Type == "<RUNTIME>")
            {
                activity.SpecifyUsersAtRuntime = true;
            }
            else
            {
                if (activity.DestinationSets.Count == 0)
                    activity.DestinationSets.Add(new DestinationSet(Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultName));
                Destination destination = new Destination(template.Label);
                destination.Name = template.Name;
                destination.DisplayName = template.DisplayName;
                destination.Email = template.Email;
                destination.Resolver = template.Resolver;
                destination.Type = template.Type;
                destination.DisplayType = template.DisplayType;
                destination.DestinationType = template.DestinationType;
                destination.ImageName = template.ImageName;
                destination.Data = template.Data;
                destination.PluginData = template.Plugin != null ? template.Plugin.GetXml() : string.Empty;
                activity.DestinationSets[0].Destinations.Add(destination);
            }
            if (isNew)
                MainApplicationControl.ShowWizard(activity, true, true, false);
        }

        private static void CreateDefaultDestination(Activity activity)
        {
            ActivityControl control = MainApplicationControl.GetActivityControl(activity);
            if (control != null)
                control.CreateDefaultDestinationIcon();
        }

        /// <summary>
        /// Loads the outcome template and gives the step its outcomes.
        /// </summary>
        private void DropOutcomes(OutcomeTemplate template)
        {
            EventHandler loaded = null;
            EventHandler failed = null;
            loaded = delegate(object sender, EventArgs e)
            {
                template.OutcomeXmlLoaded -= loaded;
                template.OutcomeXmlLoadedError -= failed;
                if (_activity == null)
                    return;
                MainApplicationControl.ApplyOutcomeToActivity(template.OutcomeXml, _activity, _activity.FromLines.Count > 0 ? _activity.FromLines[0] : null, this);
                MainApplicationControl.Designer.Refresh();
            };
            failed = delegate(object sender, EventArgs e)
            {
                template.OutcomeXmlLoaded -= loaded;
                template.OutcomeXmlLoadedError -= failed;
                Page.MainPage.ShowMessage(template.OutcomeXmlLoadError, false);
            };
            template.OutcomeXmlLoaded += loaded;
            template.OutcomeXmlLoadedError += failed;
            template.LoadOutcomeXml();
        }

        #endregion

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;

            if (_activity != null)
            {
                _activity.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(Activity_PropertyChanged);
                _activity.DestinationSets.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(DestinationSets_ItemAdded);
                _activity.DestinationSets.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(DestinationSets_ItemRemoved);
                _selectionService.SelectionChanged -= new EventHandler(SelectionService_SelectionChanged);
                foreach (DestinationSet set in _activity.DestinationSets)
                {
                    set.Destinations.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<Destination>>(Destinations_Changed);
                    set.Destinations.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<Destination>>(Destinations_Changed);
                }
            }
            _activity = null;
            _parentLine = null;
            _parentControl = null;
        }
    }
}
