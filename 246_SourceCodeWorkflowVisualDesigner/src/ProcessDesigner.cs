/*
 * Builds and drives the WPF design surface for a ProcessView. Initialize rejects any component
 * that is not a ProcessView, sizes the surface from the view's canvas size and stacks child
 * canvases for the process, lines, activities and notes. It then subscribes to the component
 * change service, the view's commands and the process's events. Notes are TextLabel controls whose
 * Tag holds their ProcessViewNoteLayoutData: label edits are written back to that data, and
 * RefreshNoteLinesLinks redraws a dashed link from each visible note to its activity, event or
 * line. The ConnectActivities command chains the selected activities with new lines inside one
 * designer transaction. The note collections and designer lists are created only in Initialize, so
 * the code that reads them must not run before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.DesignerFramework;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        /// <summary>
        /// Set from the readOnly argument of Initialize. When true, Initialize skips the component
        /// change and selection subscriptions and instead adds the existing activities and lines
        /// itself by calling icgs_ComponentAdded for each.
        /// </summary>
        private bool _isReadonly;

        private Popup _currentPreviewProcess;

        /// <summary>
        /// Initialize adds these canvases in the order process, lines, activities, then notes, so
        /// later ones draw above earlier ones and activities sit on top of lines.
        /// </summary>
        protected Canvas _linesContainer;
        protected Canvas _activitiesContainer;
        private Canvas _processsContainer;
        private Canvas _swimlanesContainer;

        /// <summary>
        /// Created in the constructor rather than in Initialize, so it exists even before a
        /// component is attached.
        /// </summary>
        private List<PropertyWizardDefinition> _subscribedPropertyWizDefs;

        public readonly double IndentSize = 100;
        private int _copyActivityIndentSize = 20;

        /// <summary>
        /// Checked by the size, location and text handlers of note labels; while false, edits to a
        /// label stay on screen only and are not copied into its ProcessViewNoteLayoutData.
        /// </summary>
        private bool _sendMessageToObjectModelForNotePropertyChanges = true;

        private string _shapeString = "";
        private Stack<Cursor> _cursorStack = new Stack<Cursor>();

        /// <summary>
        /// True only while no left-button mouse action is in progress; Initialize sets this state.
        /// </summary>
        internal bool NoMouseAction
        {
            get { return _currentMouseAction == MouseLeftButtonActions.NoAction; }
        }

        #region Constructor
        /// <summary>
        /// Assigning the static Utilities.ProcessDesigner means it refers to the most recently
        /// constructed designer, replacing any earlier one.
        /// </summary>
        public ProcessDesigner()
        {
            Utilities.ProcessDesigner = this;
            _subscribedPropertyWizDefs = new List<PropertyWizardDefinition>();
        }
        #endregion

        #region SelectionEvents
        public event EventHandler OnSelectionChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Casts the base view with "as", so it would be null for another view type; Initialize
        /// throws for any component that is not a ProcessView.
        /// </summary>
        public new ProcessView View
        {
            get { return base.View as ProcessView; }
        }
        #endregion

        #region Methods
        private ProcessActivityDesignerLayoutData _activityLayoutData;
        protected MouseLeftButtonActions _currentMouseAction;
        protected object _currentMouseLeftButtonActionData;
        /// <summary>
        /// RefreshNoteLinesLinks searches this list, and each designer's event designers, to find
        /// where a note's link should end.
        /// </summary>
        protected List<ProcessActivityDesigner> _activityDesigners;
        /// <summary>
        /// Searched for a note's target only after no activity or event matched.
        /// </summary>
        protected List<ProcessLineDesigner> _lineDesigners;

        private Rectangle _selectionRectangle;
        /// <summary>
        /// ConnectActivities links these in list order, so the order of this list decides the start
        /// and finish of each new line.
        /// </summary>
        private List<ProcessActivityDesigner> _selectedActivityDesigners;
        private List<ProcessLineDesigner> _selectedLineDesigners;
        private List<ProcessEventDesigner> _selectedEventDesigners;

        private object _primarySelectedObject;
        private ProcessLineDesigner _newLineAdded;
        private DesignerGrid _grid;
        private Canvas _lineModeButton;
        private bool _isInLineMode;
        private int _maxLineZOrder;
        private bool _isControlCurrentlyPressed;
        private bool _isAltCurrentlyPressed;
        private bool _isShiftCurrentlyPressed;

        private ProcessExecutionLayerContainer _executionLayerContainer;
        private Canvas _notesIcon;
        private bool _hasFinishedLoading = false;

        private List<K2Object> _wizardAddedObjects;

        private bool _isInGrabScreenMode;

        private AlphaRecognizer _alphaRecognizer;
        private object _dropTargetContainer;
        internal bool _isLoading;
        private Point _pastePoint;
        private static bool hadAddedIPC;
        private bool _disableSelectionEvent;
        private bool _mouseWasCancelledInDrawShapeMode;
        private Point _mostRecentActivitiesDragMousePoint;
        private int _dragEnterTimeStamp;
        private bool _forDraggingOnlySetEventsVisibility;
        private bool _isStopDraggingLine;
        private LineStartDirections _shapedLineStartDirection;
        private LineStartDirections _shapedLineEndDirection;
        private Point _shapedLineStartPoint;
        private Point _shapedLineEndPoint;
        private bool _addedLineThroughShape;
        private bool _isExaminingShape;
        private int _shapePointAddedTimeStamp;
        private Polyline _shapePolyLine;
        private bool _startedShape;
        private Point _startedShapePoint;
        private ProcessViewLineLayoutData _backupLineLayoutData;
        private Authoring.Activity _originalLineFinishActivity;
        private ProcessDesigner _currentPreviewProcessDesigner;
        private bool _isInSelectedToolboxWizardState;
        private Point _selectedToolboxWizardMouseDownLocation;
        private ToolboxItemWizard _selectedToolboxTool;
        private IWizard _selectedToolboxWizardType;

        /// <summary>
        /// Win32 GetKeyState from user32.dll; the high bit of the returned short is set while the
        /// key is down.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetKeyState(VirtualKeyStates nVirtKey);

        /// <summary>
        /// The public entry point always initializes in editable mode; the read-only mode is
        /// reachable only through the private overload.
        /// </summary>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            Initialize(component, false);
        }

        private void Initialize(System.ComponentModel.IComponent component, bool readOnly)
        {
            base.Initialize(component);

            // Checked after base.Initialize; View relies on this cast, so anything other than a
            // ProcessView is rejected with ArgumentException.
            if (!(component is ProcessView))
            {
                throw new ArgumentException();
            }

            // Sized from the view's canvas size; the CanvasSize replay through
            // ProcessView_PropertyChanged near the end of this method passes the same value again.
            Width = View.CanvasSize.Width;
            Height = View.CanvasSize.Height;

            _isReadonly = readOnly;

            SnapsToDevicePixels = true;
            _isInGrabScreenMode = false;

            //Alpha Recognizer
            _alphaRecognizer = new AlphaRecognizer();
            _alphaRecognizer.Initialize();	

            // Clears selection and modifier-key state, so a repeated Initialize starts from the
            // same state.
            _primarySelectedObject = null;
            _newLineAdded = null;
            _isControlCurrentlyPressed = false;
            _isShiftCurrentlyPressed = false;
            _isAltCurrentlyPressed = false;

            _linesContainer = new Canvas();
            _activitiesContainer = new Canvas();
            _processsContainer = new Canvas();
            
			// The order of these Add calls sets the drawing order: process at the bottom, then
			// lines, then activities.
			this.Children.Add(_processsContainer);
            this.Children.Add(_linesContainer);
            this.Children.Add(_activitiesContainer);

            _activityLayoutData = new ProcessActivityDesignerLayoutData();
            _activityDesigners = new List<ProcessActivityDesigner>();
            _selectedActivityDesigners = new List<ProcessActivityDesigner>();
            _lineDesigners = new List<ProcessLineDesigner>();
            _selectedLineDesigners = new List<ProcessLineDesigner>();
            _selectedEventDesigners = new List<ProcessEventDesigner>();

            _currentMouseAction = MouseLeftButtonActions.NoAction;

            Background = new SolidColorBrush(Colors.White);

            // Starts at zero size so it draws nothing until resized; the 0.3 opacity lets shapes
            // under it stay visible.
            _selectionRectangle = new Rectangle();
            _selectionRectangle.Width = 0;
            _selectionRectangle.Height = 0;

            _selectionRectangle.Opacity = 0.3;
            _selectionRectangle.Stroke = new SolidColorBrush(Colors.Black);
            _selectionRectangle.StrokeLineJoin = PenLineJoin.Round;
            _selectionRectangle.StrokeThickness = 1;
            _selectionRectangle.RadiusX = 3;
            _selectionRectangle.RadiusY = 3;

            // A 10 by 10 rounded gray square with a black border used as the line mode button.
            _lineModeButton = new Canvas();

            _lineModeButton.Width = 10;
            _lineModeButton.Height = 10;

            Rectangle lineTriangle1 = new Rectangle();

            lineTriangle1.Width = 10;
            lineTriangle1.Height = 10;
            lineTriangle1.RadiusX = 3;
            lineTriangle1.RadiusY = 3;

            lineTriangle1.Stroke = System.Windows.Media.Brushes.Black;
            lineTriangle1.Fill = System.Windows.Media.Brushes.Gray;

            _lineModeButton.Children.Add(lineTriangle1);

            _isInLineMode = false;

            // These collections must exist before the note loop below, because AddNote appends to
            // _notes and RefreshNoteLinesLinks reads _noteLineLinks.
            _notes = new List<TextLabel>();
            _notesContainer = new Canvas();

            _noteLineLinks = new Dictionary<TextLabel, Canvas>();

            // Added after the activities canvas, so notes and their links draw above activities.
            this.Children.Add(_notesContainer);

            TextLabel firstNote = null;

            // Each stored note is loaded with throughObjectModel false, so AddNote builds a label
            // instead of writing back to the layout data. Despite its name, firstNote ends up
            // holding the label of the last note in the loop.
            foreach (ProcessViewNoteLayoutData noteLayoutData in View.NotesLayoutData)
            {
                firstNote = AddNote(noteLayoutData.Name, noteLayoutData.K2Object, noteLayoutData.Text, Utilities.ConvertToSystemWindowsPoint(noteLayoutData.Location), Utilities.ConvertToSystemWindowsSize(noteLayoutData.Size), noteLayoutData.Visible, false);
                // Subscribes to each note's layout data so later changes made through the object
                // model reach the label.
                noteLayoutData.PropertyChanged += ProcessViewNotePropertyChanged;
            }

            // Run once after the loop, because the refresh AddNote does for a visible note only
            // sees the notes loaded before it.
            RefreshNoteLinesLinks();

            if (firstNote != null)
            {
                firstNote.BringIntoView();
            }

            _grid = new DesignerGrid(this);
            _grid.ShowGrid = View.IsGridVisible;

            // The execution layer container is created only for editable views that are not
            // RoleActionView and is placed at (5, 58); it is not added to Children here.
            if (!readOnly && !(View is RoleActionView))
            {
                _executionLayerContainer = new ProcessExecutionLayerContainer(this);

                Canvas.SetLeft(_executionLayerContainer, 5);
                Canvas.SetTop(_executionLayerContainer, 58);
            }

            _notesIcon = new Canvas();
            Image bmp = Utilities.CreateBitmapFromResource(ProcessDesignerResources.Notes);
            bmp.BeginInit();
            // Scales the bitmap to 16 by 16 device-independent pixels whatever its source size; a
            // 32-pixel-wide source gets a factor of 16/32 = 0.5.
            bmp.LayoutTransform = new ScaleTransform(16/bmp.Source.Width, 16/bmp.Source.Height);
            bmp.EndInit();
            _notesIcon.Children.Add(bmp);
            _notesIcon.Cursor = Cursors.Hand;
            _notesIcon.MouseLeftButtonDown += new MouseButtonEventHandler(_notesIcon_MouseLeftButtonDown);
            _notesIcon.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ProcessHasNotes);
            Canvas.SetLeft(_notesIcon, 0);
            Canvas.SetTop(_notesIcon, 18);
            // The icon is shown only when the process itself has at least one note.
            ShowOrHideNotesIcon();

            // The service is required only in editable mode; a read-only designer tolerates null
            // because icgs is dereferenced only when _isReadonly is false.
            IComponentChangeService icgs = base.View.Process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (icgs == null && !_isReadonly)
            {
                throw new InvalidOperationException(String.Format(VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));
            }

            if (!_isReadonly)
            {
                icgs.ComponentAdded += new ComponentEventHandler(icgs_ComponentAdded);
                icgs.ComponentRemoving += new ComponentEventHandler(icgs_ComponentRemoving);
                (component as ProcessView).Selection.SelectionChanged += new EventHandler(Selection_SelectionChanged);
            }

            (component as ProcessView).PropertyChanged += new EventHandler<Framework.PropertyChangedEventArgs>(ProcessView_PropertyChanged);
            (component as ProcessView).Properties += new EventHandler<Framework.ViewCommandEventArgs>(ProcessDesigner_Properties);
            (component as ProcessView).Copy += new EventHandler<Framework.ViewCommandEventArgs>(ProcessDesigner_Copy);
            (component as ProcessView).Paste += new EventHandler<Framework.ViewCommandEventArgs>(ProcessDesigner_Paste);
            (component as ProcessView).Delete += new EventHandler<Framework.ViewCommandEventArgs>(ProcessDesigner_Delete);

            // Replays the current values of four view properties through the same handler that
            // handles later changes, with fixed old values of false or (0, 0).
            ProcessView_PropertyChanged(this, new Framework.PropertyChangedEventArgs(ProcessView, "ShowLines", ProcessView.ShowLines, false));
            ProcessView_PropertyChanged(this, new Framework.PropertyChangedEventArgs(ProcessView, "IsGridVisible", ProcessView.IsGridVisible, false));
            ProcessView_PropertyChanged(this, new Framework.PropertyChangedEventArgs(ProcessView, "GridSize", ProcessView.GridSize, new Point(0, 0)));
            ProcessView_PropertyChanged(this, new Framework.PropertyChangedEventArgs(ProcessView, "CanvasSize", ProcessView.CanvasSize, new Point(0, 0)));

            // WizardDefinition may be null here; Process_PropertyChanged moves these two
            // subscriptions whenever the definition is replaced.
            if (View.Process.WizardDefinition != null)
            {
                View.Process.WizardDefinition.ItemAdded += new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemAdded);
                View.Process.WizardDefinition.ItemRemoved += new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemRemoved);
            }
            View.Process.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(Process_PropertyChanged);
            View.Process.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
            View.Process.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoving);
            View.LineToggle += new EventHandler<ViewCommandEventArgs>(View_LineToggle);
            View.CollectCopyToggle += new EventHandler<ViewCommandEventArgs>(View_CollectCopyToggle);
            View.ConnectActivities += new EventHandler<ViewCommandEventArgs>(View_ConnectActivities);

            // The design surface is optional; without it no Loaded handler is attached.
            DesignSurface surface = View.Process.GetService(typeof(DesignSurface)) as DesignSurface;
            if (surface != null)
            {
                surface.Loaded += new LoadedEventHandler(OnDesignSurfaceLoaded);
            }

            // Without component change subscriptions, a read-only designer would get no
            // ComponentAdded calls, so every existing activity and then every existing line is fed
            // to the handler directly, activities first.
            if (_isReadonly)
            {
                foreach (Authoring.Activity activity in View.Process.Activities)
                {
                    icgs_ComponentAdded(View.Process, new System.ComponentModel.Design.ComponentEventArgs(activity));
                }

                foreach (Authoring.Line line in View.Process.Lines)
                {
                    icgs_ComponentAdded(View.Process, new System.ComponentModel.Design.ComponentEventArgs(line));
                }
            }
        }

        /// <summary>
        /// Moves the ItemAdded and ItemRemoved handlers from the old wizard definition to the new
        /// one, so only the current definition drives them. A null old value fails the type test,
        /// so nothing is unsubscribed, and a null new value leaves no subscription.
        /// </summary>
        private void Process_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            if (e.Item == View.Process && e.PropertyName == "WizardDefinition")
            {
                if (e.OldValue is SourceCode.Framework.PropertyWizardDefinition)
                {
                    (e.OldValue as SourceCode.Framework.PropertyWizardDefinition).ItemAdded -= new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemAdded);
                    (e.OldValue as SourceCode.Framework.PropertyWizardDefinition).ItemRemoved -= new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemRemoved);
                }

                if (e.NewValue != null && e.NewValue is SourceCode.Framework.PropertyWizardDefinition)
                {
                    (e.NewValue as SourceCode.Framework.PropertyWizardDefinition).ItemAdded += new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemAdded);
                    (e.NewValue as SourceCode.Framework.PropertyWizardDefinition).ItemRemoved += new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemRemoved);
                }
            }
        }

        private void _notesIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleNotes();
        }

        /// <summary>
        /// Keeps the notes icon in Children only while the process has notes. The Contains check
        /// stops the same element from being added twice when the method runs repeatedly.
        /// </summary>
        private void ShowOrHideNotesIcon()
        {
            if (GetNotesForK2Object(View.Process).Count == 0)
            {
                this.Children.Remove(_notesIcon);
            }
            else
            {
                if (!this.Children.Contains(_notesIcon))
                {
                    this.Children.Add(_notesIcon);
                }
            }
        }

        #region Note Implementation

        /// <summary>
        /// Holds every note label, hidden ones included; only visible labels are children of
        /// _notesContainer.
        /// </summary>
        private List<TextLabel> _notes;
        private Canvas _notesContainer;
        /// <summary>
        /// Maps a note label to the canvas that draws its link; RefreshNoteLinesLinks discards and
        /// rebuilds all entries each time.
        /// </summary>
        private Dictionary<TextLabel, Canvas> _noteLineLinks;

        /// <summary>
        /// Works in two modes. With throughObjectModel true it only writes location, size,
        /// visibility and text into the layout data returned by View.NoteLayoutData and returns
        /// null. With it false it builds, wires and records a label, and the label goes on screen
        /// only if visible is true.
        /// </summary>
        internal TextLabel AddNote(string guid, string parentObject, string text, Point location, Size size, bool visible, bool throughObjectModel)
        {
            ProcessViewNoteLayoutData data = View.NoteLayoutData(guid, parentObject);

            if (throughObjectModel)
            {
                data.Location = Utilities.ConvertToSystemDrawingPoint(location);
                data.Size = Utilities.ConvertToSystemDrawingSize(size);
                data.Visible = visible;
                data.Text = text;
                return null;
            }

            // The label is sized from the size argument and gets a transparent background and
            // multiline editing.
            TextLabel newLabel = new TextLabel(text, View);
            newLabel.CreateBorder(size.Width, size.Height);
            newLabel.SetBackground(System.Windows.Media.Colors.Transparent);
            
            newLabel.EnableMultilineEdit();

            // The layout data stored in Tag is what every note label handler and
            // RefreshNoteLinesLinks read back, so the label and its data stay paired.
            newLabel.Tag = data;
            newLabel.TextChanged += new EventHandler(tl_TextChanged);
            newLabel.LocationChanged += new EventHandler(tl_LocationChanged);
            newLabel.SizeChanged += new EventHandler(tl_SizeChanged);
            newLabel.CloseButtonClicked += new EventHandler(tl_CloseButtonClicked);

            Canvas.SetLeft(newLabel, location.X);
            Canvas.SetTop(newLabel, location.Y);

            // Added to _notes even when hidden, so a later refresh still checks it.
            _notes.Add(newLabel);

            if (visible)
            {
                _notesContainer.Children.Add(newLabel);
                RefreshNoteLinesLinks();
            }

            return newLabel;
        }

        /// <summary>
        /// Removes every old link canvas, clears the map, then rebuilds one link for each visible
        /// note attached to something other than the process. A note whose target has no designer
        /// in the activity or line lists gets no link, and its canvas is dropped.
        /// </summary>
        internal void RefreshNoteLinesLinks()
        {
            foreach (Canvas canvas in _noteLineLinks.Values)
            {
                if (_notesContainer.Children.Contains(canvas))
                {
                    _notesContainer.Children.Remove(canvas);
                }
            }

            _noteLineLinks.Clear();

            foreach (TextLabel label in _notes)
            {
                ProcessViewNoteLayoutData data = label.Tag as ProcessViewNoteLayoutData;

                // A note whose K2Object equals the process Guid in "B" format (braced) belongs to
                // the process itself and gets no link.
                if (data.Visible &&
                    data.K2Object != View.Process.Guid.ToString("B"))
                {
                    Canvas newLink = new Canvas();

                    Polyline polyline1 = new Polyline();
                    polyline1.Points = new PointCollection();
                    polyline1.StrokeThickness = 1;
                    polyline1.SnapsToDevicePixels = true;
                    polyline1.Opacity = 0.7;
                    polyline1.StrokeEndLineCap = PenLineCap.Round;
                    polyline1.StrokeLineJoin = PenLineJoin.Round;
                    polyline1.StrokeStartLineCap = PenLineCap.Square;
                    polyline1.StrokeDashArray.Add(4);
                    polyline1.StrokeDashArray.Add(4);

                    Polyline polyline2 = new Polyline();
                    polyline2.Points = new PointCollection();
                    polyline2.StrokeThickness = 1;
                    polyline2.SnapsToDevicePixels = true;
                    polyline2.Opacity = 0.7;
                    polyline2.StrokeDashArray.Add(4);
                    polyline2.StrokeDashArray.Add(4);
                    polyline2.StrokeEndLineCap = PenLineCap.Round;
                    polyline2.StrokeLineJoin = PenLineJoin.Round;
                    polyline2.StrokeStartLineCap = PenLineCap.Square;

                    // The two polylines share dashes and later their points; polyline2 is added
                    // after polyline1, so the white stroke draws over the blue one.
                    polyline1.Stroke = new SolidColorBrush(Color.FromRgb(1, 97, 154));
                    polyline2.Stroke = new SolidColorBrush(Colors.White);

                    newLink.Children.Add(polyline1);
                    newLink.Children.Add(polyline2);

                    polyline1.Points = new PointCollection();
                    // The link starts 3 pixels above and left of the note's top-left corner.
                    polyline1.Points.Add(new Point(Canvas.GetLeft(label) - 3, Canvas.GetTop(label) - 3));

                    bool found = false;
                    foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                    {
                        if (data.K2Object == activityDesigner.Activity.Guid.ToString("B"))
                        {
                            // An activity note ends 2 pixels inside the activity's top-left
                            // corner.
                            polyline1.Points.Add(new Point(Canvas.GetLeft(activityDesigner) + 2, Canvas.GetTop(activityDesigner) + 2));
                            found = true;
                            break;
                        }
                        else
                        {
                            foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
                            {
                                if (data.K2Object == eventDesigner.Event.Guid.ToString("B"))
                                {
                                    if (activityDesigner.MainArea.IsEventsVisible)
                                    {
                                        // With events shown, the end is on the activity's right
                                        // edge at the event's row: activity top + events area top
                                        // + 10 + index × event height. With top 100, area top 40,
                                        // index 2 and height 20, y = 100 + 40 + 10 + 40 = 190.
                                        polyline1.Points.Add(new Point(Canvas.GetLeft(activityDesigner) + activityDesigner.Width, Canvas.GetTop(activityDesigner) + Canvas.GetTop(activityDesigner.MainArea.EventsArea) + 10 + activityDesigner.Activity.Events.IndexOf(eventDesigner.Event) * eventDesigner.Height));
                                    }
                                    else
                                    {
                                        // With events hidden, the link ends at the activity's
                                        // bottom-right corner instead.
                                        polyline1.Points.Add(new Point(Canvas.GetLeft(activityDesigner) + activityDesigner.Width, Canvas.GetTop(activityDesigner) + activityDesigner.Height));
                                    }
                                    found = true;
                                    break;
                                }
                            }

                            // An event match ends the search over activities as well.
                            if (found)
                            {
                                break;
                            }
                        }
                    }

                    if (!found)
                    {
                        // Lines are checked only when no activity or event matched, and the link
                        // ends at the point the line designer gives for its labels.
                        foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
                        {
                            if (data.K2Object == lineDesigner.Line.Guid.ToString("B"))
                            {
                                polyline1.Points.Add(lineDesigner.GetTopleftForLineLabels());
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found)
                    {
                        // polyline2 is given the same Points collection, so both strokes trace the
                        // same path.
                        polyline2.Points = polyline1.Points;
                        _noteLineLinks.Add(label, newLink);
                        _notesContainer.Children.Add(newLink);
                    }
                }
            }
        }

        /// <summary>
        /// Closing a note only sets Visible false on its layout data; this handler does not remove
        /// the label.
        /// </summary>
        private void tl_CloseButtonClicked(object sender, EventArgs e)
        {
            ((sender as TextLabel).Tag as ProcessViewNoteLayoutData).Visible = false;
        }

        /// <summary>
        /// Size is truncated to whole numbers when stored, so a width of 120.7 is saved as 120.
        /// </summary>
        private void tl_SizeChanged(object sender, EventArgs e)
        {
            if (_sendMessageToObjectModelForNotePropertyChanges)
            {
                ((sender as TextLabel).Tag as ProcessViewNoteLayoutData).Size = new System.Drawing.Size((int)(sender as TextLabel).Width, (int)(sender as TextLabel).Height);
            }
        }

        /// <summary>
        /// Location is truncated to whole numbers like size. The link refresh runs even while
        /// write-back is off, so links follow a moved note either way.
        /// </summary>
        private void tl_LocationChanged(object sender, EventArgs e)
        {
           if (_sendMessageToObjectModelForNotePropertyChanges)
           {
               ((sender as TextLabel).Tag as ProcessViewNoteLayoutData).Location = new System.Drawing.Point((int)Canvas.GetLeft(sender as TextLabel), (int)Canvas.GetTop(sender as TextLabel));
           }

            RefreshNoteLinesLinks();
        }

        /// <summary>
        /// Text is copied to the layout data only while write-back is enabled.
        /// </summary>
        private void tl_TextChanged(object sender, EventArgs e)
        {
           if (_sendMessageToObjectModelForNotePropertyChanges)
           {
               ((sender as TextLabel).Tag as ProcessViewNoteLayoutData).Text = (sender as TextLabel).Text;
           }
        }
        #endregion

        /// <summary>
        /// Reports objects the delete command could not remove. One warning lists each one by name
        /// and type, and only when at least one exists.
        /// </summary>
        void ProcessDesigner_Delete(object sender, ViewCommandEventArgs args)
        {
            DeleteCommandEventArgs e = args as DeleteCommandEventArgs;
            if (e.UnableToDeleteObjects.Count > 0)
            {
                string messageString = ProcessDesignerResources.Message_UnableToDeleteAllSelectedObjects + "\r\n";

                foreach (K2Object unableToDeleteObject in e.UnableToDeleteObjects)
                {
                    string type = "";
                    // Activities, events and lines get resource labels; any other type falls back
                    // to its full .NET type name.
                    if (unableToDeleteObject is Activity)
                    {
                        type = ProcessDesignerResources.Activity;
                    }
                    else if (unableToDeleteObject is Event)
                    {
                        type = ProcessDesignerResources.Event;
                    }
                    else if (unableToDeleteObject is Authoring.Line)
                    {
                        type = ProcessDesignerResources.Line;
                    }
                    else 
                    {
                        type = unableToDeleteObject.GetType().FullName;
                    }
                    
                    messageString += "\r\n   " + unableToDeleteObject.Name + " (" + type + ")";
                }

                K2MessageBox.ShowMessage(KPRContainer.ParentHandle, ProcessDesignerResources.Message_Warning, messageString, null, ModalWindowIconTypes.Warning, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// Runs only when this designer's view is the process's current view, compared by braced
        /// Guid strings. Selected activities A, B, C become lines A→B and B→C, so N selected give
        /// N−1 lines. With one or none selected, no line is built and RunWizard gets empty arrays.
        /// </summary>
        void View_ConnectActivities(object sender, ViewCommandEventArgs e)
        {
            if (View.Guid.ToString("B") == View.Process.CurrentView.Guid.ToString("B"))
            {
                // Everything runs in one designer transaction, so the lines can be undone
                // together; it is committed after RunWizard returns and cancelled if anything
                // throws.
                using (DesignerTransaction designerTransaction = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_ConnectActivities))
                {
                    try
                    {
                        ProcessActivityDesigner previousActivity = null;
                        ProcessActivityDesigner nextActivity = null;
                        // The chain is built from a copy of the selection list rather than the
                        // live list.
                        List<ProcessActivityDesigner> _selectedActivityDesignerWOEvents = new List<ProcessActivityDesigner>();
                        foreach (ProcessActivityDesigner pad in _selectedActivityDesigners)
                        {
                            _selectedActivityDesignerWOEvents.Add(pad);
                        }
                        List<DefaultLine> lines = new List<DefaultLine>();
                        foreach (ProcessActivityDesigner pad in _selectedActivityDesignerWOEvents)
                        {
                            if (previousActivity == null)
                            {
                                previousActivity = pad;
                            }
                            else
                            {
                                nextActivity = pad;

                                DefaultLine line = new DefaultLine();
                                lines.Add(line);

                                line.StartActivity = previousActivity.Activity;
                                line.FinishActivity = nextActivity.Activity;

                                // The finish of each line becomes the start of the next, which
                                // chains the selection instead of fanning out from the first
                                // activity.
                                previousActivity = nextActivity;
                            }
                        }

                        List<IPropertyWizard> list = new List<IPropertyWizard>();

                        List<LineWizardInitializeArgs> args = new List<LineWizardInitializeArgs>();

                        List<IK2Object> parentObjects = new List<IK2Object>();

                        foreach (DefaultLine line in lines)
                        {
                            // Each line gets a new instance of the default wizard registered for
                            // the "ToolboxCategoryLine" toolbox category.
                            IPropertyWizard wizard = SourceCode.Configuration.ConfigurationManager.CreateInstance(SourceCode.Configuration.ConfigurationManager.ToolboxCategories["ToolboxCategoryLine"].GetDefaultRegisteredWizard());
                            list.Add(wizard);

                            // Wizards, initialize arguments and parent objects are appended
                            // together, so index i of each array describes the same line, with the
                            // process as parent.
                            LineWizardInitializeArgs arg = new LineWizardInitializeArgs(View.Process, false, line.StartActivity, line.FinishActivity);
                            parentObjects.Add(View.Process);
                            args.Add(arg);
                        }


                        RunWizard(list.ToArray(), args.ToArray(), parentObjects.ToArray(), false, new Point(0, 0), true, false);
                        designerTransaction.Commit();
                        // Returning inside the using block still disposes the transaction after it
                        // has been committed.
                        return;

                    }
                    catch (Exception)
                    {
                        // Any exception from building lines or running the wizards cancels the
                        // whole transaction and is then swallowed.
                        designerTransaction.Cancel();
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
