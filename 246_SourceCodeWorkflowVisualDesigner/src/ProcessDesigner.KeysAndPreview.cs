/*
 * Handles keyboard and mouse input for the process design surface, switches which execution
 * layer's overrides are shown, manages notes attached to the process, and shows a popup preview of
 * another process that an event refers to. Key-down records the Alt, Ctrl and Shift state in
 * fields exposed through the IsXCurrentlyPressed properties, forwards the key to every activity
 * designer, and restyles the rubber-band selection rectangle while a selection drag is in
 * progress; key-up clears all of that state again. CreateProcessPreview builds a second
 * ProcessDesigner inside a popup with zoom and close icons, and ClosePreviewPopup disposes that
 * designer and closes the popup. Most input overrides return early without calling the base
 * handler when _isReadonly is set.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.DesignerFramework;
using System.IO;
using System.Windows;
using System.ComponentModel.Design;
using SourceCode.Workflow.Common;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        /// <summary>
        /// Builds a colour from the first three comma-separated parts, read as red, green and blue.
        /// For example, "255,128,0" gives R=255, G=128, B=0. Any parts after the third are ignored.
        /// Fewer than three parts throws IndexOutOfRangeException, and a part outside 0 to 255
        /// makes Byte.Parse throw OverflowException.
        /// </summary>
        internal static Color GetColor(string commaDelimitedString)
        {
            string[] components = commaDelimitedString.Split(',');
            return Color.FromRgb(Byte.Parse(components[0]), Byte.Parse(components[1]), Byte.Parse(components[2]));
        }

        internal List<ProcessLineDesigner> LineDesigners
        {
            get { return _lineDesigners; }
        }

        /// <summary>
        /// When the designer is read-only the base mouse-leave handling is skipped entirely.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (_isReadonly)
                return;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Tests the pointer position against the element's Width and Height properties, not its
        /// rendered size, with both edges inclusive. If those properties were never set they are
        /// NaN, every comparison is false, and the method returns false.
        /// </summary>
        internal static bool IsMouseOverObject(MouseButtonEventArgs e, FrameworkElement _object)
        {
            Point point = e.GetPosition(_object);
            if (point.X >= 0 &&
                point.X <= _object.Width &&
                point.Y >= 0 &&
                point.Y <= _object.Height)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Hands out increasing z-indexes so each newly placed line draws above the earlier ones.
        /// Once the counter reaches 1,000,000, every line is dropped to z-index 0 and the counter
        /// restarts. The call that triggers the reset returns 1, so the newest line still sits
        /// above all the others.
        /// </summary>
        internal int GetNewLineZOrder()
        {
            if (_maxLineZOrder >= 1000000)
            {
                foreach (ProcessLineDesigner processLineDesigner in _lineDesigners)
                    Canvas.SetZIndex(processLineDesigner, 0);
                _maxLineZOrder = 0;
            }
            _maxLineZOrder++;
            return _maxLineZOrder;
        }

        /// <summary>
        /// wasHandled is only a local flag and e.Handled is never set, so the key keeps routing to
        /// other handlers either way. F2 starts renaming but is not flagged, so activity designers
        /// are not told about it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_isReadonly)
                return;
            base.OnPreviewKeyDown(e);
            bool wasHandled = false;
            switch (e.Key)
            {
                case Key.F2:
                    EditNameForSelectedComponent();
                    break;
                case Key.Escape:
                    // Escape cancels any pending toolbox placement: the toolbox service's
                    // selection is cleared when the service exists, local toolbox state is reset,
                    // and the current mouse action is cancelled at the pointer position.
                    IToolboxService toolboxService = ((Process)View.Process).GetService(typeof(IToolboxService)) as IToolboxService;
                    if (toolboxService != null)
                        toolboxService.SetSelectedToolboxItem(null);
                    ClearSelectedToolboxState();
                    CancelMouseAction(Mouse.GetPosition(this));
                    wasHandled = true;
                    break;
                case Key.LeftAlt:
                    _isAltCurrentlyPressed = true;
                    wasHandled = true;
                    break;
                case Key.LeftCtrl:
                    _isControlCurrentlyPressed = true;
                    wasHandled = true;
                    break;
                case Key.LeftShift:
                    _isShiftCurrentlyPressed = true;
                    wasHandled = true;
                    break;
                case Key.RightAlt:
                    _isAltCurrentlyPressed = true;
                    wasHandled = true;
                    break;
                case Key.RightCtrl:
                    _isControlCurrentlyPressed = true;
                    wasHandled = true;
                    break;
                case Key.RightShift:
                    _isShiftCurrentlyPressed = true;
                    wasHandled = true;
                    break;
            }
            // Only Escape and the modifier keys reach this block. Each activity designer gets the
            // key, and during a rubber-band selection the rectangle turns translucent yellow with
            // a 3-on/3-off dash to show that the modifier changes how the selection is made.
            if (wasHandled)
            {
                foreach (ProcessActivityDesigner processActivityDesigner in _activityDesigners)
                    processActivityDesigner.CheckKeyDown(e);

                if (_currentMouseAction == MouseLeftButtonActions.Selecting)
                {
                    System.Windows.Media.SolidColorBrush fillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                    fillColor.Opacity = 0.3;
                    _selectionRectangle.Fill = fillColor;
                    _selectionRectangle.StrokeDashArray.Add(3);
                    _selectionRectangle.StrokeDashArray.Add(3);
                    // Re-runs the selection at the current pointer position so the new modifier
                    // state applies without waiting for the mouse to move.
                    HandleSelection(Mouse.GetPosition(this));
                }
            }
        }

        /// <summary>
        /// Renames the primary selection, even when several items are selected. Events are reached
        /// through their owning activity's events area. Activities and lines edit their own labels,
        /// and any other selection type does nothing.
        /// </summary>
        private void EditNameForSelectedComponent()
        {
            View.Selection.GetSelectedComponents();
            Object primarySelection = View.Selection.PrimarySelection; // Must always edit this one if E.g. Multiple selection
            if (primarySelection is Authoring.Event)
            {
                GetProcessActivityDesigner((primarySelection as SourceCode.Workflow.Authoring.Event).Activity).MainArea.EventsArea.GetProcessEventDesigner(primarySelection as SourceCode.Workflow.Authoring.Event).StartEditingName();
            }
            else if (primarySelection is Authoring.Activity)
            {
                (GetProcessActivityDesigner(primarySelection as Authoring.Activity)).MainArea.EditLabel();
            }
            else if (primarySelection is Authoring.Line)
            {
                GetProcessLineDesigner(primarySelection as Authoring.Line).EditLabel();
            }
        }


        /// <summary>
        /// Any key-up clears all three modifier flags, not just the released key's flag. For
        /// example, releasing Shift while Ctrl is still held also reports Ctrl as released until
        /// Ctrl is pressed again.
        /// </summary>
        private void ResetSpecialKeys(KeyEventArgs e)
        {
            foreach (ProcessActivityDesigner processActivityDesigner in _activityDesigners)
                processActivityDesigner.CheckKeyUp(e);
            _isControlCurrentlyPressed = false;
            _isAltCurrentlyPressed = false;
            _isShiftCurrentlyPressed = false;
            // Undoes the key-down styling, leaving no fill and a solid stroke, and re-evaluates
            // the selection at the pointer with the cleared modifiers.
            if (_currentMouseAction == MouseLeftButtonActions.Selecting)
            {
                _selectionRectangle.Fill = null;
                _selectionRectangle.StrokeDashArray.Clear();
                HandleSelection(Mouse.GetPosition(this));
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (_isReadonly)
                return;
            base.OnPreviewKeyUp(e);
            ResetSpecialKeys(e);
        }




        internal bool IsControlCurrentlyPressed
        {
            get { return _isControlCurrentlyPressed; }
        }

        internal bool IsAltCurrentlyPressed
        {
            get { return _isAltCurrentlyPressed; }
        }

        internal bool IsShiftCurrentlyPressed
        {
            get { return _isShiftCurrentlyPressed; }
        }

        /// <summary>
        /// The as-cast yields null whenever the current action data is not a ProcessDragEventData.
        /// </summary>
        internal ProcessDragEventData CurrentMouseLeftButtonActionData
        {
            get { return _currentMouseLeftButtonActionData as ProcessDragEventData; }
        }







        /// <summary>
        /// Does nothing until the execution layer container exists. For the process's default
        /// layer, every activity, event and line designer hides its overridden marker.
        /// </summary>
        internal void ShowLayer(ExecutionLayer executionLayer)
        {
            if (_executionLayerContainer != null)
            {
                if (View.Process.DefaultExecutionLayer == executionLayer)
                {
                    foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                    {
                        activityDesigner.HideOverriddenForCurrentLayer();
                        foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
                            eventDesigner.HideOverriddenForCurrentLayer();
                    }
                    foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
                        lineDesigner.HideOverriddenForCurrentLayer();
                }
                else
                {
                    // For any other layer, every designer is first reset to not overridden. This
                    // clears marks left by a previously shown layer. Only then are the items
                    // listed in this layer marked.
                    foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                    {
                        activityDesigner.SetupForCurrentLayer(false);
                        foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
                            eventDesigner.SetupForCurrentLayer(false);
                    }
                    foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
                        lineDesigner.SetupForCurrentLayer(false);
                    // Each executable item is routed by its parent's type: activity, event (found
                    // through its owning activity's designer) or line. A parent of any other type
                    // is skipped.
                    foreach (ExecutableItem ipce in executionLayer.ExecutableItems)
                        // Iterate the overriden items and update their designer objects
                        if (ipce.Parent is Activity)
                            GetProcessActivityDesigner(ipce.Parent as Activity).SetupForCurrentLayer(true);
                        else if (ipce.Parent is Authoring.Event)
                            GetProcessActivityDesigner((ipce.Parent as Authoring.Event).Activity).GetProcessEventDesigner(ipce.Parent as Authoring.Event).SetupForCurrentLayer(true);
                        else if (ipce.Parent is Authoring.Line)
                            GetProcessLineDesigner(ipce.Parent as Authoring.Line).SetupForCurrentLayer(true);
                }
            }
        }

        /// <summary>
        /// Only scrolling of the viewer named MainScrollViewer is handled; scroll events from
        /// nested viewers are ignored.
        /// </summary>
        public override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            if (e.Source is ScrollViewer)
            {
                if ((e.Source as ScrollViewer).Name == "MainScrollViewer")
                {
                    base.OnScrollChanged(e);
                    if (_executionLayerContainer != null)
                    {
                        // Keeps the notes icon fixed at the visible top-left by converting the
                        // screen scroll offset into canvas units. For example, a zoom value of 200
                        // and a horizontal offset of 100 place the icon at canvas x 50. The
                        // vertical position adds an 18-unit margin.
                        Canvas.SetLeft(_notesIcon, e.HorizontalOffset / (KPRContainer.RootEditor.ZoomValue / 100));
                        Canvas.SetTop(_notesIcon, 18 + e.VerticalOffset / (KPRContainer.RootEditor.ZoomValue / 100));
                    }
                }
            }
        }







        /// <summary>
        /// Matches notes by comparing the string stored in each note's layout data with the
        /// object's Guid in "B" format, which is the braced form. Every note's Tag is assumed to be
        /// ProcessViewNoteLayoutData, and results keep the order of _notes.
        /// </summary>
        internal List<TextLabel> GetNotesForK2Object(K2Object _object)
        {
            List<TextLabel> result = new List<TextLabel>();
            foreach (TextLabel note in _notes)
                if ((note.Tag as ProcessViewNoteLayoutData).K2Object == _object.Guid.ToString("B"))
                    result.Add(note);
            return result;
        }

        internal void ToggleNotes()
        {

            // Only notes attached to the process itself are toggled, not notes owned by other
            // objects.
            List<TextLabel> notes = GetNotesForK2Object(View.Process);
            if (notes.Count == 0)
            {
                // With no process note yet, the toggle creates one at (10, 40) with the default
                // note size and scrolls it into view, instead of toggling anything.
                TextLabel note = this.AddNote(Guid.NewGuid().ToString(), View.Process.Guid.ToString("B"), VisualDesigners.Resources.NewNote, new Point(10, 40), Utilities.ConvertToSystemWindowsSize(ProcessViewNoteLayoutData.DefaultSize), true, true);
                if (note != null)
                    note.BringIntoView();
            }
            else
            {
                // The first note's state decides: all notes are shown if it is hidden, else hidden.
                bool? show = null;
                foreach (TextLabel note in notes)
                {
                    ProcessViewNoteLayoutData noteData = note.Tag as ProcessViewNoteLayoutData;
                    if (!show.HasValue)
                        show = !noteData.Visible;
                    noteData.Visible = show.HasValue ? show.Value : true;
                }
            }

            // The notes icon is refreshed in both branches so it reflects the new note set or
            // visibility.
            ShowOrHideNotesIcon();

        }

        /// <summary>
        /// Wheel input is passed on to the root editor after base handling, which lets the root
        /// editor respond to the wheel, for example by zooming.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (_isReadonly)
                return;
            base.OnMouseWheel(e);
            KPRContainer.RootEditor.DoMouseWheelEvent(e);
        }


        /// <summary>
        /// Scales the lock drawing resource to a size-by-size square. For example, a 32-wide
        /// resource asked for at size 16 gets a 0.5 scale.
        /// </summary>
        internal Canvas GetLockedIcon(double size)
        {
            Canvas lockCanvas = (Canvas)FindResource("lock_expr_xpr");
            lockCanvas.LayoutTransform = new ScaleTransform(size / lockCanvas.Width, size / lockCanvas.Height);
            lockCanvas.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ThisObjectIsLocked);
            return lockCanvas;
        }

        /// <summary>
        /// Wraps the overridden bitmap in a canvas that has the bitmap's own pixel size, then
        /// scales it to a size-by-size square in the same way as the lock icon.
        /// </summary>
        internal Canvas GetOverriddenIcon(double size)
        {
            Canvas overriddenCanvas = new Canvas();
            Image overriddenImage = Utilities.CreateBitmapFromResource(ProcessDesignerResources.Overridden.ToBitmap());
            overriddenCanvas.Width = overriddenImage.Source.Width;
            overriddenCanvas.Height = overriddenImage.Source.Height;
            overriddenCanvas.Background = new VisualBrush(overriddenImage);
            overriddenCanvas.LayoutTransform = new ScaleTransform(size / overriddenImage.Source.Width, size / overriddenImage.Source.Height);
            overriddenCanvas.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.Tooltip_OverriddenExecutableItems);
            return overriddenCanvas;
        }

        internal void DeleteExecutionLayer(ExecutionLayer _executionLayer)
        {
            View.Process.ExecutionLayers.Remove(_executionLayer);
        }

        internal bool IsReadOnly
        {
            get
            {
                return _isReadonly;
            }
        }

        /// <summary>
        /// The preview designer is disposed only while a popup is open. Focus is restored on every
        /// call, even when there is nothing to close.
        /// </summary>
        private void ClosePreviewPopup()
        {
            if (_currentPreviewProcess != null)
            {
                if (_currentPreviewProcessDesigner != null)
                    _currentPreviewProcessDesigner.Dispose();
                _currentPreviewProcess.IsOpen = false;
                _currentPreviewProcess = null;
            }
            SetProperFocus();
        }

        /// <summary>
        /// In read-only mode every mouse-down closes the preview popup and is marked handled, so
        /// base handling never runs.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (_isReadonly)
            {
                ClosePreviewPopup();
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Mouse capture and the wait cursor are taken first and released in the finally block, so
        /// they are undone even when building the preview throws.
        /// </summary>
        internal void CreateProcessPreview(ProcessEventDesigner parentEvent, String processName)
        {
            Mouse.Capture(this);
            PushCursor(Cursors.Wait);
            try
            {
                DeselectAll();
                SelectObject(parentEvent);
                // Without a project there are no files to search, so neither a preview nor the
                // unavailable message is shown.
                if (View.Process.Project != null)
                {
                    bool found = false;

                    // A process matches when its server folder path joined with its name equals
                    // processName, ignoring case. For example, folder "Folder" and name "Proc"
                    // give "Folder\Proc" on Windows.
                    foreach (Process process in ((IProjectFilesContainer)(View.Process).Project).FindFilesOfType<Process>(true))
                        if (String.Equals(System.IO.Path.Combine(process.ServerFolderPath, process.Name), processName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only the first ProcessView of the matched process is used. The outer
                            // break below also ends the search at the first matching name, so a
                            // match without a ProcessView leaves found false and shows the
                            // unavailable message.
                            foreach (View processView in process.Views)
                                if (processView is ProcessView)
                                {
                                    // The preview opens at half scale. Both zoom handlers below
                                    // capture this local variable, so they share and update one
                                    // zoom level.
                                    double zoomLevel = .5;
                                    found = true;
                                    // Any open preview is closed and its designer disposed before
                                    // the new designer and popup replace them.
                                    ClosePreviewPopup();
                                    _currentPreviewProcessDesigner = new ProcessDesigner();
                                    _currentPreviewProcessDesigner.Initialize(processView, true);

                                    // The popup is 400 by 324 with corners of radius 5. The gray
                                    // half-opacity shadow is offset 4 right and down, and the
                                    // content area is the remaining 396 by 320.
                                    Canvas outerCanvas = new Canvas();
                                    outerCanvas.Width = 400;
                                    outerCanvas.Height = 324;
                                    outerCanvas.Clip = new RectangleGeometry(new Rect(0, 0, outerCanvas.Width, outerCanvas.Height), 5, 5);

                                    Rectangle outerShadow = new Rectangle();
                                    outerShadow.Width = outerCanvas.Width - 4;
                                    outerShadow.Height = outerCanvas.Height - 4;
                                    outerShadow.Fill = Brushes.Gray;
                                    outerShadow.Opacity = .5;
                                    outerShadow.RadiusX = 5;
                                    outerShadow.RadiusY = 5;
                                    Canvas.SetLeft(outerShadow, 4);
                                    Canvas.SetTop(outerShadow, 4);
                                    outerCanvas.Children.Add(outerShadow);

                                    Canvas backGround = new Canvas();
                                    backGround.Width = outerCanvas.Width - 4;
                                    backGround.Height = outerCanvas.Height - 4;
                                    backGround.Background = Brushes.WhiteSmoke;
                                    backGround.Clip = new RectangleGeometry(new Rect(0, 0, outerCanvas.Width - 4, outerCanvas.Height - 4), 5, 5);
                                    outerCanvas.Children.Add(backGround);

                                    Canvas container = new Canvas();
                                    container.Width = _currentPreviewProcessDesigner.Width;
                                    container.Height = _currentPreviewProcessDesigner.Height;

                                    // The transparent canvas is added after the designer, so it
                                    // lies on top of it. Because its background is Transparent
                                    // rather than null, it receives hit tests over the whole
                                    // preview, which keeps the mouse from reaching the preview
                                    // designer.
                                    Canvas transparentCanvas = new Canvas();
                                    transparentCanvas.Width = _currentPreviewProcessDesigner.Width;
                                    transparentCanvas.Height = _currentPreviewProcessDesigner.Height;
                                    transparentCanvas.Background = Brushes.Transparent;

                                    container.Children.Add(_currentPreviewProcessDesigner);
                                    container.Children.Add(transparentCanvas);
                                    container.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);

                                    // The viewer is 20 units shorter than the content area and
                                    // placed at top 20, leaving a header strip for the title and
                                    // the icons.
                                    ScrollViewer viewer = new ScrollViewer();
                                    viewer.Width = outerCanvas.Width - 4;
                                    viewer.Height = outerCanvas.Height - 24;
                                    viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    viewer.BorderBrush = Brushes.Black;
                                    viewer.BorderThickness = new Thickness(1);
                                    outerCanvas.Children.Add(viewer);
                                    viewer.Content = container;
                                    viewer.Clip = new RectangleGeometry(new Rect(0, 0, outerCanvas.Width - 4, outerCanvas.Height - 4), 5, 5);
                                    Canvas.SetTop(viewer, 20);
                                    TextBlock headLine = new TextBlock();
                                    headLine.Text = parentEvent.Event.Name + ": " + process.Name;
                                    headLine.FontFamily = new FontFamily("Arial");
                                    headLine.FontSize = 12;
                                    headLine.FontWeight = FontWeights.Bold;
                                    Canvas.SetLeft(headLine, 6);
                                    Canvas.SetTop(headLine, 4);
                                    outerCanvas.Children.Add(headLine);

                                    // Each icon is scaled to 16 units and placed along the header
                                    // at x = 338, 358 and 378.
                                    Canvas zoomIn = (Canvas)FindResource("zoom_in_xpr");
                                    zoomIn.Background = Brushes.Transparent;
                                    zoomIn.LayoutTransform = new ScaleTransform(16 / zoomIn.Width, 16 / zoomIn.Width);
                                    Canvas.SetLeft(zoomIn, outerCanvas.Width - 62);
                                    Canvas.SetTop(zoomIn, 2);
                                    zoomIn.Cursor = Cursors.Hand;
                                    zoomIn.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToZoomIn);
                                    zoomIn.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs ev)
                                    {
                                        // Each zoom-in click doubles the scale, capped at 4: 0.5,
                                        // 1, 2, 4, 4. The change is animated over 100 ms and held
                                        // at the end value.
                                        zoomLevel *= 2;
                                        if (zoomLevel > 4)
                                            zoomLevel = 4;
                                        DoubleAnimation da = new DoubleAnimation(zoomLevel, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                                        container.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                                        container.LayoutTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                                    };
                                    // The icon comes from a resource and may still be a child of
                                    // an earlier preview's canvas. It is detached first because a
                                    // WPF element can have only one parent.
                                    if (zoomIn.Parent != null)
                                        ((Canvas)zoomIn.Parent).Children.Remove(zoomIn);
                                    outerCanvas.Children.Add(zoomIn);

                                    Canvas zoomOut = (Canvas)FindResource("zoom_out_xpr");
                                    zoomOut.Background = Brushes.Transparent;
                                    zoomOut.LayoutTransform = new ScaleTransform(16 / zoomIn.Width, 16 / zoomIn.Width);
                                    zoomOut.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToZoomOut);
                                    Canvas.SetLeft(zoomOut, outerCanvas.Width - 42);
                                    Canvas.SetTop(zoomOut, 2);
                                    zoomOut.Cursor = Cursors.Hand;
                                    zoomOut.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs ev)
                                    {
                                        // Each zoom-out click halves the scale, with a floor of
                                        // 0.125: 0.5, 0.25, 0.125, 0.125.
                                        zoomLevel /= 2;
                                        if (zoomLevel < 0.125)
                                            zoomLevel = 0.125;
                                        DoubleAnimation da = new DoubleAnimation(zoomLevel, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                                        container.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                                        container.LayoutTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                                    };
                                    if (zoomOut.Parent != null)
                                        ((Canvas)zoomOut.Parent).Children.Remove(zoomOut);
                                    outerCanvas.Children.Add(zoomOut);

                                    Canvas close = (Canvas)FindResource("decline_xpr");
                                    close.Background = Brushes.Transparent;
                                    close.LayoutTransform = new ScaleTransform(16 / zoomIn.Width, 16 / zoomIn.Width);
                                    close.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToClose);
                                    Canvas.SetLeft(close, outerCanvas.Width - 22);
                                    Canvas.SetTop(close, 2);
                                    close.Cursor = Cursors.Hand;
                                    close.MouseLeftButtonDown += Close_MouseLeftButtonDown;
                                    if (close.Parent != null)
                                        ((Canvas)close.Parent).Children.Remove(close);
                                    outerCanvas.Children.Add(close);

                                    // A second rectangle, with a black stroke and no fill, is
                                    // added last so the border draws above everything else.
                                    outerShadow = new Rectangle();
                                    outerShadow.Width = outerCanvas.Width - 4;
                                    outerShadow.Height = outerCanvas.Height - 4;
                                    outerShadow.Stroke = Brushes.Black;
                                    outerShadow.RadiusX = 5;
                                    outerShadow.RadiusY = 5;
                                    outerCanvas.Children.Add(outerShadow);
                                    // StaysOpen keeps the popup open when the user clicks
                                    // elsewhere. It closes only through ClosePreviewPopup, for
                                    // example from the close icon. AllowsTransparency is needed
                                    // for the rounded, clipped corners to show through.
                                    _currentPreviewProcess = new Popup();
                                    _currentPreviewProcess.AllowsTransparency = true;
                                    _currentPreviewProcess.Child = outerCanvas;
                                    _currentPreviewProcess.PlacementTarget = parentEvent;
                                    _currentPreviewProcess.AllowDrop = false;
                                    _currentPreviewProcess.Placement = PlacementMode.Mouse;
                                    _currentPreviewProcess.StaysOpen = true;
                                    _currentPreviewProcess.IsOpen = true;

                                    break;
                                }
                            break;
                        }
                    // When no matching process view exists, a 300 by 30 popup with an unavailable
                    // message is shown at the mouse instead, after any open preview has been
                    // closed.
                    if (!found)
                    {
                        Canvas outerCanvas = new Canvas();
                        outerCanvas.Width = 300;
                        outerCanvas.Height = 30;
                        outerCanvas.Background = Brushes.WhiteSmoke;
                        outerCanvas.Clip = new RectangleGeometry(new Rect(0, 0, outerCanvas.Width, outerCanvas.Height), 5, 5);


                        TextBlock headLine = new TextBlock();
                        headLine.Text = ProcessDesignerResources.Message_IPCPreviewUnavailable;
                        headLine.FontFamily = new FontFamily("Arial");
                        headLine.FontSize = 12;
                        headLine.FontWeight = FontWeights.Bold;
                        Canvas.SetLeft(headLine, 10);
                        Canvas.SetTop(headLine, 8);
                        outerCanvas.Children.Add(headLine);

                        Rectangle outerShadow = new Rectangle();
                        outerShadow.Width = outerCanvas.Width;
                        outerShadow.Height = outerCanvas.Height;
                        outerShadow.Stroke = Brushes.Black;
                        outerShadow.RadiusX = 5;
                        outerShadow.RadiusY = 5;
                        outerCanvas.Children.Add(outerShadow);
                        ClosePreviewPopup();
                        _currentPreviewProcess = new Popup();
                        _currentPreviewProcess.AllowsTransparency = true;
                        _currentPreviewProcess.Child = outerCanvas;
                        _currentPreviewProcess.PlacementTarget = parentEvent;
                        _currentPreviewProcess.AllowDrop = false;
                        _currentPreviewProcess.Placement = PlacementMode.Mouse;
                        _currentPreviewProcess.StaysOpen = true;
                        _currentPreviewProcess.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the preview is reported as a warning, with the
                // exception text after a blank line.
                DesignerFramework.K2MessageBox.ShowMessage(KPRContainer.RootEditor.ParentHandle,
                    ProcessDesignerResources.Message_Warning , ProcessDesignerResources.Message_ProcessPreviewError + "\r\n\r\n" + ex.Message, null, ModalWindowIconTypes.Information, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
            finally
            {
                PopCursor();
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// The handler unsubscribes itself from the icon before closing. A later preview subscribes
        /// again, so the icon never ends up with two of these handlers.
        /// </summary>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Canvas)sender).MouseLeftButtonDown -= Close_MouseLeftButtonDown;
            ClosePreviewPopup();
        }

        /// <summary>
        /// Returns the interior bend points, leaving out the first and last points, and only when
        /// there are more than three points. For example, five points give indexes 1 to 3. Three
        /// points give an empty list even though there is one interior point.
        /// </summary>
        internal List<Point> GetPinnablePoints(PointCollection points)
        {
            List<Point> result = new List<Point>();
            if (points.Count > 3)
                for (int i = 1; i < points.Count - 1; i++)
                    result.Add(points[i]);
            return result;
        }

        /// <summary>
        /// Every line is unpinned before redrawing, so it is routed fresh against the resized
        /// activity instead of keeping its old pinned points.
        /// </summary>
        internal void RedrawAfterActivityMinimizedMaximized()
        {
            foreach (ProcessLineDesigner processLineDesigner in _lineDesigners)
            {
                processLineDesigner.IsPinned = false;
                processLineDesigner.UpdateLine(false);
            }
        }

        /// <summary>
        /// Hides only the notes attached to the process itself; notes of other objects keep their
        /// visibility.
        /// </summary>
        internal void HideNotes()
        {
            foreach (TextLabel note in GetNotesForK2Object(ProcessView.Process))
                (note.Tag as ProcessViewNoteLayoutData).Visible = false;
        }


        /// <summary>
        /// Accepts only wizard toolbox items whose target designer is exactly "Process", compared
        /// case-sensitively. Every other tool is rejected.
        /// </summary>
        protected internal override bool GetToolSupported(ToolboxItem tool)
        {
            if (tool is ToolboxItemWizard &&
                ((ToolboxItemWizard)tool).TargetDesigner == "Process")
                return true;
            return false;
        }

    }
}
