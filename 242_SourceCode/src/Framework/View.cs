/*
 * Provides the abstract base for designer views: it turns editing commands into events, looks up
 * designer services through its container chain, and checks whether the project's registered
 * environment offers a matching view. A command host asks QueryCommandStatus first and then calls
 * ExecuteCommand. ExecuteCommand runs the same status check itself and only dispatches when the
 * Enabled flag comes back. Each dispatch builds an event-args object, raises the matching event
 * through a virtual On method and reports the handler's Handled value. The undo manager, designer
 * host, selection and project are resolved again from Container on every access, so nothing is
 * cached across container changes. Dispose releases the lazily built image and clears every event
 * this class declares.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Configuration;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

using SourceCode.Configuration;

using SourceCode.Framework.Design;
using SourceCode.Framework.Deployment;

namespace SourceCode.Framework
{
    /// <summary>
    /// Subclasses customise behaviour by overriding CreateImage, the OnQueryCommand methods that
    /// decide which commands are enabled, the On command methods, and OnPrepareForDeployment. The
    /// interfaces are partly implemented explicitly at the end of the class, and those
    /// implementations forward to the protected or public members here.
    /// </summary>
    public abstract class View : SourceCode.Framework.Design.NamedObject, IServiceProvider, IDeployable, ICommandHandler, IPersistableView
    {
        /// <summary>
        /// Cache for the result of CreateImage. The view owns it, so Dispose disposes it when
        /// disposing is true and then clears the reference.
        /// </summary>
        private K2Image _image;
        private string _layoutName;

        public View()
        {
        }

        /// <summary>
        /// Virtual so subclasses can change it. The setter does not assign the field directly; it
        /// passes the field by reference to the base class's OnNotifyPropertyChanged helper
        /// together with the property name "LayoutName".
        /// </summary>
        public virtual string LayoutName
        {
            get { return _layoutName; }
            set { OnNotifyPropertyChanged<string>("LayoutName", ref _layoutName, value); }     
        }
    
        /// <summary>
        /// Every service lookup in this class goes through this method. It returns null when
        /// Container is null or does not implement System.IServiceProvider. Otherwise the result is
        /// whatever the container's provider returns, which may also be null. Callers must
        /// therefore handle null, as UndoManager, DesignerHost and Selection do with their "as"
        /// casts.
        /// </summary>
        protected internal object GetService(Type serviceType)
        {
            if (Container != null && Container is System.IServiceProvider)
            {
                return ((System.IServiceProvider)Container).GetService(serviceType);
            }
            return null;
        }
 
        /// <summary>
        /// Default factory for Image. It returns null, so a view that does not override it has no
        /// image.
        /// </summary>
        protected virtual K2Image CreateImage()
        {
            return null;
        }

        /// <summary>
        /// Lazily built image. The first read calls CreateImage and keeps the result. Because the
        /// cache is only tested for null, a factory that returns null is called again on every read
        /// until it returns something. After Dispose clears _image, the next read rebuilds it
        /// through CreateImage.
        /// </summary>
        public virtual K2Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = CreateImage();
                }
                return _image;
            }
            // Protected so only subclasses can replace the image. Like LayoutName, the value goes
            // through the base notify helper with the field by reference. The setter does not
            // dispose the previous image.
            protected set 
            { 
                OnNotifyPropertyChanged<K2Image>("Image", ref _image, value);
            }           
        }

        /// <summary>
        /// Resolved through GetService on each read, so it is null whenever the container does not
        /// offer the undo manager service. QueryCommandStatus checks for that null before using it
        /// for Undo and Redo.
        /// </summary>
        protected SourceCode.Framework.Design.IOleUndoManager UndoManager
        {
            get { return GetService(typeof(SourceCode.Framework.Design.IOleUndoManager)) as SourceCode.Framework.Design.IOleUndoManager; }
        }

        /// <summary>
        /// Takes two hops: the designer host is fetched from the container, and the selection
        /// service is fetched from the host. The result is null if either step finds nothing.
        /// HasSelection relies on this null to report no selection.
        /// </summary>
        public ISelectionService Selection
        {
            get 
            {
                if (this.DesignerHost != null)
                    return this.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
                else
                    return null;
            }
        }

        /// <summary>
        /// Runs a command and returns whether it was handled. If the status from QueryCommandStatus
        /// lacks the Enabled flag, it returns false at once without raising anything. Otherwise it
        /// walks the if-else chain to the first matching command id. Undo and Redo act on the undo
        /// manager directly. Every other match wraps the id in event args, calls the virtual On
        /// method and copies e.Handled back. An id that passes the gate but matches no branch
        /// returns false.
        /// </summary>
        public virtual bool ExecuteCommand(CommandID commandId)
        {
            // With the default OnQueryCommand implementations, only the align commands and Undo or
            // Redo with pending units come back Enabled. Commands such as Copy or Delete therefore
            // return false here unless a subclass overrides their status method. A QueryCommand
            // subscriber that cancels also blocks the command at this point.
            if ((QueryCommandStatus(commandId) & QueryCommandResult.Enabled) != QueryCommandResult.Enabled)
                return false;

            bool handled = false;

            // Print and Properties are matched against StandardCommandIdentifiers rather than
            // StandardCommands, so their ids come from this framework's own identifier table.
            if (commandId.Equals(StandardCommandIdentifiers.PrintCommand))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnPrint(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Undo) || commandId.Equals(StandardCommands.MultiLevelUndo))
            {
                // Undo and MultiLevelUndo both call UndoTo with null, and the branch reports
                // handled without inspecting any result. UndoManager is read again here through
                // GetService rather than reused from the status check.
                this.UndoManager.UndoTo(null);
                handled = true;
            }
            else if (commandId.Equals(StandardCommands.Redo) || commandId.Equals(StandardCommands.MultiLevelRedo))
            {
                // Mirrors the undo branch for Redo and MultiLevelRedo, with RedoTo called with
                // null.
                this.UndoManager.RedoTo(null);
                handled = true;
            }
            else if (commandId.Equals(StandardCommands.AlignBottom) || commandId.Equals(StandardCommands.AlignHorizontalCenters) ||
                commandId.Equals(StandardCommands.AlignLeft) || commandId.Equals(StandardCommands.AlignRight) || 
                commandId.Equals(StandardCommands.AlignToGrid) || commandId.Equals(StandardCommands.AlignTop) ||
                commandId.Equals(StandardCommands.AlignVerticalCenters))
            {
                // All seven align command ids share one Align event. The args carry the original
                // command id, so a handler tells apart, for example, AlignLeft from AlignToGrid by
                // reading that id rather than by subscribing to separate events.
                AlignViewCommandEventArgs e = new AlignViewCommandEventArgs(commandId);
                OnAlign(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.ArrangeBottom) || commandId.Equals(StandardCommands.ArrangeIcons) ||
                commandId.Equals(StandardCommands.ArrangeRight))
            {
                // ArrangeBottom, ArrangeIcons and ArrangeRight share the Arrange event in the same
                // way, with the id carried in the args.
                ArrangeViewCommandEventArgs e = new ArrangeViewCommandEventArgs(commandId);
                OnArrange(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.BringToFront))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnBringToFront(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.BringForward))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnBringForward(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.SendToBack))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnSendToBack(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.SendBackward))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnSendBackwards(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.SelectAll))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnSelectAll(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.ShowGrid))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnViewGrid(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.VertSpaceConcatenate))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnVertSpaceConcatenate(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.VertSpaceDecrease))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnVertSpaceDecrease(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.VertSpaceIncrease))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnVertSpaceIncrease(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.VertSpaceMakeEqual))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnVertSpaceMakeEqual(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceConcatenate))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnHorizSpaceConcatenate(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceDecrease))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnHorizSpaceDecrease(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceIncrease))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnHorizSpaceIncrease(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceMakeEqual))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnHorizSpaceMakeEqual(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.CenterHorizontally))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnCenterHorizontally(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.CenterVertically))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnCenterVertically(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.LockControls))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnLockControls(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommandIdentifiers.PropertiesCtxMenuItem))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnProperties(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.SizeToControlHeight) || commandId.Equals(StandardCommands.SizeToControlWidth) ||
                commandId.Equals(StandardCommands.SizeToControl) || commandId.Equals(StandardCommands.SizeToFit) ||
                commandId.Equals(StandardCommands.SizeToGrid))
            {
                // The five size-to commands share one SizeControl event. The handler decides, from
                // the carried command id, whether to match height, width, both, fit or grid.
                SizingViewCommandEventArgs e = new SizingViewCommandEventArgs(commandId);
                OnSizeControl(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Group))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnGroup(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Ungroup))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnUngroup(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Delete))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnDelete(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Copy))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnCopy(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Paste))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnPaste(e);
                handled = e.Handled;
            }
            else if (commandId.Equals(StandardCommands.Cut))
            {
                ViewCommandEventArgs e = new ViewCommandEventArgs(commandId);
                OnCut(e);
                handled = e.Handled;
            }

            // Stays false for an unmatched id. For an event branch it holds whatever the
            // subscribers left in e.Handled, so a branch with no subscriber reports the args'
            // initial Handled value.
            return handled;
        }

        #region Events

        /// <summary>
        /// Each command event is a field-like event that is null until someone subscribes. The
        /// matching On method raises it and Dispose sets it back to null.
        /// </summary>
        public event EventHandler<ViewCommandEventArgs> Cut;
        public event EventHandler<ViewCommandEventArgs> Copy;
        public event EventHandler<ViewCommandEventArgs> Delete;
        public event EventHandler<ViewCommandEventArgs> Paste;

        public event EventHandler<AlignViewCommandEventArgs> Align;
        public event EventHandler<ArrangeViewCommandEventArgs> Arrange;
        public event EventHandler<ViewCommandEventArgs> BringToFront;
        public event EventHandler<ViewCommandEventArgs> BringForward;
        public event EventHandler<ViewCommandEventArgs> Print;
        public event EventHandler<ViewCommandEventArgs> SendToBack;
        public event EventHandler<ViewCommandEventArgs> SendBackwards;
        public event EventHandler<ViewCommandEventArgs> SelectAll;
        public event EventHandler<ViewCommandEventArgs> ViewGrid;
        public event EventHandler<ViewCommandEventArgs> VertSpaceDecrease;
        public event EventHandler<ViewCommandEventArgs> VertSpaceConcatenate;
        public event EventHandler<ViewCommandEventArgs> VertSpaceIncrease;
        public event EventHandler<ViewCommandEventArgs> VertSpaceMakeEqual;
        public event EventHandler<ViewCommandEventArgs> HorizSpaceDecrease;
        public event EventHandler<ViewCommandEventArgs> HorizSpaceConcatenate;
        public event EventHandler<ViewCommandEventArgs> HorizSpaceIncrease;
        public event EventHandler<ViewCommandEventArgs> HorizSpaceMakeEqual;
        public event EventHandler<ViewCommandEventArgs> CenterVertically;
        public event EventHandler<ViewCommandEventArgs> CenterHorizontally;
        public event EventHandler<ViewCommandEventArgs> LockControls;
        public event EventHandler<ViewCommandEventArgs> Properties;
        public event EventHandler<SizingViewCommandEventArgs> SizeControl;
        public event EventHandler<ViewCommandEventArgs> Group;
        public event EventHandler<ViewCommandEventArgs> Ungroup;

        /// <summary>
        /// Every On command method follows the same pattern: raise the event only when it has
        /// subscribers, passing this view as sender. An override that skips the base call
        /// suppresses the event but can still set e.Handled itself for ExecuteCommand to report.
        /// </summary>
        protected virtual void OnDelete(ViewCommandEventArgs e)
        {
            if (Delete != null) Delete(this, e);
        }

        protected virtual void OnPaste(ViewCommandEventArgs e)
        {
            if (Paste != null) Paste(this, e);
        }

        protected virtual void OnCut(ViewCommandEventArgs e)
        {
            if (Cut != null) Cut(this, e);
        }

        protected virtual void OnCopy(ViewCommandEventArgs e)
        {
            if (Copy != null) Copy(this, e);
        }

        /// <summary>
        /// Align takes AlignViewCommandEventArgs rather than the plain args type, matching the
        /// grouped align branch in ExecuteCommand.
        /// </summary>
        protected virtual void OnAlign(AlignViewCommandEventArgs e)
        {
            if (Align != null) Align(this, e);
        }

        protected virtual void OnLockControls(ViewCommandEventArgs e)
        {
            if (LockControls != null) LockControls(this, e);
        }

        protected virtual void OnGroup(ViewCommandEventArgs e)
        {
            if (Group != null) Group(this, e);
        }

        protected virtual void OnUngroup(ViewCommandEventArgs e)
        {
            if (Ungroup != null) Ungroup(this, e);
        }

        /// <summary>
        /// SizeControl uses SizingViewCommandEventArgs, matching the grouped sizing branch.
        /// </summary>
        protected virtual void OnSizeControl(SizingViewCommandEventArgs e)
        {
            if (SizeControl != null) SizeControl(this, e);
        }

        protected virtual void OnProperties(ViewCommandEventArgs e)
        {
            if (Properties != null) Properties(this, e);
        }

        protected virtual void OnHorizSpaceMakeEqual(ViewCommandEventArgs e)
        {
            if (HorizSpaceMakeEqual != null) HorizSpaceMakeEqual(this, e);
        }

        protected virtual void OnHorizSpaceConcatenate(ViewCommandEventArgs e)
        {
            if (HorizSpaceConcatenate != null) HorizSpaceConcatenate(this, e);
        }

        protected virtual void OnHorizSpaceDecrease(ViewCommandEventArgs e)
        {
            if (HorizSpaceDecrease != null) HorizSpaceDecrease(this, e);
        }

        protected virtual void OnCenterVertically(ViewCommandEventArgs e)
        {
            if (CenterVertically != null) CenterVertically(this, e);
        }

        protected virtual void OnCenterHorizontally(ViewCommandEventArgs e)
        {
            if (CenterHorizontally != null) CenterHorizontally(this, e);
        }

        protected virtual void OnHorizSpaceIncrease(ViewCommandEventArgs e)
        {
            if (HorizSpaceIncrease != null) HorizSpaceIncrease(this, e);
        }

        protected virtual void OnSendBackwards(ViewCommandEventArgs e)
        {
            if (SendBackwards != null) SendBackwards(this, e);
        }

        protected virtual void OnVertSpaceMakeEqual(ViewCommandEventArgs e)
        {
            if (VertSpaceMakeEqual != null) VertSpaceMakeEqual(this, e);
        }

        protected virtual void OnVertSpaceConcatenate(ViewCommandEventArgs e)
        {
            if (VertSpaceConcatenate != null) VertSpaceConcatenate(this, e);
        }

        protected virtual void OnVertSpaceDecrease(ViewCommandEventArgs e)
        {
            if (VertSpaceDecrease != null) VertSpaceDecrease(this, e);
        }

        protected virtual void OnVertSpaceIncrease(ViewCommandEventArgs e)
        {
            if (VertSpaceIncrease != null) VertSpaceIncrease(this, e);
        }

        protected virtual void OnViewGrid(ViewCommandEventArgs e)
        {
            if (ViewGrid != null) ViewGrid(this, e);
        }

        protected virtual void OnSelectAll(ViewCommandEventArgs e)
        {
            if (SelectAll != null) SelectAll(this, e);
        }

        protected virtual void OnSendToBack(ViewCommandEventArgs e)
        {
            if (SendToBack != null) SendToBack(this, e);
        }

        /// <summary>
        /// Print is raised only from the PrintCommand branch of ExecuteCommand.
        /// </summary>
        protected virtual void OnPrint(ViewCommandEventArgs e)
        {
            if (Print != null) Print(this, e);
        }

        protected virtual void OnBringForward(ViewCommandEventArgs e)
        {
            if (BringForward != null) BringForward(this, e);
        }

        protected virtual void OnBringToFront(ViewCommandEventArgs e)
        {
            if (BringToFront != null) BringToFront(this, e);
        }

        protected virtual void OnArrange(ArrangeViewCommandEventArgs e)
        {
            if (Arrange != null) Arrange(this, e);
        }

        /// <summary>
        /// Reports the status of a command. The general QueryCommand event runs first and can veto
        /// any command. Undo and Redo are decided by whether the undo manager has at least one unit
        /// to fetch. Every other recognised id is passed to its virtual OnQueryCommand method,
        /// whose return value is the answer. An unknown id, or an Undo or Redo with nothing
        /// available, falls to the final NotSupported.
        /// </summary>
        public virtual QueryCommandResult QueryCommandStatus(CommandID commandId)
        {
            // Raised for every command id, including ones with no specific branch below. Handlers
            // can only veto a command here, by setting CancelCommand; they cannot enable one.
            if (QueryCommand != null)
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                QueryCommand(this, e);
                // A veto returns NotSupported before any specific check. For example, a subscriber
                // that cancels Copy stops both the status report and, through the gate in
                // ExecuteCommand, the command itself.
                if (e.CancelCommand)
                    return QueryCommandResult.NotSupported;
            }

            if (commandId.Equals(StandardCommands.Undo))
            {
                SourceCode.Framework.Design.IEnumOleUndoUnits enumUndoableUnits;
                // A single-slot buffer, because the check only needs to know whether one undoable
                // unit exists, not to list them all.
                IOleUndoUnit[] undoableUnits = new IOleUndoUnit[1];
                // UndoManager comes from the container's service provider and is null when the
                // container is missing or doesn't provide IOleUndoManager. In that case the
                // command is reported unavailable.
                SourceCode.Framework.Design.IOleUndoManager undoManager = UndoManager;
                if (undoManager == null)
                    return QueryCommandResult.NotSupported;
                // Fills the enumerator through an out parameter. A null enumerator skips the fetch
                // and leads to NotSupported.
                undoManager.EnumUndoable(out enumUndoableUnits);
                if (enumUndoableUnits != null)
                {
                    uint nbUnitsFetched;
                    // Next follows the COM convention in which 0 means S_OK. Both that result and
                    // a fetched count above zero are required. With one unit on the stack, Next(1,
                    // …) yields 0 and a count of 1, so Undo reports Enabled and Supported. With an
                    // empty stack, the count is 0 and the method falls through to NotSupported.
                    if (enumUndoableUnits.Next(1, undoableUnits, out nbUnitsFetched) == 0 && nbUnitsFetched > 0)
                        return QueryCommandResult.Enabled | QueryCommandResult.Supported;
                    else
                    {
                        enumUndoableUnits = null;
                        undoableUnits = null;
                    }
                }
            }
            else if (commandId.Equals(StandardCommands.Redo))
            {
                // Same check as Undo, but over EnumRedoable. Redo is enabled only while at least
                // one redoable unit can be fetched.
                SourceCode.Framework.Design.IEnumOleUndoUnits enumUndoableUnits;
                IOleUndoUnit[] undoableUnits = new IOleUndoUnit[1];
                SourceCode.Framework.Design.IOleUndoManager undoManager = UndoManager;
                if (undoManager == null)
                    return QueryCommandResult.NotSupported;
                undoManager.EnumRedoable(out enumUndoableUnits);
                if (enumUndoableUnits != null)
                {
                    uint nbUnitsFetched;
                    if (enumUndoableUnits.Next(1, undoableUnits, out nbUnitsFetched) == 0 && nbUnitsFetched > 0)
                        return QueryCommandResult.Enabled | QueryCommandResult.Supported;
                    else
                    {
                        enumUndoableUnits = null;
                        undoableUnits = null;
                    }
                }
            }
            else if (commandId.Equals(StandardCommands.AlignBottom) || commandId.Equals(StandardCommands.AlignHorizontalCenters) ||
                commandId.Equals(StandardCommands.AlignLeft) || commandId.Equals(StandardCommands.AlignRight) ||
                commandId.Equals(StandardCommands.AlignToGrid) || commandId.Equals(StandardCommands.AlignTop) ||
                commandId.Equals(StandardCommands.AlignVerticalCenters))
            {
                // The align ids share AlignViewQueryCommandEventArgs and a single status method,
                // mirroring the grouping used in ExecuteCommand.
                AlignViewQueryCommandEventArgs e = new AlignViewQueryCommandEventArgs(commandId);
                return OnQueryCommandAligned(e);
            }
            else if (commandId.Equals(StandardCommands.ArrangeBottom) || commandId.Equals(StandardCommands.ArrangeIcons) ||
                commandId.Equals(StandardCommands.ArrangeRight))
            {
                ArrangeViewQueryCommandEventArgs e = new ArrangeViewQueryCommandEventArgs(commandId);
                return OnQueryCommandArrange(e);
            }
            else if (commandId.Equals(StandardCommandIdentifiers.PrintCommand))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandPrint(e);
            }
            else if (commandId.Equals(StandardCommands.BringToFront))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandBringToFront(e);
            }
            else if (commandId.Equals(StandardCommands.BringForward))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandBringForward(e);
            }
            else if (commandId.Equals(StandardCommands.SendToBack))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandSendToBack(e);
            }
            else if (commandId.Equals(StandardCommands.SendBackward))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandSendBackwards(e);
            }
            else if (commandId.Equals(StandardCommands.SelectAll))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandSelectAll(e);
            }
            else if (commandId.Equals(StandardCommands.ShowGrid))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandViewGrid(e);
            }
            else if (commandId.Equals(StandardCommands.VertSpaceConcatenate))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandVertSpaceConcatenate(e);
            }
            else if (commandId.Equals(StandardCommands.VertSpaceDecrease))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandVertSpaceDecrease(e);
            }
            else if (commandId.Equals(StandardCommands.VertSpaceIncrease))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandVertSpaceIncrease(e);
            }
            else if (commandId.Equals(StandardCommands.VertSpaceMakeEqual))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandVertSpaceMakeEqual(e);
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceConcatenate))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandHorizSpaceConcatenate(e);
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceDecrease))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandHorizSpaceDecrease(e);
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceIncrease))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandHorizSpaceIncrease(e);
            }
            else if (commandId.Equals(StandardCommands.HorizSpaceMakeEqual))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandHorizSpaceMakeEqual(e);
            }
            else if (commandId.Equals(StandardCommands.CenterHorizontally))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandCenterHorizontally(e);
            }
            else if (commandId.Equals(StandardCommands.CenterVertically))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandCenterVertically(e);
            }
            else if (commandId.Equals(StandardCommands.LockControls))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandLockControls(e);
            }
            else if (commandId.Equals(StandardCommandIdentifiers.PropertiesCtxMenuItem))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandProperties(e);
            }
            else if (commandId.Equals(StandardCommands.SizeToControlHeight) || commandId.Equals(StandardCommands.SizeToControlWidth) ||
                commandId.Equals(StandardCommands.SizeToControl) || commandId.Equals(StandardCommands.SizeToFit) ||
                commandId.Equals(StandardCommands.SizeToGrid))
            {
                // The sizing ids share SizingViewQueryCommandEventArgs and the
                // OnQueryCommandSizing status method.
                SizingViewQueryCommandEventArgs e = new SizingViewQueryCommandEventArgs(commandId);
                return OnQueryCommandSizing(e);
            }
            else if (commandId.Equals(StandardCommands.Group))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandGroup(e);
            }
            else if (commandId.Equals(StandardCommands.Ungroup))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandUngroup(e);
            }
            else if (commandId.Equals(StandardCommands.Delete))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandDelete(e);
            }
            else if (commandId.Equals(StandardCommands.Copy))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandCopy(e);
            }
            else if (commandId.Equals(StandardCommands.Paste))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandPaste(e);
            }
            else if (commandId.Equals(StandardCommands.Cut))
            {
                ViewQueryCommandEventArgs e = new ViewQueryCommandEventArgs(commandId);
                return OnQueryCommandCut(e);
            }

            // Reached for ids outside every branch and for Undo or Redo when no unit is available.
            return QueryCommandResult.NotSupported;
        }

        /// <summary>
        /// Raised before any command-specific status logic. The other QueryCommand events below are
        /// raised from their OnQueryCommand methods.
        /// </summary>
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommand;
        public event EventHandler<AlignViewQueryCommandEventArgs> QueryCommandAlign;
        public event EventHandler<ArrangeViewQueryCommandEventArgs> QueryCommandArrange;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandDelete;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandCopy;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandCut;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandPaste;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandSendToBack;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandSendBackwards;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandPrint;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandBringToFront;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandBringForward;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandSelectAll;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandViewGrid;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandVertSpaceDecrease;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandVertSpaceConcatenate;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandVertSpaceIncrease;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandVertSpaceMakeEqual;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandHorizSpaceDecrease;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandHorizSpaceConcatenate;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandHorizSpaceIncrease;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandHorizSpaceMakeEqual;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandCenterVertically;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandCenterHorizontally;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandLockControls;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandProperties;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandSizing;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandGroup;
        public event EventHandler<ViewQueryCommandEventArgs> QueryCommandUngroup;

        /// <summary>
        /// Raises QueryCommandAlign and then always returns Enabled and Supported. The args are not
        /// read back, so subscribers cannot change this result; a subclass must override the method
        /// to disable alignment, for example when nothing is selected.
        /// </summary>
        protected virtual QueryCommandResult OnQueryCommandAligned(AlignViewQueryCommandEventArgs e)
        {
            if (QueryCommandAlign != null) QueryCommandAlign(this, e);
            return QueryCommandResult.Enabled | QueryCommandResult.Supported;
        }

        /// <summary>
        /// Raises QueryCommandArrange and then returns NotSupported no matter what subscribers do.
        /// The same holds for every status method from here down. To make ExecuteCommand dispatch
        /// such a command, a subclass overrides its method and returns a value that includes
        /// Enabled.
        /// </summary>
        protected virtual QueryCommandResult OnQueryCommandArrange(ArrangeViewQueryCommandEventArgs e)
        {
            if (QueryCommandArrange != null) QueryCommandArrange(this, e);
            return QueryCommandResult.NotSupported;
        }

        protected virtual QueryCommandResult OnQueryCommandDelete(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandDelete != null) QueryCommandDelete(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandCopy(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandCopy != null) QueryCommandCopy(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandCut(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandCut != null) QueryCommandCut(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandPaste(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandPaste != null) QueryCommandPaste(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandSendToBack(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandSendToBack != null) QueryCommandSendToBack(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandSendBackwards(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandSendBackwards != null) QueryCommandSendBackwards(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandBringToFront(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandBringToFront != null) QueryCommandBringToFront(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandPrint(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandPrint != null) QueryCommandPrint(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandBringForward(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandBringForward != null) QueryCommandBringForward(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandSelectAll(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandSelectAll != null) QueryCommandSelectAll(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandViewGrid(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandViewGrid != null) QueryCommandViewGrid(this, e);
            return QueryCommandResult.NotSupported;
        }
       
        protected virtual QueryCommandResult OnQueryCommandVertSpaceDecrease(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandVertSpaceDecrease != null) QueryCommandVertSpaceDecrease(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandVertSpaceConcatenate(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandVertSpaceConcatenate != null) QueryCommandVertSpaceConcatenate(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandVertSpaceIncrease(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandVertSpaceIncrease != null) QueryCommandVertSpaceIncrease(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandVertSpaceMakeEqual(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandVertSpaceMakeEqual != null) QueryCommandVertSpaceMakeEqual(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandHorizSpaceDecrease(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandHorizSpaceDecrease != null) QueryCommandHorizSpaceDecrease(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandHorizSpaceConcatenate(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandHorizSpaceConcatenate != null) QueryCommandHorizSpaceConcatenate(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandHorizSpaceIncrease(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandHorizSpaceIncrease != null) QueryCommandHorizSpaceIncrease(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandHorizSpaceMakeEqual(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandHorizSpaceMakeEqual != null) QueryCommandHorizSpaceMakeEqual(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandCenterVertically(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandCenterVertically != null) QueryCommandCenterVertically(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandCenterHorizontally(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandCenterHorizontally != null) QueryCommandCenterHorizontally(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandLockControls(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandLockControls != null) QueryCommandLockControls(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandProperties(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandProperties != null) QueryCommandProperties(this, e);
            return QueryCommandResult.NotSupported;
        }
        /// <summary>
        /// The sizing status method takes SizingViewQueryCommandEventArgs, while its event is
        /// declared with the plain query args type.
        /// </summary>
        protected virtual QueryCommandResult OnQueryCommandSizing(SizingViewQueryCommandEventArgs e)
        {
            if (QueryCommandSizing != null) QueryCommandSizing(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandGroup(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandGroup != null) QueryCommandGroup(this, e);
            return QueryCommandResult.NotSupported;
        }
        protected virtual QueryCommandResult OnQueryCommandUngroup(ViewQueryCommandEventArgs e)
        {
            if (QueryCommandUngroup != null) QueryCommandUngroup(this, e);
            return QueryCommandResult.NotSupported;
        }
        #endregion 

        /// <summary>
        /// Only forwards to the base for loading and saving. Any view-specific state must be read
        /// and written by a subclass override that still calls the base.
        /// </summary>
        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        /// <summary>
        /// Matters because GetService, UndoManager, Selection, DesignerHost and Project all read
        /// Container fresh on each access. After a container change they immediately resolve
        /// against the new parent without any refresh here.
        /// </summary>
        protected override void OnContainerChanged()
        {
            base.OnContainerChanged();
        }

        /// <summary>
        /// Explicit interface implementation so outside callers that hold the view as an
        /// IServiceProvider get the same container-backed lookup as the protected internal
        /// GetService.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        /// <summary>
        /// Null when the container offers no designer host. In that case Selection is null and
        /// HasSelection is false.
        /// </summary>
        protected IDesignerHost DesignerHost
        {
            get { return this.GetService(typeof(IDesignerHost)) as IDesignerHost; }
        }

        /// <summary>
        /// Reads DescriptionAttribute declared directly on the runtime type only, because inherit
        /// is false. A subclass without its own attribute returns null even if its base class has
        /// one. When several are found, only the first is used.
        /// </summary>
        public string GetResourceDescription()
        {
            object[] attributes = this.GetType().GetCustomAttributes(typeof(DescriptionAttribute), false);
            DescriptionAttribute description = null;
            if (attributes.Length > 0)
            {
                description = attributes[0] as DescriptionAttribute;
            }
            if (description != null)
            {
                return description.Description;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetResourceDescription but for DisplayNameAttribute. It also returns null
        /// when the concrete type lacks the attribute.
        /// </summary>
        public string GetResourceDisplayName()
        {
            object[] attributes = this.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false);
            DisplayNameAttribute displayName = null;
            if (attributes.Length > 0)
            {
                displayName = attributes[0] as DisplayNameAttribute;
            }
            if (displayName != null)
            {
                return displayName.DisplayName;
            }
            return null;
        }

        /// <summary>
        /// Returns the Name of the ConfigurationNameAttribute on the concrete type, or null. This
        /// is the same attribute that IsSameViewConfigurationName compares against the registered
        /// environment views.
        /// </summary>
        public string GetConfigurationName()
        {
            object[] attributes = this.GetType().GetCustomAttributes(typeof(ConfigurationNameAttribute), false);
            SourceCode.Configuration.ConfigurationNameAttribute configurationName = null;
            if (attributes.Length > 0)
            {
                configurationName = attributes[0] as SourceCode.Configuration.ConfigurationNameAttribute;
            }
            if (configurationName != null)
            {
                return configurationName.Name;
            }
            return null;
        }

        /// <summary>
        /// Virtual so a view can report a different command set. By default it returns the
        /// guidKPREditor identifier from StandardCommandIdentifiers.
        /// </summary>
        public virtual Guid CommandSetId
        {
            get { return StandardCommandIdentifiers.guidKPREditor; }
        }

        /// <summary>
        /// True only when a selection service exists and holds at least one component. The
        /// Selection getter runs twice here, repeating both service lookups.
        /// </summary>
        protected bool HasSelection
        {
            get
            {
                if (Selection != null && Selection.SelectionCount > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Runs in this order: dispose the image, drop all subscriptions, clear the image cache,
        /// then call the base. Event fields are cleared whether or not disposing is true, so views
        /// released by finalisation also stop referencing their handlers. The image is disposed
        /// only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _image != null)
            {
                _image.Dispose();
            }

            // Setting each field-like event to null removes every subscriber at once, so handlers
            // no longer keep references to this view or receive its commands after disposal.
            Print = null;
            Delete = null;
            Cut = null;
            QueryCommandPrint = null;
            QueryCommand = null;
            QueryCommandAlign = null;
            QueryCommandArrange = null;
            QueryCommandBringForward = null;
            QueryCommandBringToFront = null;
            QueryCommandCenterHorizontally = null;
            QueryCommandCenterVertically = null;
            QueryCommandCopy = null;
            QueryCommandCut = null;
            QueryCommandDelete = null;
            QueryCommandGroup = null;
            QueryCommandHorizSpaceConcatenate = null;
            QueryCommandHorizSpaceDecrease = null;
            QueryCommandHorizSpaceIncrease = null;
            QueryCommandHorizSpaceMakeEqual = null;
            QueryCommandLockControls = null;
            QueryCommandPaste = null;
            QueryCommandProperties = null;
            QueryCommandSelectAll = null;
            QueryCommandSendBackwards = null;
            QueryCommandSendToBack = null;
            QueryCommandSizing = null;
            QueryCommandGroup = null;
            QueryCommandSizing = null;
            QueryCommandUngroup = null;
            QueryCommandVertSpaceConcatenate = null;
            QueryCommandVertSpaceDecrease = null;
            QueryCommandVertSpaceIncrease = null;
            QueryCommandVertSpaceMakeEqual = null;
            QueryCommandViewGrid = null;

            Copy = null;
            Paste = null;
            Align = null;
            Arrange = null;
            BringToFront = null;
            BringForward = null;
            SendToBack = null;
            SendBackwards = null;
            SelectAll = null;
            ViewGrid = null;
            VertSpaceDecrease = null;
            VertSpaceConcatenate = null;
            VertSpaceIncrease = null;
            VertSpaceMakeEqual = null;
            HorizSpaceDecrease = null;
            HorizSpaceConcatenate = null;
            HorizSpaceIncrease = null;
            HorizSpaceMakeEqual = null;
            CenterVertically = null;
            CenterHorizontally = null;
            LockControls = null;
            Properties = null;
            SizeControl = null;
            Group = null;
            Ungroup = null;

            // Clearing the cache means a later read of Image calls CreateImage again instead of
            // returning the disposed object.
            _image = null;

            // The base dispose runs last, after this class has released its own resources.
            base.Dispose(disposing);
        }

        #region Designers

        /// <summary>
        /// Returns the first ConfigurationNameAttribute declared directly on the given type, or
        /// null. Because inherit is false, a type that only inherits the attribute counts as having
        /// none.
        /// </summary>
        private ConfigurationNameAttribute GetConfigurationAttribute(Type type)
        {
            ConfigurationNameAttribute attr = null;
            object[] attributes = type.GetCustomAttributes(typeof(ConfigurationNameAttribute), false);
            if (attributes.Length > 0)
            {
                attr = attributes[0] as ConfigurationNameAttribute;
            }
            return attr;
        }

        /// <summary>
        /// Resolves the type named by a registered view element. A rooted path such as a full file
        /// path is loaded with Assembly.LoadFrom, and anything else is treated as an assembly name
        /// for Assembly.Load. Load failures throw, and the exception propagates to
        /// HasAvailableDesigner. Assembly.GetType with only a name returns null when the type is
        /// missing.
        /// </summary>
        private Type GetTypeFromViewElement(ViewElement view)
        {
            Assembly assembly = null;

            // Path.IsPathRooted decides between a file location and an assembly display name. For
            // example, a value beginning with a drive letter and backslash is loaded from disk,
            // while a value of just an assembly name goes through the normal probing rules.
            if (Path.IsPathRooted(view.Assembly))
            {
                assembly = Assembly.LoadFrom(view.Assembly);
            }
            else
            {
                assembly = Assembly.Load(view.Assembly);
            }

            if (assembly != null)
            {
                return assembly.GetType(view.Type);
            }

            return null;
        }

        /// <summary>
        /// Compares this view's configuration name with that of the type registered in the element.
        /// It is the this-bound counterpart of the two-argument overload further down.
        /// </summary>
        private bool IsSameViewConfigurationName(ViewElement viewElement)
        {
            ConfigurationNameAttribute viewElementConfigurationName = null;
            ConfigurationNameAttribute ConfigurationName = null;

            Type viewElementType = GetTypeFromViewElement(viewElement);
            if (viewElementType != null)
            {
                viewElementConfigurationName = GetConfigurationAttribute(viewElementType);
            }

            ConfigurationName = GetConfigurationAttribute(this.GetType());

            // True only when both types carry the attribute and their names match. The comparison
            // is culture-sensitive and case-sensitive, so names that differ only in letter case
            // count as different. A registered type that cannot be found, or that lacks the
            // attribute, yields false.
            return (viewElementConfigurationName != null) && (ConfigurationName != null)
                && (String.Compare(viewElementConfigurationName.Name, ConfigurationName.Name, StringComparison.CurrentCulture) == 0);
        }

        /// <summary>
        /// Decides whether the project's environment registers a view type with the same
        /// configuration name as this view. With no project or no environment,
        /// RegisteredEnvironment is null and the answer is true. Otherwise the answer is true on
        /// the first matching element and false if none match.
        /// </summary>
        public bool HasAvailableDesigner
        {
            get
            {
                // This read can throw ConfigurationErrorsException when the environment name is
                // not registered or has no views, so callers may get an exception rather than
                // false. Each loop step can also load assemblies.
                if (this.RegisteredEnvironment != null)
                {
                    foreach (ViewElement viewElement in this.RegisteredEnvironment.Views)
                    {
                        if (this.IsSameViewConfigurationName(viewElement))
                            return true;
                    }

                    return false;
                }

                // No environment to check against, so the view is treated as having a designer.
                return true;
            }
        }

        /// <summary>
        /// Checks another view against the registered environment with the same name comparison. It
        /// requires RegisteredEnvironment to be non-null, because there is no null branch here as
        /// there is in HasAvailableDesigner.
        /// </summary>
        private bool IsEnvironmentView(View processView)
        {
                foreach (ViewElement viewElement in this.RegisteredEnvironment.Views)
                {
                    if (this.IsSameViewConfigurationName(viewElement, processView))
                        return true;
                }
                return false;
        }

        /// <summary>
        /// Finds the configuration entry for the project's environment by name. It returns null
        /// only when there is no project or the project has no environment. Any other non-null
        /// result has at least one registered view, because the empty case throws.
        /// </summary>
        internal EnvironmentElement RegisteredEnvironment
        {
            get
            {
                EnvironmentElement registeredEnvironment = null;

                try
                {
                    // The lookup goes through SourceCode.Configuration.ConfigurationManager, not
                    // the System.Configuration class of the same name. The environment is located
                    // by the Name of the project's Environment.
                    if (this.Project != null && this.Project.Environment != null)
                        registeredEnvironment = SourceCode.Configuration.ConfigurationManager.Environments[this.Project.Environment.Name];
                    else
                        return null;
                }
                catch
                {
                    // Any exception from the lookup is replaced by ConfigurationErrorsException,
                    // with a message formatted from the environment name. The original exception
                    // is not attached.
                    throw new ConfigurationErrorsException(string.Format(Resources.ErrorEnvironmentNotRegistered, Project.Environment.Name));
                }

                // A missing entry and an entry with zero views are treated the same way, so
                // callers never receive an environment with an empty Views collection.
                if (registeredEnvironment == null || registeredEnvironment.Views.Count == 0)
                    throw new ConfigurationErrorsException(string.Format(Resources.ErrorEnvironmentViewsNotRegistered, Project.Environment.Name));

                return registeredEnvironment;
            }
        }

        /// <summary>
        /// Same rules as the one-argument overload, but compares the element's type against the
        /// type of the given view instead of this one.
        /// </summary>
        private bool IsSameViewConfigurationName(ViewElement viewElement, View view)
        {
            ConfigurationNameAttribute viewElementConfigurationName = null;
            ConfigurationNameAttribute viewConfigurationName = null;

            Type viewElementType = GetTypeFromViewElement(viewElement);
            if (viewElementType != null)
            {
                viewElementConfigurationName = GetConfigurationAttribute(viewElementType);
            }

            viewConfigurationName = GetConfigurationAttribute(view.GetType());

            return (viewElementConfigurationName != null) && (viewConfigurationName != null)
                && (String.Compare(viewElementConfigurationName.Name, viewConfigurationName.Name, StringComparison.CurrentCulture) == 0);
        }

        /// <summary>
        /// Walks up the Container chain until an object implements IProject, and returns it, or
        /// null if the chain ends first. Each non-project container must be a PersistableObject, or
        /// the cast inside the loop throws InvalidCastException.
        /// </summary>
        public IProject Project
        {
            get
            {
                object obj = this.Container;
                while (obj != null && (!(obj is IProject)))
                {
                    // Each step moves one level up the parent chain, for example from a view to
                    // its owner and then to the project.
                    obj = ((PersistableObject)obj).Container;
                }
                return obj as IProject;
            }
        }

        /// <summary>
        /// Empty by default. Subclasses add whatever this view needs in the deployment package, and
        /// IDeployable.PrepareForDeployment reaches this method.
        /// </summary>
        protected virtual void OnPrepareForDeployment(DeploymentPackage package)
        {
        }

        // Explicit interface implementations.

        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            // Forwards to the protected virtual method so subclasses can take part in deployment
            // without implementing the interface themselves.
            OnPrepareForDeployment(package);
        }

        /// <summary>
        /// Maps the interface call onto the public QueryCommandStatus, so the command host gets the
        /// same veto, undo and default rules.
        /// </summary>
        QueryCommandResult ICommandHandler.QueryCommandStatus(DesignerCommandId commandId)
        {
            return QueryCommandStatus(commandId);
        }

        void ICommandHandler.ExecuteCommand(DesignerCommandId commandId, ExecuteCommandEventArgs e)
        {
            // Overwrites e.Handled with the result of ExecuteCommand. A value set earlier on these
            // args is replaced, and a command that fails the Enabled gate is reported as not
            // handled.
            e.Handled = ExecuteCommand(commandId);
        }

        #endregion
    }
}
