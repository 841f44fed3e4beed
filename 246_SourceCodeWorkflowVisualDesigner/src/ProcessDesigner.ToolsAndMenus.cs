/*
 * Provides the process designer's selection bounds, toolbox-driven wizard launching, cursor
 * stacking and right-click menu for activities, lines, events and the process. Toolbox selection
 * sets or clears the selected-wizard state, while picking a tool creates a wizard and passes it to
 * RunToolWizard. RunToolWizard works out a drop point and a target object, then calls RunWizard.
 * The ContextMenuVerbs getter scans the current selection to decide which verbs to offer. Each
 * verb handler then walks the same selection again and applies its change through the matching
 * activity, line or event designer or its layout data.
 */
namespace SourceCode.Workflow.VisualDesigners
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Drawing.Design;
    using System.IO;
    using System.Text;

    using SourceCode.Framework;
    using SourceCode.Framework.Design;

    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Authoring.Design;

    using SourceCode.Workflow.WizardFramework;

    using mw = System.Windows;
    using wf = System.Windows.Forms;
    using gd = System.Drawing;

    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using VerticalAlignment = System.Windows.VerticalAlignment;
    using Point = System.Windows.Point;
    using Path = System.Windows.Shapes.Path;
    using Size = System.Windows.Size;
    using Color = System.Windows.Media.Color;
    using MessageBox = System.Windows.MessageBox;
    using Line = SourceCode.Workflow.Authoring.Line;
    using System.Windows.Shapes;

    #endregion

    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        #region Internal Methods

        /// <summary>
        /// Returns the bounding box, in designer coordinates, of the selected activities and lines,
        /// or of a lone selected event. Activities are padded by 5 and line points by 2. For
        /// example, one activity at left 100, top 50, width 80, height 40 gives leftX 95, topY 45,
        /// rightX 185, bottomY 95, and so a rectangle (95, 45, 91, 51).
        /// </summary>
        internal Int32Rect GetSelectedItemsRectangle()
        {
            // The mins start high and the maxes start at zero so that the first selected item sets
            // them. With nothing selected, the result keeps these values, giving a negative width
            // and height of 0 - 1000000 + 1.
            int topY = 1000000, leftX = 1000000, bottomY = 0, rightX = 0, selectedItems = 0;
            ProcessEventDesigner selectedEvent = null;

            foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
            {
                if (activityDesigner.IsSelected == true)
                {
                    if (Canvas.GetLeft(activityDesigner) - 5 < leftX)
                        leftX = (int)Canvas.GetLeft(activityDesigner) - 5;

                    if (Canvas.GetTop(activityDesigner) - 5 < topY)
                        topY = (int)Canvas.GetTop(activityDesigner) - 5;

                    if (Canvas.GetLeft(activityDesigner) + activityDesigner.Width + 5 > rightX)
                        rightX = (int)(Canvas.GetLeft(activityDesigner) + activityDesigner.Width) + 5;

                    if (Canvas.GetTop(activityDesigner) + activityDesigner.Height + 5 > bottomY)
                        bottomY = (int)(Canvas.GetTop(activityDesigner) + activityDesigner.Height) + 5;

                    selectedItems++;
                }

                // Selected events are counted and remembered but never widen the box here. Only
                // the last selected event found is kept.
                foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
                {
                    if (eventDesigner.IsSelected == true)
                    {
                        selectedEvent = eventDesigner;
                        selectedItems++;
                    }
                }
            }

            foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
            {
                if (lineDesigner.IsSelected == true)
                {
                    // A line's extent comes from its polyline points, each padded by 2 on every
                    // side.
                    foreach (Point p in lineDesigner.Polyline.Points)
                    {
                        if (p.X - 2 < leftX)
                            leftX = (int)p.X - 2;

                        if (p.Y - 2 < topY)
                            topY = (int)p.Y - 2;

                        if (p.X + 2 > rightX)
                            rightX = (int)p.X + 2;

                        if (p.Y + 2 > bottomY)
                            bottomY = (int)p.Y + 2;
                    }

                    selectedItems++;
                }
            }

            // The event's own bounds are used only when it is the single selected item. If it is
            // selected together with anything else, it is ignored and the count is more than one.
            if (selectedItems == 1 && selectedEvent != null)
            {
                // Event designers sit inside an activity's events area, so the origin is
                // translated into this designer's coordinate space before padding by 5 on each
                // side (10 added to width and height).
                Point upperLeft = selectedEvent.TranslatePoint(new Point(0, 0), this);
                topY = (int)upperLeft.Y - 5;
                leftX = (int)upperLeft.X - 5;
                bottomY = topY + (int)selectedEvent.Height + 10;
                rightX = leftX + (int)selectedEvent.Width + 10;
            }

            // The +1 makes the rectangle inclusive of both edges.
            return new Int32Rect(leftX, topY, rightX-leftX+1, bottomY-topY+1);
        }

        #endregion

        #region Tool/DragDrop Methods

        /// <summary>
        /// Finds a drop point and a target object for the wizard, checks that the wizard can
        /// configure that target, and hands both to RunWizard. Line wizards are checked against the
        /// process but only run when a single activity is the target, which becomes the line's
        /// source.
        /// </summary>
        internal void RunToolWizard(IPropertyWizard wizard, Point location, bool useLocation)
        {
            bool modelessWizard = true;

            #region Is Modeless Wizard

            // Both Ctrl keys are sampled. The wizard stays modeless only when neither key reports
            // KeyStates.None; otherwise it runs modally.
            KeyStates left = Keyboard.GetKeyStates(Key.LeftCtrl);
            KeyStates right = Keyboard.GetKeyStates(Key.RightCtrl);

            if (left == KeyStates.None || right == KeyStates.None)
                modelessWizard = false;

            #endregion

            #region Determine Physical Location

            Point l = location;
            // Without an explicit location, the point starts at the start activity's layout
            // position and is shifted to avoid stacking on existing activities.
            if (useLocation == false)
            {
                var startActivityLayout = ProcessView.ActivityLayoutData(ProcessView.Process.StartActivity);
                var topY = startActivityLayout.Location.Y;
                var leftX = startActivityLayout.Location.X;

                // This makes a single pass in designer order, and the running point moves as it
                // goes. For example, starting at (20, 20), a designer with top 25 is within 15, so
                // the point becomes (30, 30). A later designer at left 40 then also matches and
                // moves it to (40, 40).
                foreach (var designer in _activityDesigners)
                {
                    if (Math.Abs(topY - Canvas.GetTop(designer)) < 15 || Math.Abs(leftX - Canvas.GetLeft(designer)) < 15)
                    {
                        topY += 10;
                        leftX += 10;
                    }
                }

                l = new Point(leftX, topY);
            }

            #endregion

            #region Determine Object Layout location

            IK2Object layout = null;
            // A target is read from the selection only when exactly one component is selected. The
            // cast yields null if that component is not an IK2Object.
            if (View.Selection.SelectionCount == 1)
            {
                var components = View.Selection.GetSelectedComponents();
                foreach (object component in components)
                {
                    layout = component as IK2Object;
                }
            }

            // Anything other than an Activity or Process, including null, falls back to the whole
            // process. After this, layout is null only if View.Process is.
            if ((layout is Activity) == false && layout is Process == false)
            {
                layout = View.Process;
            }

            #endregion

            if (layout != null)
            {
                var canConfigure = false;

                // Line wizards are always validated against the process, whatever is selected.
                // Every other wizard is validated against the chosen target.
                if (wizard is LineWizard && wizard.CanConfigureInstance(View.Process))
                {
                    canConfigure = true;
                }
                else if (wizard is LineWizard == false && wizard.CanConfigureInstance(layout))
                {
                    canConfigure = true;
                }

                if (canConfigure)
                {
                    if (wizard is LineWizard)
                    {
                        // With a Process target, a line wizard passes the check above but nothing
                        // is run.
                        if (layout is Activity)
                        {
                            var args = new LineWizardInitializeArgs(View.Process, modelessWizard, layout as Activity, null);
                            RunWizard(wizard, args, View.Process, modelessWizard, l, true, false);
                        }
                    }
                    else
                    {
                        // The trailing 0 is passed as-is to WizardInitializeArgs.
                        var args = new WizardInitializeArgs(layout as IWizardConfigurable, modelessWizard, 0);
                        RunWizard(wizard, args, layout, modelessWizard, l, true, false);
                    }

                }
            }
        }

        /// <summary>
        /// Line mode is left before the fields are cleared, so the designer does not stay in
        /// line-drawing mode with no tool selected.
        /// </summary>
        private void ClearSelectedToolboxState()
        {
            if (_isInLineMode == true)
            {
                ToggleLineMode(false);
            }

            _selectedToolboxTool = null;
            _isInSelectedToolboxWizardState = false;
            _selectedToolboxWizardType = null;
        }

        /// <summary>
        /// Only ToolboxItemWizard tools change state. Any other tool leaves the current
        /// selected-tool fields as they were.
        /// </summary>
        private void SetIntoSelectedToolboxWizardState(ToolboxItem tool)
        {
            if (tool is ToolboxItemWizard)
            {
                // A fresh wizard instance is created at selection time and stored, separate from
                // the one ToolPicked creates.
                _selectedToolboxWizardType = (tool as ToolboxItemWizard).CreateWizardInstance();
                // Add support aysnc Wizard for Line creation.
                if (_isInLineMode == false && _selectedToolboxWizardType is LineWizard)
                {
                    ToggleLineMode(false);
                }
                else if (_isInLineMode == true)
                {
                    ToggleLineMode(false);
                }

                _selectedToolboxTool = tool as ToolboxItemWizard;
                _isInSelectedToolboxWizardState = true;
            }
        }

        #endregion

        #region Tool Methods
        /// <summary>
        /// The base handler runs first. The Ctrl state is then captured into a field before the
        /// wizard is launched, so later handlers can read it.
        /// </summary>
        protected internal override void ToolPicked(ToolboxItem tool)
        {
            base.ToolPicked(tool);

            _isControlCurrentlyPressed = GetKeyState(VirtualKeyStates.VK_CONTROL) != 0;

            if (tool is ToolboxItemWizard)
            {
                // If the start activity is among the selected designers, the whole selection is
                // cleared before RunToolWizard reads View.Selection.
                bool startSelected = false;
                foreach (ProcessActivityDesigner des in _selectedActivityDesigners)
                {
                    if (des.Activity is StartActivity == true)
                    {
                        startSelected = true;
                        break;
                    }
                }

                if (startSelected == true)
                {
                    DeselectAll();
                }

                IPropertyWizard wizard = (tool as ToolboxItemWizard).CreateWizardInstance();

                // Passing useLocation false means the empty Point is ignored, and the drop point
                // is derived from the start activity.
                RunToolWizard(wizard, new Point(), false);
            }
        }

        /// <summary>
        /// A null tool means the toolbox selection was cleared. Any other tool enters the
        /// selected-wizard state.
        /// </summary>
        protected internal override void SelectedToolChanged(ToolboxItem tool)
        {
            if (tool == null)
            {
                ClearSelectedToolboxState();
            }
            else
            {
                SetIntoSelectedToolboxWizardState(tool);
            }
        }

        #endregion  

        #region Cursor Implementation

        /// <summary>
        /// The current cursor is saved before being replaced, so that PopCursor can restore it.
        /// Calls are expected to pair up.
        /// </summary>
        private void PushCursor(Cursor cursor)
        {
            _cursorStack.Push(Cursor);
            Cursor = cursor;
        }

        /// <summary>
        /// An unbalanced pop, with nothing on the stack, falls back to the arrow cursor instead of
        /// failing.
        /// </summary>
        private void PopCursor()
        {
            if (_cursorStack.Count > 0)
                Cursor = _cursorStack.Pop();
            else
                Cursor = Cursors.Arrow;
        }

        #endregion

        #region Tools and ContextMenus

        private void Menu_ToggleGrid(object sender, EventArgs e)
        {
            // Routes through the view's standard ShowGrid command instead of changing the grid
            // directly.
            base.View.ExecuteCommand(StandardCommands.ShowGrid);
        }

        /// <summary>
        /// Shows labels for every selected line and activity by setting a flag on the layout data,
        /// not on the designer. Other selected kinds are ignored.
        /// </summary>
        void Menu_ShowLabel(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    // For lines this is the line label's visibility. For activities it is the
                    // label shown while minimized.
                    ProcessView.LineLayoutData(component as Line).LabelVisible = true;
                }
                else if (component is Activity)
                {
                    ProcessView.ActivityLayoutData(component as Activity).IsMinimizedLabelVisible = true;
                }
            }
        }

        /// <summary>
        /// Toggles notes on each selected item through its own designer. Events are reached through
        /// their owning activity's designer and its events area. A selected Process toggles this
        /// designer's own notes.
        /// </summary>
        void Menu_ToggleNotes(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    this.GetProcessLineDesigner(component as Line).ToggleNotes();
                }
                else if (component is Activity)
                {
                    this.GetProcessActivityDesigner(component as Activity).ToggleNotes();
                }
                else if (component is Event)
                {
                    this.GetProcessActivityDesigner((component as Event).Activity).MainArea.EventsArea.GetProcessEventDesigner((component as Event)).ToggleNotes();
                }
                else if (component is Process)
                {
                    this.ToggleNotes();
                }
            }
        }

        /// <summary>
        /// Hides notes on each selected item, resolving designers the same way Menu_ToggleNotes
        /// does.
        /// </summary>
        void Menu_HideNotes(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    this.GetProcessLineDesigner(component as Line).HideNotes();
                }
                else if (component is Activity)
                {
                    this.GetProcessActivityDesigner(component as Activity).HideNotes();
                }
                else if (component is Event)
                {
                    this.GetProcessActivityDesigner((component as Event).Activity).MainArea.EventsArea.GetProcessEventDesigner((component as Event)).HideNotes();
                }
                else if (component is Process)
                {
                    this.HideNotes();
                }
            }
        }

        /// <summary>
        /// Finds each selected line's or activity's designer by linear search and starts label
        /// editing on it. The search stops at the first match for each component.
        /// </summary>
        void Menu_EditLabel(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    foreach (ProcessLineDesigner lineDesigner in LineDesigners)
                    {
                        if (lineDesigner.Line == component)
                        {
                            lineDesigner.EditLabel();
                            break;
                        }
                    }
                }
                else if (component is Activity)
                {
                    foreach (ProcessActivityDesigner activityDesigner in ActivityDesigners)
                    {
                        if (activityDesigner.Activity == component)
                        {
                            // Activity labels are edited through the designer's main area, not the
                            // activity designer itself.
                            activityDesigner.MainArea.EditLabel();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The inverse of Menu_ShowLabel: the same layout flags are set to false.
        /// </summary>
        void Menu_HideLabel(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    ProcessView.LineLayoutData(component as Line).LabelVisible = false;
                }
                else if (component is Activity)
                {
                    ProcessView.ActivityLayoutData(component as Activity).IsMinimizedLabelVisible = false;
                }
            }
        }

        /// <summary>
        /// Asks for a color with the Windows Forms dialog and applies it to every selected activity
        /// and line. If the dialog is cancelled, nothing changes.
        /// </summary>
        private void Menu_ChangeColor(object sender, EventArgs e)
        {
            wf.ColorDialog colorDialog = new wf.ColorDialog();
            colorDialog.AllowFullOpen = true;
            colorDialog.AnyColor = true;

            if (colorDialog.ShowDialog() == wf.DialogResult.OK)
            {
                // Change each of the selected components on the designer view to the new color.
                foreach (object component in ProcessView.Selection.GetSelectedComponents())
                {
                    // If this is an activity, save these new colors to the layout.
                    if (component is Activity)
                    {
                        foreach (ProcessActivityDesigner designer in ActivityDesigners)
                        {
                            if (designer.Activity == (component as Activity))
                            {
                                // The dialog returns a System.Drawing color, which is converted to
                                // a WPF color. The designer is repainted with ChangeColor and the
                                // color is stored in the layout with the Save call.
                                designer.ChangeColor(Utilities.ConvertToSystemWindowsMediaColor(colorDialog.Color));
                                designer.SaveColorChanges(Utilities.ConvertToSystemWindowsMediaColor(colorDialog.Color));
                            }
                        }
                    }

                    // If this is a line, save these new colors to the layout.
                    if (component is Line)
                    {
                        foreach (ProcessLineDesigner designer in LineDesigners)
                        {
                            if (designer.Line == (component as Line))
                            {
                                designer.ChangeColor(Utilities.ConvertToSystemWindowsMediaColor(colorDialog.Color));
                                designer.SaveColor(Utilities.ConvertToSystemWindowsMediaColor(colorDialog.Color));
                            }
                        }
                    }
                }

                // The designer is redrawn once, after all selected components have been updated.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Loads an image or XAML file and stores it as the icon of each selected activity and
        /// event. All changes are grouped into one designer transaction, so they undo together.
        /// </summary>
        private void Menu_ChangeIcon(object sender, EventArgs e)
        {
            var fileDialog = new wf.OpenFileDialog();
            fileDialog.Filter = "PNG Files (*.png)|*.png|Icons (*.ico)|*.ico|Bitmaps (*.bmp)|*.bmp|XAML Files (*.xaml)|*.xaml";
            fileDialog.Multiselect = false;
            // FilterIndex is 1-based, so PNG is the filter preselected in the dialog.
            fileDialog.FilterIndex = 1;

            // Tracks whether any icon was saved. This decides below whether the transaction is
            // committed or cancelled.
            bool iconChanged = false;

            if (fileDialog.ShowDialog() == wf.DialogResult.OK)
            {
                DesignerTransaction transaction = null;
                // The designer host comes from the root editor's process. Without a host, icons
                // are still saved but no transaction wraps them.
                IDesignerHost host = KPRContainer.RootEditor.Process.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if(host != null)
                {
                    transaction = host.CreateTransaction("Changed activity icon");
                }

                foreach (object component in ProcessView.Selection.GetSelectedComponents())
                {
                    if (component is Activity)
                    {
                        foreach (ProcessActivityDesigner designer in ActivityDesigners)
                        {
                            if (designer.Activity == (component as Activity))
                            {
                                try
                                {
                                    // The format is chosen by file extension, compared in lower
                                    // case, so ".PNG" and ".png" both match. An extension outside
                                    // these four saves nothing.
                                    if (fileDialog.FileName.ToLower().EndsWith(".bmp") == true)
                                    {
                                        // BitmapCacheOption.OnLoad decodes the whole image up
                                        // front. Only the first frame is used, which matters for
                                        // multi-frame files.
                                        BitmapSource source = new BmpBitmapDecoder(new Uri(fileDialog.FileName), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                        Image i = new mw.Controls.Image();
                                        i.Source = source;

                                        designer.SaveIcon(i);
                                        iconChanged = true;
                                    }
                                    else if (fileDialog.FileName.ToLower().EndsWith(".ico") == true)
                                    {
                                        BitmapSource source = new IconBitmapDecoder(new Uri(fileDialog.FileName), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                        Image i = new mw.Controls.Image();
                                        i.Source = source;

                                        designer.SaveIcon(i);
                                        iconChanged = true;
                                    }
                                    else if (fileDialog.FileName.ToLower().EndsWith(".png") == true)
                                    {
                                        BitmapSource source = new PngBitmapDecoder(new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                        Image i = new mw.Controls.Image();
                                        i.BeginInit();
                                        i.Source = source;
                                        i.EndInit();

                                        designer.SaveIcon(i);
                                        iconChanged = true;
                                    }
                                    else if (fileDialog.FileName.ToLower().EndsWith(".xaml") == true)
                                    {
                                        // A XAML icon is not decoded as an image. The file's bytes
                                        // are read in one Read call, turned into text as UTF-8,
                                        // and stored as a string.
                                        Stream stream = new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                                        Byte[] bytes = new byte[stream.Length];
                                        stream.Read(bytes, 0, (int)stream.Length);
                                        string Xaml = System.Text.Encoding.UTF8.GetString(bytes);

                                        designer.SaveIcon(Xaml);
                                        iconChanged = true;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    if (component is Event)
                    {
                        // Events have no direct designer lookup here, so every activity's events
                        // area is searched for the designer of the selected event.
                        foreach (ProcessActivityDesigner designer in ActivityDesigners)
                        {
                            foreach (ProcessEventDesigner eventDesigner in designer.MainArea.EventsArea.EventDesigners)
                            {
                                if (eventDesigner.Event == (component as Event))
                                {
                                    try
                                    {
                                        if (fileDialog.FileName.ToLower().EndsWith(".bmp") == true)
                                        {
                                            BitmapSource source = new BmpBitmapDecoder(new Uri(fileDialog.FileName), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                            Image i = new mw.Controls.Image();
                                            i.Source = source;

                                            // For bmp and ico, the event designer's displayed icon
                                            // is changed as well as the saved one.
                                            eventDesigner.ChangeIcon(i);
                                            eventDesigner.SaveIcon(i);
                                            iconChanged = true;
                                        }
                                        else if (fileDialog.FileName.ToLower().EndsWith(".ico") == true)
                                        {
                                            BitmapSource source = new IconBitmapDecoder(new Uri(fileDialog.FileName), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                            Image i = new mw.Controls.Image();
                                            i.Source = source;

                                            eventDesigner.ChangeIcon(i);
                                            eventDesigner.SaveIcon(i);
                                            iconChanged = true;
                                        }
                                        else if (fileDialog.FileName.ToLower().EndsWith(".png") == true)
                                        {
                                            BitmapSource source = new PngBitmapDecoder(new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                                            Image i = new mw.Controls.Image();
                                            i.BeginInit();
                                            i.Source = source;
                                            i.EndInit();

                                            eventDesigner.SaveIcon(i);
                                            iconChanged = true;
                                        }
                                        else if (fileDialog.FileName.ToLower().EndsWith(".xaml") == true)
                                        {
                                            Stream stream = new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                                            Byte[] bytes = new byte[stream.Length];
                                            stream.Read(bytes, 0, (int)stream.Length);

                                            string Xaml = System.Text.Encoding.UTF8.GetString(bytes);

                                            eventDesigner.SaveIcon(Xaml);
                                            iconChanged = true;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }

                // The transaction is committed only if at least one icon was saved. Otherwise it
                // is cancelled, so no empty undo entry is left.
                if (transaction != null)
                {
                    if (iconChanged == true)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Docks the label of each selected line, then calls UpdateLine(false) so the line is
        /// redrawn with its label in the new place.
        /// </summary>
        void Menu_DockLineLabel(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    foreach (ProcessLineDesigner designer in LineDesigners)
                    {
                        if (designer.Line == (component as Line))
                        {
                            designer.DockLineLabel();
                            designer.UpdateLine(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips the pinned state of each selected line. The same handler serves both the Pin and
        /// Unpin verbs, so a mixed selection has each line inverted.
        /// </summary>
        void Menu_PinLine(object sender, EventArgs e)
        {
            foreach (object component in ProcessView.Selection.GetSelectedComponents())
            {
                if (component is Line)
                {
                    foreach (ProcessLineDesigner designer in LineDesigners)
                    {
                        if (designer.Line == (component as Line))
                        {
                            designer.IsPinned = !designer.IsPinned;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the context menu from the base verbs, then adds verbs that depend on what is
        /// selected. Nothing is added when there is no root editor.
        /// </summary>
        protected override WorkflowDesignerVerbCollection ContextMenuVerbs
        {
            get
            {
                WorkflowDesignerVerbCollection menuItems = base.ContextMenuVerbs;

                // IT IS CRUCIAL TO CALL 'CreateVerb' ON EVERY VERB ADDED TO THE MENUITEMS THAT SHOULD EVENTUALLY BE VISIBLE ON SCREEN

                var editor = KPRContainer.RootEditor;

                if (editor != null)
                {
                    // Despite its name, this is set when a selected object has no notes or has at
                    // least one hidden note. It picks the toggle verb over the hide verb below.
                    bool anyShownNotes = false; // Checks each item that can have notes to determine if it's notes are visible or not.
                    bool lineSelected = false;
                    bool canEditLabel = false;
                    bool canShowLabel = false;
                    bool canHideLabel = false;
                    bool canPinLine = false;
                    bool canUnPinLine = false;
                    bool canDockLabel = false;
                    bool activitySelected = false;

                    // The flags accumulate over the whole selection. A mix of lines with shown and
                    // hidden labels, or pinned and unpinned lines, can therefore enable both verbs
                    // of a pair.
                    foreach (object component in ProcessView.Selection.GetSelectedComponents())
                    {
                        if (component is K2Object)
                        {
                            var noteList = GetNotesForK2Object(component as K2Object);
                            if (noteList.Count == 0)
                                anyShownNotes = true;
                            else
                            {
                                foreach (var label in noteList)
                                {
                                    // The Tag of each note label holds its layout data, which
                                    // carries the note's visibility.
                                    var layout = label.Tag as ProcessViewNoteLayoutData;
                                    if (!layout.Visible)
                                    {
                                        anyShownNotes = true;
                                        break;
                                    }
                                }
                            }

                            if (component is Activity || component is Line || component is Event)
                            {
                                if (component is Activity)
                                {
                                    activitySelected = true;
                                }

                                // lineSelected is set for activities as well as lines, which is
                                // what makes Change Color appear for either.
                                if (component is Activity || component is Line)
                                {
                                    lineSelected = true;

                                    if (component is Line)
                                    {
                                        var layout = ProcessView.LineLayoutData(component as Line);
                                        if (layout.LabelVisible)
                                        {
                                            canEditLabel = false;
                                            canHideLabel = true;
                                        }
                                        else
                                        {
                                            canHideLabel = false;
                                            canShowLabel = true;
                                        }

                                        if (layout.IsLinePinned)
                                        {
                                            canUnPinLine = true;
                                        }
                                        else
                                        {
                                            canPinLine = true;
                                        }

                                        canDockLabel = true;
                                    }
                                }
                            }
                        }
                    }

                    // Either branch adds a single verb with the same text. The handler is
                    // Menu_ToggleNotes with an unchecked item, or Menu_HideNotes with a checked
                    // item when every selected object's notes are all visible.
                    if (anyShownNotes == true)
                    {
                        WorkflowDesignerVerb verb = new WorkflowDesignerVerb(VisualDesigners.Resources.ToggleNotesMenuText, Menu_ToggleNotes, WorkflowDesignerVerbGroups.ShowGroup);
                        verb.Checked = !anyShownNotes;
                        menuItems.Add(CreateVerb(verb, editor.RemoveCommandList));
                    }
                    else
                    {
                        WorkflowDesignerVerb verb = new WorkflowDesignerVerb(VisualDesigners.Resources.ToggleNotesMenuText, Menu_HideNotes, WorkflowDesignerVerbGroups.ShowGroup);
                        verb.Checked = !anyShownNotes;
                        menuItems.Add(CreateVerb(verb, editor.RemoveCommandList));
                    }

                    if (lineSelected == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ChangeColorMenuText, Menu_ChangeColor, WorkflowDesignerVerbGroups.AlignGroup), editor.RemoveCommandList));
                    }

                    if (canEditLabel == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ShowLabelMenuText, Menu_EditLabel, WorkflowDesignerVerbGroups.LabelGroup), editor.RemoveCommandList));
                    }

                    if (canShowLabel == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ShowLabelMenuText, Menu_ShowLabel, WorkflowDesignerVerbGroups.LabelGroup), editor.RemoveCommandList));
                    }

                    if (canHideLabel == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.HideLabelMenuText, Menu_HideLabel, WorkflowDesignerVerbGroups.LabelGroup), editor.RemoveCommandList));
                    }

                    if (canUnPinLine == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.UnPinLineMenuText, Menu_PinLine, WorkflowDesignerVerbGroups.AlignGroup), editor.RemoveCommandList));
                    }

                    if (canPinLine == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.PinLineMenuText, Menu_PinLine, WorkflowDesignerVerbGroups.AlignGroup), editor.RemoveCommandList));
                    }

                    if (canDockLabel == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.DockLineLabelMenuText, Menu_DockLineLabel, WorkflowDesignerVerbGroups.LabelGroup), editor.RemoveCommandList));
                    }

                    // Change Icon appears only when an activity is selected. Menu_ChangeIcon also
                    // handles selected events, but only when an activity is part of the same
                    // selection.
                    if (activitySelected == true)
                    {
                        menuItems.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ChangeIconMenuText, Menu_ChangeIcon, WorkflowDesignerVerbGroups.AlignGroup), editor.RemoveCommandList));
                    }
                }

                return menuItems;
            }
        }

        #endregion
    }
}
